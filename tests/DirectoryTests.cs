/*
 * Checks the directory lookups of CheckAd and GetBdeKeys against the CORP entries of the host
 * data: finding a user, group or computer by name, reading one account's details, and fetching a
 * computer's BitLocker recovery password. Each theory row pairs its inputs with the exact strings
 * the library returns, including its fixed texts for values the account lacks.
 */
using System;
using System.Globalization;
using UQTLibrary;
using Xunit;

namespace UQTLibrary.Tests
{
    /// <summary>
    /// The calls that look objects up in the CORP domain of stubs/hosts.json.
    /// </summary>
    public class DirectoryTests
    {
        [Theory]
        [InlineData(CheckAd.ObjectClass.User, CheckAd.ReturnType.DistinguishedName, "John Smith",
            "LDAP://CN=John Smith,OU=Staff,DC=corp,DC=example,DC=com")]
        [InlineData(CheckAd.ObjectClass.User, CheckAd.ReturnType.DistinguishedName, "jsmithson",
            "LDAP://CN=Jane Smithson,OU=Staff,DC=corp,DC=example,DC=com")]
        [InlineData(CheckAd.ObjectClass.Group, CheckAd.ReturnType.DistinguishedName, "Helpdesk",
            "LDAP://CN=Helpdesk,OU=Groups,DC=corp,DC=example,DC=com")]
        [InlineData(CheckAd.ObjectClass.Computer, CheckAd.ReturnType.ObjectGuid, "PC01", "d64c2af9-17f8-44c1-84eb-735f889cc79d")]
        // An escaped '*' matches only the name "j*", not the earlier jsmith.
        [InlineData(CheckAd.ObjectClass.User, CheckAd.ReturnType.DistinguishedName, "j*",
            "LDAP://CN=j*,OU=Staff,DC=corp,DC=example,DC=com")]
        public void GetObjectDistinguishedNameFindsTheObject(CheckAd.ObjectClass objectClass, CheckAd.ReturnType returnType,
            string name, string expected)
        {
            Assert.Equal(expected, CheckAd.GetObjectDistinguishedName(objectClass, returnType, name, "CORP"));
        }

        [Fact]
        public void GetObjectDistinguishedNameThrowsForAnUnknownName()
        {
            // An unknown name surfaces as a NullReferenceException whose message names the object
            // and the domain, so both the exception type and the text are pinned.
            var e = Assert.Throws<NullReferenceException>(() =>
                CheckAd.GetObjectDistinguishedName(CheckAd.ObjectClass.User, CheckAd.ReturnType.DistinguishedName, "nobody", "CORP"));
            Assert.Equal("unable to locate the distinguishedName for the object nobody in the CORP domain", e.Message);
        }

        [Theory]
        [InlineData(@"CORP\jsmith", 134458560000000000, "Not Locked Out", "+44 20 7946 0001", "john.smith@corp.example.com",
            "jsmith@corp.example.com", @"\\files01\home\jsmith", "H:")]
        [InlineData(@"CORP\jsmithson", 0, "Locked Out", "+44 20 7946 0002", "jane.smithson@corp.example.com",
            "jsmithson@corp.example.com", @"\\files01\home\jsmithson", "H:")]
        [InlineData(@"CORP\bwilson", 134470998000000000, "Not Locked Out", "No Number Listed in AD", "No Email address listed in AD",
            "No UPN Listed in AD", "No Home Directory listed in AD", "No Home Directory listed in AD")]
        public void CheckadUserReadsTheAccount(string usersam, long expiryFileTime, string locked, string phone, string mail,
            string upn, string homeDirectory, string homeDrive)
        {
            CheckAd.CheckadUser(usersam, out var pwdexp, out var acclock, out var phnum, out var admail, out var adupn,
                out var homedrv, out var homeltr);
            // A row's expiry of 0 selects the never-expires text. Any other value is the FILETIME
            // held by the account's expiry attribute, which the library must convert to local time
            // and format with the invariant culture.
            Assert.Equal(expiryFileTime == 0
                ? "Password does not Expire"
                : DateTime.FromFileTime(expiryFileTime).ToString(CultureInfo.InvariantCulture), pwdexp);
            Assert.Equal(new[] {locked, phone, mail, upn, homeDirectory, homeDrive},
                new[] {acclock, phnum, admail, adupn, homedrv, homeltr});
        }

        [Theory]
        [InlineData("PC01", "123456-234567-345678-456789-567890-678901-789012-890123")]
        [InlineData("PC02", "No Bitlocker key found")]
        [InlineData("PC99", "No Bitlocker key found")]
        public void GetBitLockerGivesTheLastRecoveryPassword(string computer, string expected)
        {
            // PC99, which has no entry in the data, gives the same text as PC02, so a caller
            // cannot tell those two cases apart.
            GetBdeKeys.GetBitLocker(computer, "CORP", out var key);
            Assert.Equal(expected, key);
        }
    }
}
