// Stand-in for System.DirectoryServices.AccountManagement, whose package throws
// PlatformNotSupportedException off Windows: only the members that UQTLibrary calls, answering from
// the "directory" entries of the host-data file (see Hosts.cs).
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A directory user account.
    /// </summary>
    public class UserPrincipal : IDisposable
    {
        private readonly Dictionary<string, object> _entry;

        private UserPrincipal(Dictionary<string, object> entry)
        {
            _entry = entry;
        }

        /// <summary>
        /// The directory's user with that sAMAccountName, or null when there is none.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            var entry = DirectoryData.Entries().FirstOrDefault(e =>
                DirectoryData.Values(e, "sAMAccountName").Contains(identityValue, StringComparer.OrdinalIgnoreCase));
            return entry == null ? null : new UserPrincipal(entry);
        }

        /// <summary>
        /// Bit 0x10000 (DONT_EXPIRE_PASSWORD) of userAccountControl.
        /// </summary>
        public bool PasswordNeverExpires
        {
            get { return (long.Parse(DirectoryData.Values(_entry, "userAccountControl")[0]) & 0x10000) != 0; }
        }

        public bool IsAccountLockedOut()
        {
            return DirectoryData.Values(_entry, "lockoutTime").Any(v => v != "0");
        }

        public void Dispose()
        {
        }
    }
}
