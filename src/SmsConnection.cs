using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace UQTLibrary
{
    public class SmsConnection
    {
        public static void Connect(string servername, out WqlConnectionManager con)
        {
            //Provider machien name holder
            string providerMachineName = "";
            // Only provider and access errors are caught; either leaves the connection null, so
            // callers must check it.
            try
            {

                //Get the SMS Provider Machine name under the given site server
                ManagementScope scope = new ManagementScope(string.Format(@"\\{0}\root\sms", servername));
                SelectQuery query = new SelectQuery("SMS_ProviderLocation");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                // If several provider locations are returned, the last one is used; with none the
                // name stays empty.
                foreach (ManagementObject obj in searcher.Get())
                {
                    providerMachineName = obj["Machine"].ToString();
                }
                //instantiate parameterized class SmsNamedValuesDictionary
                SmsNamedValuesDictionary namedValues = new SmsNamedValuesDictionary();
                //instantiate the parameterized WqlconnectionManager object and supply the SmsNamedValues Dictionary object as parameter
                WqlConnectionManager connection = new WqlConnectionManager(namedValues);
                //Connect to WMI provider machine where SMS Provider is installed
                connection.Connect(providerMachineName, null, null);
                //return the result
                con = connection;
            }
            catch (SmsException)
            {
                con = null;
            }
            catch (UnauthorizedAccessException)
            {
                con = null;
            }
        }
    }
}
