/*
 * Holds one machine's inventory details as strings for display: name, serial number, model,
 * manufacturer, addresses, resource ID, OU, operating system and user. Getcomdetails fills one
 * instance from Configuration Manager queries.
 */
namespace UQTLibrary
{
    /// <summary>
    /// Every property is a plain string, and unset ones stay null. Getcomdetails checks for that
    /// null when it builds the address text and chooses the user.
    /// </summary>
    public class Comsys
    {
        private string _comName;
        private string _ipAddress;
        private string _mac;
        private string _manu;
        private string _model;
        private string _os;
        private string _resId;
        private string _serialNum;
        private string _sysOu;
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

        public string Model
        {
            get { return _model; }
            set { _model = Setval(value); }
        }

        public string Mac
        {
            get { return _mac; }
            set { _mac = Setval(value); }
        }

        public string ResId
        {
            get { return _resId; }
            set { _resId = Setval(value); }
        }

        public string IpAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = Setval(value); }
        }

        public string Manu
        {
            get { return _manu; }
            set { _manu = Setval(value); }
        }

        public string Sysou
        {
            get { return _sysOu; }
            set { _sysOu = Setval(value); }
        }

        public string Os
        {
            get { return _os; }
            set { _os = Setval(value); }
        }

        /// <summary>
        /// Returns its argument unchanged, so every setter stores the value exactly as given, null
        /// included.
        /// </summary>
        private static string Setval(string val)
        {
            return val;
        }
    }
}
