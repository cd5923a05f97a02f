/*
 * Finds which users match a name in Configuration Manager data and, when exactly one does, lists
 * that user's machines with serial numbers and console usage. The seatype text picks one of three
 * sources: last-logon records, console user inventory or user-device affinity. Each source
 * collects resource IDs and distinct user names. A single distinct name leads to per-machine
 * lookups of the system, BIOS and console records. Zero or several names return bare User entries
 * that hold only the names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace UQTLibrary
{
    public class Checkuname
    {
        /// <summary>
        /// An unrecognised seatype runs no query, so sUsers comes back empty. When fuzzy is true,
        /// the name and domain are matched with % wildcards instead of equality.
        /// </summary>
        public static void Checkusername(WqlConnectionManager connection,string uname, string dom, bool fuzzy, bool rdp, string seatype, out List<User> sUsers)
        {
            var reslist = new List<string>();
            var userlist = new List<string>();
            string query;
            // Both inputs are escaped once here, so every query below receives text that is
            // already escaped.
            uname = EscapeWql(uname);
            dom = EscapeWql(dom);

            switch (seatype)
            {
                case "Last User Logon":
                    query = fuzzy == false ? string.Format("select * from SMS_R_SYSTEM where SMS_r_SYSTEM.LastLogonUserName = '{0}' and SMS_r_SYSTEM.LastLogonUserDomain = '{1}'",uname,dom) : string.Format("select * from SMS_R_SYSTEM where SMS_r_SYSTEM.LastLogonUserName like '%{0}%' and SMS_r_SYSTEM.LastLogonUserDomain like '%{1}%'", uname, dom);

                    foreach (WqlResultObject o in connection.QueryProcessor.ExecuteQuery(query))
                    {
                        var rid = o["ResourceID"].StringValue;
                        reslist.Add(rid);
                        // Names are compared in upper case as "DOMAIN\NAME", so "abc\jdoe" and
                        // "ABC\JDOE" count as one user.
                        if (!userlist.Contains(o["LastLogonUserDomain"].StringValue.ToUpper() + "\\" + o["LastLogonUserName"].StringValue.ToUpper()))
                        {
                            userlist.Add(o["LastLogonUserDomain"].StringValue.ToUpper() + "\\" + o["LastLogonUserName"].StringValue.ToUpper());
                        }
                    }
                    break;
                case "Console Count":
                    // The C# literal "\\\\" yields two backslashes, which WQL reads as one literal
                    // backslash, so the exact query matches values such as "ABC\jdoe".
                    query = fuzzy == false ? string.Format("select * from SMS_g_system_system_console_user where SystemConsoleUser='{0}\\\\{1}'",dom,uname) : string.Format("select * from SMS_g_system_system_console_user where SystemConsoleUser like '{0}\\\\%{1}%'", dom, uname);

                    foreach (WqlResultObject o in connection.QueryProcessor.ExecuteQuery(query))
                    {
                        var rid = o["ResourceID"].StringValue;
                        reslist.Add(rid);
                        if (!userlist.Contains(o["SystemConsoleUser"].StringValue))
                        {
                            userlist.Add(o["SystemConsoleUser"].StringValue);
                        }
                    }
                    break;
                case "Primary Device":
                    query = fuzzy == false ? string.Format("select * from SMS_UserMachineRelationship where UniqueUserName = '{0}\\\\{1}'", dom, uname) : string.Format("select * from SMS_UserMachineRelationship where UniqueUserName like '{0}\\\\%{1}%'", dom, uname);

                    foreach (WqlResultObject o in connection.QueryProcessor.ExecuteQuery(query))
                    {
                        var rid = o["ResourceID"].StringValue;
                        reslist.Add(rid);
                        if (!userlist.Contains(o["UniqueUserName"].StringValue))
                        {
                            userlist.Add(o["UniqueUserName"].StringValue);
                        }
                    }
                    break;
            }
            var result = new List<User>();
            // Only an unambiguous match gets machine details, and userlist[0] is then the only
            // name.
            if (userlist.Count == 1)
            {
                foreach (var res in reslist)
                {
                    var querystr = string.Format("select * from SMS_R_System where ResourceID = '{0}'", res);
                    var systems = connection.QueryProcessor.ExecuteQuery(querystr);
                    foreach (WqlResultObject u in systems)
                    {
                        var user = new User
                        {
                            ResId = u["ResourceID"].StringValue,
                            UName =
                                seatype != "Last User Logon"
                                    ? userlist[0]
                                    : string.Format("{0}\\{1}", u["LastLogonUserDomain"].StringValue,
                                        u["LastLogonUserName"].StringValue),
                            ComName = u["Name"].StringValue
                        };
                        var serresults = connection.QueryProcessor.ExecuteQuery(string.Format("select * from SMS_G_System_PC_BIOS where ResourceID = '{0}'", user.ResId));
                        foreach (WqlResultObject bios in serresults)
                        {
                            // When a machine has several BIOS rows, it keeps the last serial
                            // number.
                            user.SerialNum = bios["SerialNumber"].StringValue;
                        }
                        var consoleresults = connection.QueryProcessor.ExecuteQuery(string.Format("select * from SMS_g_system_system_console_user where ResourceID = '{0}'", user.ResId));
                        foreach (WqlResultObject console in consoleresults)
                        {
                            // Only the console record of the matched user supplies minutes and
                            // logon count. Records for other users of the same machine are
                            // skipped.
                            if (!string.Equals(user.UName, console["SystemConsoleUser"].StringValue, StringComparison.CurrentCultureIgnoreCase))
                                continue;
                            user.Consolemin = console["TotalUserConsoleMinutes"].StringValue;
                            user.Consolecount = console["NumberOfConsoleLogons"].StringValue;
                        }
                        // Machines without a console record for this user are left out of the
                        // result, even though they matched the search.
                        if (user.Consolecount != null)
                            result.Add(user);
                    }
                }
            }
            else
            {
                result.AddRange(userlist.Select(u => new User {UName = u}));
            }
            sUsers = result;
        }

        private static string EscapeWql(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
