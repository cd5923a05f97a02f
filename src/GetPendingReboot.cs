using System;
using System.Management;

namespace UQTLibrary
{
    public class GetPendingReboot
    {
        /// <summary>
        /// Returns true whenever the client method returns any result object. The returned values
        /// are not inspected. Any error gives false.
        /// </summary>
        public static void GetPending(string strcomp, out bool bolpendreboot)
        {
            var result = false;
            try
            {
                var mc = new ManagementClass(string.Format(@"\\{0}\root\ccm\ClientSDK",strcomp), "CCM_ClientUtilities", null);
                var cmObject = mc.InvokeMethod("DetermineIfRebootPending", null, null);
                if (cmObject != null)
                    result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            
            bolpendreboot = result;
        }
    }
}
