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

    public class PrincipalContext
    {
        public PrincipalContext(ContextType contextType)
        {
        }
    }

    /// <summary>
    /// Stands for the directory's user with that sAMAccountName.
    /// </summary>
    public class UserPrincipal
    {
        private readonly Dictionary<string, object> _entry;

        public UserPrincipal(PrincipalContext context, string samAccountName, string password, bool enabled)
        {
            _entry = DirectoryData.Entries().First(e =>
                DirectoryData.Values(e, "sAMAccountName").Contains(samAccountName, StringComparer.OrdinalIgnoreCase));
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
    }
}
