/*
 * Builds machine details from Configuration Manager by running a caller-supplied condition against
 * SMS_R_System, then querying the computer system, BIOS and operating system records for each
 * resource ID. Every row feeds the same Comsys, so the single-value fields end with the last row's
 * values. The returned list always holds exactly that one object, with null fields if nothing
 * matched.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace UQTLibrary
{
    public class Getcomsys
    {
        /// <summary>
        /// querystring is inserted after "where" as it stands, so it must already be valid, escaped
        /// WQL. A non-null uname replaces the last-logon name.
        /// </summary>
        public static void Getcomdetails(WqlConnectionManager connection, string querystring, string uname, out List<Comsys> sComdet)
        {
            var tempuser = "";
            var systemtype = "";


            var comres = new List<Comsys>();
            var comsys = new Comsys();
            var wqlResultObjects = connection.QueryProcessor.ExecuteQuery(string.Format("select * from SMS_R_System where {0}", querystring));

            foreach (WqlResultObject comd in wqlResultObjects)
            {
                comsys.ResId = comd["ResourceID"].StringValue;

                comsys.IpAddress = comd["IPAddresses"].StringArrayValue.Aggregate(comsys.IpAddress,
                    (current, ip) => current + "," + ip);
                if (comsys.IpAddress != null && comsys.IpAddress.StartsWith(","))
                    comsys.IpAddress = comsys.IpAddress.Remove(0, 1);
                if (comsys.IpAddress != null)
                    comsys.IpAddress = comsys.IpAddress.Replace(",", "  ");
                comsys.Mac = comd["MACAddresses"].StringArrayValue.Aggregate(comsys.Mac, (current, mac) => current + "," + mac);
                if (comsys.Mac != null && comsys.Mac.StartsWith(","))
                    comsys.Mac = comsys.Mac.Remove(0, 1);
                if (comsys.Mac != null)
                    comsys.Mac = comsys.Mac.Replace(",", "  ");

                comsys.ComName = comd["Name"].StringValue;
                if (comd["SystemOUName"].StringArrayValue.Length != 0)
                {
                    // Takes the last OU name in the array. The container name is used only when
                    // that entry is null.
                    comsys.Sysou = comd["SystemOUName"].StringArrayValue[comd["SystemOUName"].StringArrayValue.Length - 1] ?? comd["SystemContainerName"].StringValue;
                }
                if ((comd["LastLogonUserDomain"].StringValue != null) || (comd["LastLogonUserName"].StringValue != null))
                {
                    comsys.UName = uname ??
                        string.Format("{0}\\{1}", comd["LastLogonUserDomain"].StringValue,
                            comd["LastLogonUserName"].StringValue);
                }
                var componentdetails =
                        connection.QueryProcessor.ExecuteQuery(
                            string.Format(
                                "select * from SMS_G_System_COMPUTER_SYSTEM where ResourceID = '{0}'", comsys.ResId));
                    // tempuser and systemtype are not reset for each row, so a machine without a
                    // computer system record keeps the previous row's values.
                    foreach (WqlResultObject cd in componentdetails)
                    {
                        tempuser = cd["UserName"].StringValue;
                        comsys.Model = cd["Model"].StringValue;
                        comsys.Manu = cd["Manufacturer"].StringValue;
                        systemtype = cd["SystemType"].StringValue;
                    }

                var biosresults =
                    connection.QueryProcessor.ExecuteQuery(
                        string.Format(
                            "Select * from SMS_G_System_PC_BIOS where ResourceID = '{0}'", comsys.ResId));
                foreach (WqlResultObject b in biosresults)
                {
                    comsys.SerialNum = b["SerialNumber"].StringValue;
                }
                var osresults =
                    connection.QueryProcessor.ExecuteQuery(
                        string.Format(
                            "Select * from SMS_G_System_OPERATING_SYSTEM where ResourceID = '{0}'", comsys.ResId));
                foreach (WqlResultObject os in osresults)
                {
                    // Only the exact text "x64-based PC" gives the x64 suffix. Any other or empty
                    // system type is labelled x86.
                    comsys.Os = systemtype == "x64-based PC" ? string.Format("{0} x64", os["caption"].StringValue) : string.Format("{0} x86", os["caption"].StringValue);
                }

            }
            // Without a caller-supplied name or a last-logon name, the user falls back to the
            // logged-on user read from the computer system record.
            if (string.IsNullOrEmpty(comsys.UName))
            {
                comsys.UName = tempuser;
            }
            comres.Add(comsys);
            sComdet = comres;
        }
    }
}
