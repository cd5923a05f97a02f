/*
 * Holds one user-to-machine match found by Checkusername: the machine's resource ID, name and
 * serial number, and the user's console minutes and logon count, all kept as strings.
 */
namespace UQTLibrary
{
    /// <summary>
    /// When the search matched zero or several users, only UName is set. The other fields are
    /// filled only for a single match.
    /// </summary>
    public class User
    {
        private string _comName;
        private string _consoleCount;
        private string _consoleMin;
        private string _resId;
        private string _serialNum;
        private string _userName;

        public string UName
        {
            get { return _userName; }
            set { _userName = Setval(value); }
        }

        public string ComName
        {
            get { return _comName; }
            set { _comName = Setval(value); }
        }

        public string SerialNum
        {
            get { return _serialNum; }
            set { _serialNum = Setval(value); }
        }

        public string Consolemin
        {
            get { return _consoleMin; }
            set { _consoleMin = Setval(value); }
        }

        public string Consolecount
        {
            get { return _consoleCount; }
            set { _consoleCount = Setval(value); }
        }

        public string ResId
        {
            get { return _resId; }
            set { _resId = Setval(value); }
        }

        /// <summary>
        /// Returns its argument unchanged, so setters store values exactly as given, null included.
        /// </summary>
        private static string Setval(string val)
        {
            return val;
        }
    }
}
