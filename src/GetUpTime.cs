/*
 * Reports how long a remote machine has been running, based on the last boot time that WMI
 * returns.
 */
using System;
using System.Linq;
using System.Management;

namespace UQTLibrary
{
    public class Getuptime
    {
        public static void Uptime(string strcomp, out string sUpTime)
        {
            var delta = new TimeSpan();
            try
            {
                var ms = new ManagementScope(string.Format(@"\\{0}\root\cimv2",strcomp));
                var query = new SelectQuery("Win32_OperatingSystem");
                using var searcher = new ManagementObjectSearcher(ms, query);
                using var results = searcher.Get();
                var lastBootup = results.Cast<ManagementObject>().Select(m => m["LastBootUpTime"].ToString()).ToList();
                // Uses the first operating system entry, and an empty result throws here and lands
                // in the catch. A machine booted 1 day, 2 hours, 3 minutes and 4 seconds ago gives
                // "1 Days 2 Hours 3 Minutes 4 Seconds".
                delta = DateTime.Now - ManagementDateTimeConverter.ToDateTime(lastBootup[0]);
                sUpTime = string.Format("{0} Days {1} Hours {2} Minutes {3} Seconds", delta.Days, delta.Hours, delta.Minutes,
                        delta.Seconds);
            }
            catch (Exception)
            {
                sUpTime = "unable to connect to :" + strcomp;
            }
        }
    }
}
