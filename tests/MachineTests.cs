/*
 * Runs each per-machine call against PC01 and PC02, and against PC99 to pin how an unreachable
 * machine is reported. Getuser and GetPending answer as they do for a machine with nothing to
 * report, Getshares gives an empty list, and Uptime and GetADsite give an "unable to connect"
 * text.
 */
using System;
using System.Text.RegularExpressions;
using UQTLibrary;
using Xunit;

namespace UQTLibrary.Tests
{
    /// <summary>
    /// The calls that ask a machine's own WMI service: PC01 and PC02 of stubs/hosts.json, and PC99,
    /// which it lacks.
    /// </summary>
    public class MachineTests
    {
        [Theory]
        [InlineData("PC01", @"CORP\jsmith")]
        [InlineData("PC02", "No User Currently Logged on")]
        [InlineData("PC99", "No User Currently Logged on")]
        public void GetuserGivesTheLoggedOnUser(string computer, string expected)
        {
            GetCurUser.Getuser(computer, out var user);
            Assert.Equal(expected, user);
        }

        [Fact]
        public void GetsharesListsTheSharesOrNone()
        {
            GetShares.Getshares("PC01", out var shares);
            // The shares must appear in exactly this order, because Assert.Equal compares the
            // sequences element by element.
            Assert.Equal(new[] {"ADMIN$", "C$", "IPC$", "Scans"}, shares);
            GetShares.Getshares("PC99", out shares);
            Assert.Empty(shares);
        }

        [Fact]
        public void UptimeCountsFromTheBootTimeAndItsOffset()
        {
            Getuptime.Uptime("PC01", out var upTime);
            var booted = new DateTimeOffset(2026, 12, 10, 8, 15, 0, TimeSpan.FromHours(1));
            var m = Regex.Match(upTime, @"^(\d+) Days (\d+) Hours (\d+) Minutes (\d+) Seconds$");
            Assert.True(m.Success, upTime);
            var shown = new TimeSpan(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value),
                int.Parse(m.Groups[4].Value));
            // The uptime string drops fractions of a second and is computed before Now is read
            // here. The true elapsed time may therefore exceed it by up to five seconds, but must
            // never fall short of it.
            Assert.InRange(((DateTimeOffset.Now - booted) - shown).TotalSeconds, 0, 5);
            Getuptime.Uptime("PC99", out upTime);
            Assert.Equal("unable to connect to :PC99", upTime);
        }

        [Fact]
        public void GetADsiteGivesTheClientsSite()
        {
            Getadsite.GetADsite("PC01", out var site);
            Assert.Equal("HQ", site);
            Getadsite.GetADsite("PC99", out site);
            Assert.Equal("unable to connect to :PC99", site);
        }

        [Theory]
        [InlineData("PC01", true)]
        [InlineData("PC02", false)]
        [InlineData("PC99", false)]
        public void GetPendingReadsRebootPending(string computer, bool expected)
        {
            GetPendingReboot.GetPending(computer, out var pending);
            Assert.Equal(expected, pending);
        }
    }
}
