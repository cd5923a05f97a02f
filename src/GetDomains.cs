/*
 * Lists the domains that appear both as last-logon domains in Configuration Manager and as the
 * first label of a DNS search suffix on the local machine's network adapters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace UQTLibrary
{
    public class GetDomains
    {
        public static void GetDoms(WqlConnectionManager con, out List<string> sDomRes)
        {
            var doms = new List<string>();
            var domres = new List<string>();
            // doms keeps the domain values exactly as returned, and the upper-cased first label of
            // each DNS suffix is later matched against them.
            var domainresults = con.QueryProcessor.ExecuteQuery("select distinct LastLogonUserDomain from SMS_R_System");
            foreach(WqlResultObject wm in domainresults)
            {
                if (!doms.Contains(wm.Properties["LastLogonUserDomain"].StringValue))
                {
                    doms.Add(wm.Properties["LastLogonUserDomain"].StringValue);
                }
            }
            var query = new SelectQuery("Select * from Win32_NetworkAdapterConfiguration");
            using var searcher = new ManagementObjectSearcher(query);
            using var results = searcher.Get();
            // The query is evaluated lazily, so each suffix is tested after earlier ones have been
            // added to domres. As a result, "abc.local" and "abc.corp" add "ABC" only once, and
            // only if ABC is a last-logon domain.
            foreach (var suffix in from mobj in results.Cast<ManagementBaseObject>() where mobj["DNSDomainSuffixSearchOrder"] != null select ((IEnumerable) mobj["DNSDomainSuffixSearchOrder"]).Cast<object>().Select(x => x.ToString()).ToArray() into arr from dnssuf in arr where doms.Contains(dnssuf.Split('.')[0].ToUpper()) where !domres.Contains(dnssuf.Split('.')[0].ToUpper()) select dnssuf)
            {
                domres.Add(suffix.Split('.')[0].ToUpper());
            }
            sDomRes = domres;
        }
    }
}
