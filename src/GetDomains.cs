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
        /// <summary>
        /// Lists the short domain names (the first DNS label, in upper case) that appear both as
        /// device logon domains and in this machine's DNS suffix search order. Each name appears
        /// once.
        /// </summary>
        public static void GetDoms(WqlConnectionManager con, out List<string> sDomRes)
        {
            var doms = new List<string>();
            var domres = new List<string>();
            var domuqr = con.QueryProcessor.ExecuteQuery("select distinct LastLogonUserDomain from SMS_R_System");
            foreach(WqlResultObject wm in domuqr)
            {
                if (!doms.Contains(wm.Properties["LastLogonUserDomain"].StringValue))
                {
                    doms.Add(wm.Properties["LastLogonUserDomain"].StringValue);
                }
            }
            var ns = new SelectQuery("Select * from Win32_NetworkAdapterConfiguration");
            using var mos = new ManagementObjectSearcher(ns);
            using var results = mos.Get();
            // A suffix counts when its first label, in upper case, is a known logon domain. For
            // example "corp.example.com" gives "CORP". The domain names are stored exactly as
            // returned by the query.
            foreach (var q in from mobj in results.Cast<ManagementBaseObject>() where mobj["DNSDomainSuffixSearchOrder"] != null select ((IEnumerable) mobj["DNSDomainSuffixSearchOrder"]).Cast<object>().Select(x => x.ToString()).ToArray() into arr from dnssufs in arr let m = new {arr, dnssufs} where doms.Contains(m.dnssufs.Split('.')[0].ToUpper()) where !domres.Contains(m.dnssufs.Split('.')[0].ToUpper()) select m.dnssufs)
            {
                domres.Add(q.Split('.')[0].ToUpper());
            }
            sDomRes = domres;
        }
    }
}
