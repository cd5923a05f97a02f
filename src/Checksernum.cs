/*
 * Finds the Configuration Manager resource ID of a machine from its BIOS serial number, escaping
 * the serial before it goes into the WQL query.
 */
using System.Linq;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace UQTLibrary
{
    public class Checksernum
    {
        /// <summary>
        /// sResId stays "" when no row matches. With several matches, the last row's ResourceID
        /// wins.
        /// </summary>
        public static void Getresid(WqlConnectionManager connection, string sernum, out string sResId)
        {
            sResId = "";
            var results =
                connection.QueryProcessor.ExecuteQuery(
                    string.Format("Select * from SMS_G_System_PC_BIOS where SerialNumber = '{0}'", EscapeWql(sernum)));
            foreach (WqlResultObject w in results)
            {
                sResId = w["ResourceID"].StringValue;
            }
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again. For example, "AB'1" becomes "AB\'1".
        /// </summary>
        private static string EscapeWql(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
