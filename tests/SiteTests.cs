/*
 * Tests the library's Configuration Manager queries against the SITE01 site: opening a connection,
 * finding a device by serial, matching users to devices, merging a device's details, finding a
 * user's OU and listing domains. Each test opens its own connection through Site() and passes it
 * to the call under test, so tests share no state. Every call returns its results through out
 * parameters, and the tests assert on those values.
 */
using System.Collections.Generic;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using UQTLibrary;
using Xunit;

namespace UQTLibrary.Tests
{
    /// <summary>
    /// The calls that query the Configuration Manager site SITE01 of stubs/hosts.json.
    /// </summary>
    public class SiteTests
    {
        /// <summary>
        /// Returns the connection as Connect gives it, with no null check, so a failed connect
        /// surfaces as a null passed into the call under test.
        /// </summary>
        private static WqlConnectionManager Site()
        {
            SmsConnection.Connect("SITE01", out var con);
            return con;
        }

        [Fact]
        public void ConnectGivesNullForAServerWithNoProvider()
        {
            Assert.NotNull(Site());
            // A server with no provider is expected to give a null connection rather than throw.
            SmsConnection.Connect("SITE02", out var con);
            Assert.Null(con);
        }

        [Fact]
        public void GetresidFindsTheDeviceBySerialOrGivesEmpty()
        {
            Checksernum.Getresid(Site(), "CZC0000022", out var resId);
            Assert.Equal("16777221", resId);
            // An unmatched serial is expected to set resId to the empty string, not null.
            Checksernum.Getresid(Site(), "NOSUCHSERIAL", out resId);
            Assert.Equal("", resId);
        }

        /// <summary>
        /// With fuzzy set, "smithson" matches CORP\jsmithson. Primary Device rows expect the domain
        /// in lower case, as that relationship stores it.
        /// </summary>
        [Theory]
        [InlineData("Last User Logon", "jsmith", false, @"CORP\jsmith", "PC01", "CZC0000021", "5400")]
        [InlineData("Last User Logon", "smithson", true, @"CORP\jsmithson", "PC02", "CZC0000022", "3000")]
        [InlineData("Console Count", "jsmith", false, @"CORP\jsmith", "PC01", "CZC0000021", "5400")]
        [InlineData("Console Count", "smithson", true, @"CORP\jsmithson", "PC02", "CZC0000022", "3000")]
        [InlineData("Primary Device", "jsmith", false, @"corp\jsmith", "PC01", "CZC0000021", "5400")]
        [InlineData("Primary Device", "smithson", true, @"corp\jsmithson", "PC02", "CZC0000022", "3000")]
        // The user's name is the relationship's, not that of PC01's last logon user.
        [InlineData("Primary Device", "bwilson", false, @"corp\bwilson", "PC01", "CZC0000021", "60")]
        public void CheckusernameGivesTheOneUsersDevice(string seatype, string uname, bool fuzzy, string user,
            string comName, string serial, string consoleMin)
        {
            // Each row must resolve to exactly one user, whose device fields are then filled in.
            Checkuname.Checkusername(Site(), uname, "CORP", fuzzy, false, seatype, out var users);
            var found = Assert.Single(users);
            Assert.Equal(user, found.UName);
            Assert.Equal(comName, found.ComName);
            Assert.Equal(serial, found.SerialNum);
            // PC01 also holds a console record of CORP\bwilson, which must not be taken.
            Assert.Equal(consoleMin, found.Consolemin);
        }

        [Fact]
        public void CheckusernameGivesNamesOnlyForSeveralUsersAndNothingForAnUnknownType()
        {
            // A fuzzy "jsmith" matches both jsmith and jsmithson. When more than one user matches,
            // only upper-cased names come back and the device fields stay null.
            Checkuname.Checkusername(Site(), "jsmith", "CORP", true, false, "Last User Logon", out var users);
            Assert.Equal(new[] {@"CORP\JSMITH", @"CORP\JSMITHSON"}, users.ConvertAll(u => u.UName));
            Assert.All(users, u => Assert.Null(u.ComName));
            // An unrecognised search type is expected to give an empty list, not an error.
            Checkuname.Checkusername(Site(), "jsmith", "CORP", false, false, "Last Week", out users);
            Assert.Empty(users);
        }

        [Fact]
        public void GetcomdetailsMergesTheDevicesRecords()
        {
            // The second argument is a WQL condition, and a null caller user leaves the last logon
            // user in UName.
            Getcomsys.Getcomdetails(Site(), "Name = 'PC01'", null, out var details);
            var pc01 = Assert.Single(details);
            Assert.Equal("16777220", pc01.ResId);
            Assert.Equal(@"CORP\jsmith", pc01.UName);
            // Several addresses are joined by two spaces, in the order the records hold them.
            Assert.Equal("192.0.2.21  fe80::21", pc01.IpAddress);
            Assert.Equal("CZC0000021", pc01.SerialNum);
            Assert.Equal("EliteDesk 800 G6", pc01.Model);
            Assert.Equal("CORP.EXAMPLE.COM/WORKSTATIONS", pc01.Sysou);
            Assert.Equal("Microsoft Windows 11 Enterprise x64", pc01.Os);
        }

        [Fact]
        public void GetcomdetailsPutsTheCallersUserFirstAndLabelsOtherSystemsX86()
        {
            // A caller user passed in replaces the device's user in the first entry.
            Getcomsys.Getcomdetails(Site(), "Name = 'PC02'", @"CORP\helpdesk", out var details);
            Assert.Equal(@"CORP\helpdesk", details[0].UName);
            // MAC addresses are joined by two spaces, like the IP addresses.
            Assert.Equal("00:15:5D:00:00:22  00:15:5D:00:01:22", details[0].Mac);
            Assert.Equal("Microsoft Windows 10 Enterprise x86", details[0].Os);
        }

        [Fact]
        public void GetUserouGivesTheLastOuUpnAndMail()
        {
            // This call takes the domain and user first and the connection third, unlike the other
            // calls.
            GetUserOu.GetUserou("CORP", "jsmith", Site(), out var ou, out var upn, out var mail);
            Assert.Equal("CORP.EXAMPLE.COM/STAFF", ou);
            Assert.Equal("jsmith@corp.example.com", upn);
            Assert.Equal("john.smith@corp.example.com", mail);
        }

        [Fact]
        public void GetUserouFallsBackToTheContainerAndTheNotDiscoveredText()
        {
            // With no discovered OU, the container path is expected, and UPN and mail both get the
            // fixed not-discovered text.
            GetUserOu.GetUserou("CORP", "bwilson", Site(), out var ou, out var upn, out var mail);
            Assert.Equal("CORP.EXAMPLE.COM/USERS", ou);
            Assert.Equal("User Details not Discovered in SCCM", upn);
            Assert.Equal("User Details not Discovered in SCCM", mail);
        }

        [Fact]
        public void GetDomsGivesEachLogonDomainInTheSuffixSearchOrderOnce()
        {
            // Several logons share the CORP domain, but it must appear only once.
            GetDomains.GetDoms(Site(), out var doms);
            Assert.Equal(new List<string> {"CORP"}, doms);
        }
    }
}
