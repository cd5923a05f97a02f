/*
 * Queries Configuration Manager's SMS_R_User class by domain and user name over an open
 * WqlConnectionManager and returns the user's OU, principal name and mail through out parameters;
 * both inputs are escaped before being placed in quoted WQL literals.
 */
using System;
using System.Linq;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace UQTLibrary
{
    public  class GetUserOu
    {
       public static void  GetUserou(string userdomain, string username,WqlConnectionManager connection, out string struserou,out string strupn,out string strmail)
        {
            // With no matching rows the caller gets these empty strings; with several, the last
            // row's values win.
            string userou = "";
            string upn = "";
            string emailadd = "";
            //Created the Query and Executed the Query piped into forward each loop - "Get Individual Results"
            foreach (WqlResultObject result in connection.QueryProcessor.ExecuteQuery(string.Format("select * from SMS_R_User where SMS_R_User.WindowsNTDomain = '{0}' and SMS_R_User.UserName = '{1}'",EscapeWql(userdomain),EscapeWql(username))))
            {
                try
                {                  
                    // Takes the last UserOUName entry, or the last UserContainerName entry when
                    // that is null, and substitutes the placeholder text if the result is empty.
                    userou = (result["UserOUName"].StringArrayValue[result["UserOUName"].StringArrayValue.Length - 1] ?? result["UserContainerName"].StringArrayValue[result["UserContainerName"].StringArrayValue.Length - 1]) != "" ? result["UserOUName"].StringArrayValue[result["UserOUName"].StringArrayValue.Length - 1] ?? result["UserContainerName"].StringArrayValue[result["UserContainerName"].StringArrayValue.Length - 1] : "User Details not Discovered in SCCM";
                }
                catch (Exception)
                {
                    // An empty UserOUName array makes the index above throw, so the last container
                    // name is used.
                    userou = result["UserContainerName"].StringArrayValue[result["UserContainerName"].StringArrayValue.Length - 1];
                }
               
                upn = result["UserPrincipalName"].StringValue !="" ? result["UserPrincipalName"].StringValue : "User Details not Discovered in SCCM";
                emailadd = result["Mail"].StringValue !="" ? result["Mail"].StringValue : "User Details not Discovered in SCCM";

            }

           struserou=userou;
            strupn = upn;
            strmail = emailadd;
        }

        private static string EscapeWql(string value)
        {
            // Backslashes are doubled first so the backslash added before each quote is not
            // doubled too.
            return (value ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
