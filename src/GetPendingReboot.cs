using System;
using System.Management;

namespace UQTLibrary
{
    public class GetPendingReboot
    {
        /// <summary>
        /// Returns the RebootPending value that the client method gives back. Any error gives false.
        /// </summary>
        public static void GetPending(string strcomp, out bool bolpendreboot)
        {
            var result = false;
            try
            {
                var mc = new ManagementClass(string.Format(@"\\{0}\root\ccm\ClientSDK",strcomp), "CCM_ClientUtilities", null);
                var cmObject = mc.InvokeMethod("DetermineIfRebootPending", null, null);
                if (cmObject != null)
                    result = (bool) cmObject["RebootPending"];
            }
            catch (Exception)
            {
                result = false;
            }
            
            bolpendreboot = result;
        }
    }
}
