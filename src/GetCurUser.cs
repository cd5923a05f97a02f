/*
 * Asks a remote machine over WMI which user is currently signed in at its console.
 */
using System;
using System.Linq;
using System.Management;

namespace UQTLibrary
{
    public class GetCurUser
    {
        /// <summary>
        /// Keeps the "unable to connect" text when no object comes back. A null UserName throws on
        /// ToString and, like connection errors, ends as "No User Currently Logged on".
        /// </summary>
        public static void Getuser(string strcomp, out string sCurUser)
        {
            var result = string.Format("unable to connect to :{0}", strcomp);
            var ms = new ManagementScope(string.Format(@"\\{0}\root\cimv2", strcomp));
            var query = new SelectQuery("Win32_ComputerSystem");
            using var searcher = new ManagementObjectSearcher(ms, query);
            try
            {
                using var results = searcher.Get();
                foreach (var o in results.Cast<ManagementObject>())
                {
                    result = o["UserName"].ToString();
                }
            }
            catch (Exception)
            {
                result = "No User Currently Logged on";
            }
            sCurUser = result;
        }
    }
}
