/*
 * Lists the share names on a remote machine through WMI Win32_Share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace UQTLibrary
{
    public class GetShares
    {
        /// <summary>
        /// Any connection or query failure yields an empty list instead of an exception. Callers
        /// therefore see the same result for a failure and for a machine with no shares.
        /// </summary>
        public static void Getshares(string strcomp, out List<string> sShare)
        {
            List<string> result;
            try
            {
                var ms = new ManagementScope(string.Format(@"\\{0}\root\cimv2", strcomp));
                var query = new SelectQuery("Win32_Share");
                using var searcher = new ManagementObjectSearcher(ms, query);
                using var results = searcher.Get();
                result = results.Cast<ManagementObject>().Select(m => m["name"].ToString()).ToList();
            }
            catch (Exception)
            {
                result = new List<string>();
            }
            sShare = result;
        }
    }
}
