/*
 * Reads the Active Directory site name that the Configuration Manager client on a remote machine
 * reports in its own WMI namespace.
 */
using System;
using System.Linq;
using System.Management;

namespace UQTLibrary
{
    public class Getadsite
    {
        /// <summary>
        /// With several entries, the last one wins. No entries and any failure both return "unable
        /// to connect to :" followed by the machine name.
        /// </summary>
        public static void GetADsite(string strcomp, out string stradsite)
        {
            var result = string.Format("unable to connect to :{0}", strcomp);
            try
            {
                var ms = new ManagementScope(string.Format(@"\\{0}\root\ccm\invagt", strcomp));
                var query = new SelectQuery("ADSiteName");
                using var searcher = new ManagementObjectSearcher(ms, query);
                using var results = searcher.Get();

                foreach (var o in results.Cast<ManagementObject>())
                {
                    result = o["ADSiteName"].ToString();
                }
            }
            catch (Exception)
            {
                result = string.Format("unable to connect to :{0}", strcomp);
            }

            stradsite = result;
        }
    }
}
