using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.Text;

namespace UQTLibrary
{
    public class CheckAd
    {
        public enum ObjectClass
        {
            User,
            Group,
            Computer
        }

        public enum ReturnType
        {
            DistinguishedName,
            ObjectGuid
        }

        /// <summary>
        /// Searches the domain for the first entry of the given class that matches objectName, and
        /// returns its path or its GUID. When nothing matches it throws a NullReferenceException
        /// whose message names the object and the domain.
        /// </summary>
        public static string GetObjectDistinguishedName(ObjectClass objectCls, ReturnType returnValue, string objectName,
            string ldapDomain)
        {
            var result = string.Empty;
            var ldapDom = "LDAP://" + ldapDomain;
            using var ldapConnection = new DirectoryEntry(ldapDom);
            using var directorySearcher = new DirectorySearcher(ldapConnection);
            // The name is escaped before formatting so that characters such as '*' or ')' match
            // literally instead of changing the filter.
            var filterName = EscapeLdapFilter(objectName);

            switch (objectCls)
            {
                case ObjectClass.User:
                    // Users match on either common name or sAMAccountName, so "jdoe" finds the
                    // account whether it is the logon name or the cn.
                    directorySearcher.Filter = string.Format("(&(objectClass=user)(|(cn={0})(sAMAccountName={0})))",
                        filterName);
                    break;
                case ObjectClass.Group:
                    directorySearcher.Filter = string.Format("(&(objectClass=group)(|(cn={0})(dn={0})))", filterName);
                    break;
                case ObjectClass.Computer:
                    directorySearcher.Filter = string.Format("(&(objectClass=computer)(|(cn={0})(dn={0})))", filterName);
                    break;
            }

            // FindOne returns only the first match, so when several entries share the name, only
            // one of them is used.
            var searchResult = directorySearcher.FindOne();
            if (searchResult == null)
            {
                throw new NullReferenceException(
                    string.Format("unable to locate the distinguishedName for the object {0} in the {1} domain",
                        objectName, ldapDomain));
            }

            using var directoryEntry = searchResult.GetDirectoryEntry();

            if (returnValue.Equals(ReturnType.DistinguishedName))
            {
                result = "LDAP://" + directoryEntry.Properties["distinguishedName"].Value;
            }
            if (returnValue.Equals(ReturnType.ObjectGuid))
            {
                result = directoryEntry.Guid.ToString();
            }

            return result;
        }

        /// <summary>
        /// Replaces each character that is special in LDAP filters with a backslash and two hex
        /// digits, one character at a time, so "a*(b)" becomes "a\2a\28b\29". Null or empty input
        /// is returned unchanged.
        /// </summary>
        private static string EscapeLdapFilter(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            var sb = new StringBuilder();
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\':
                        sb.Append(@"\5c");
                        break;
                    case '*':
                        sb.Append(@"\2a");
                        break;
                    case '(':
                        sb.Append(@"\28");
                        break;
                    case ')':
                        sb.Append(@"\29");
                        break;
                    case '\0':
                        sb.Append(@"\00");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fills every out value from the directory entry of a user given as
        /// "DOMAIN\samAccountName". Attributes absent from the entry get a readable placeholder
        /// instead of null.
        /// </summary>
        public static void CheckadUser(string usersam, out string strpwdexp, out string stracclock, out string strphnum,
            out string strmail, out string strupn, out string strhomedrv, out string strhomeltr)
        {
            try
            {
                var objectDn = GetObjectDistinguishedName(ObjectClass.User, ReturnType.DistinguishedName,
                    usersam.Split('\\')[1], usersam.Split('\\')[0]);
                using var dirEntry = new DirectoryEntry(objectDn);
                strmail = dirEntry.Properties["Mail"].Count > 0
                    ? dirEntry.Properties["Mail"].Value.ToString()
                    : "No Email address listed in AD";
                strupn = dirEntry.Properties["userPrincipalName"].Count > 0
                    ? dirEntry.Properties["userPrincipalName"].Value.ToString()
                    : "No UPN Listed in AD";
                strphnum = dirEntry.Properties["telephoneNumber"].Count > 0
                    ? dirEntry.Properties["telephoneNumber"].Value.ToString()
                    : "No Number Listed in AD";
                strhomedrv = dirEntry.Properties["homeDirectory"].Count > 0
                    ? dirEntry.Properties["homeDirectory"].Value.ToString()
                    : "No Home Directory listed in AD";
                strhomeltr = dirEntry.Properties["homeDrive"].Count > 0
                    ? dirEntry.Properties["homeDrive"].Value.ToString()
                    : "No Home Directory listed in AD";
                // A Domain context created without a name binds to the domain of the current
                // machine, which need not be the domain given in usersam.
                using var ctx = new PrincipalContext(ContextType.Domain);
                using var userPrincipal =
                    UserPrincipal.FindByIdentity(ctx, dirEntry.Properties["samAccountName"].Value.ToString());
                // The WinNT provider expects "DOMAIN/user", so the backslash becomes a slash. Its
                // native IADsUser object supplies PasswordExpirationDate.
                using var directoryEntry = new DirectoryEntry("WinNT://" + usersam.Replace(@"\", "/"));
                var myuser = (ActiveDs.IADsUser) directoryEntry.NativeObject;
                // The expiry date is read only when the password can expire. It is formatted with
                // the invariant culture so the text does not vary by locale.
                strpwdexp = userPrincipal.PasswordNeverExpires
                    ? "Password does not Expire"
                    : myuser.PasswordExpirationDate.ToString(CultureInfo.InvariantCulture);
                stracclock = userPrincipal.IsAccountLockedOut() ? "Locked Out" : "Not Locked Out";
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
