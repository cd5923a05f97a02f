using System;
using System.Collections.Generic;
using UQTLibrary;

namespace Example
{
    /// <summary>
    /// Looks one user and one computer up through every public call of the library.
    /// Arguments: site server, DOMAIN\user, computer (defaults: SITE01 CORP\jsmith PC01).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var server = args.Length > 0 ? args[0] : "SITE01";
            var usersam = args.Length > 1 ? args[1] : @"CORP\jsmith";
            var computer = args.Length > 2 ? args[2] : "PC01";
            // The account must contain a backslash: without one, Split yields a single part and
            // the [1] on the next line throws IndexOutOfRangeException. With CORP\jsmith, domain
            // is CORP and username is jsmith.
            var domain = usersam.Split('\\')[0];
            var username = usersam.Split('\\')[1];

            SmsConnection.Connect(server, out var con);
            // A failed connection shows only as a null connection, and nothing after this point
            // runs without one.
            if (con == null)
            {
                Console.WriteLine("Connect: no SMS Provider found on {0}", server);
                return 1;
            }
            Console.WriteLine("Connect: connected to {0}", server);

            Getcomsys.Getcomdetails(con, string.Format("Name = '{0}'", computer), null, out var comdet);
            foreach (var c in comdet)
            {
                Console.WriteLine("Getcomdetails: {0} | {1} | {2} | {3} | {4} | {5} | {6} | {7} | {8} | {9}", c.ComName, c.ResId,
                    c.UName, c.IpAddress, c.Mac, c.SerialNum, c.Manu, c.Model, c.Os, c.Sysou);
            }
            // Assumes the query matched at least one computer, and uses the first one's serial
            // number.
            Checksernum.Getresid(con, comdet[0].SerialNum, out var resId);
            Console.WriteLine("Getresid {0}: {1}", comdet[0].SerialNum, resId);

            // The same user is searched once for each of these three strings, and each result set
            // is printed under its own heading.
            foreach (var seatype in new[] {"Last User Logon", "Console Count", "Primary Device"})
            {
                Checkuname.Checkusername(con, username, domain, false, false, seatype, out var users);
                Console.WriteLine("Checkusername ({0}):", seatype);
                foreach (var u in users)
                {
                    Console.WriteLine("  {0} | {1} | {2} | {3} | {4} minutes, {5} logons", u.UName, u.ComName, u.ResId, u.SerialNum,
                        u.Consolemin, u.Consolecount);
                }
            }

            GetUserOu.GetUserou(domain, username, con, out var userou, out var upn, out var mail);
            Console.WriteLine("GetUserou: {0} | {1} | {2}", userou, upn, mail);
            GetDomains.GetDoms(con, out var doms);
            Print("GetDoms", doms);

            Console.WriteLine("GetObjectDistinguishedName: {0}", CheckAd.GetObjectDistinguishedName(CheckAd.ObjectClass.User,
                CheckAd.ReturnType.DistinguishedName, username, domain));
            Console.WriteLine("GetObjectDistinguishedName: {0}", CheckAd.GetObjectDistinguishedName(CheckAd.ObjectClass.Computer,
                CheckAd.ReturnType.ObjectGuid, computer, domain));
            CheckAd.CheckadUser(usersam, out var pwdexp, out var acclock, out var phnum, out var admail, out var adupn,
                out var homedrv, out var homeltr);
            Console.WriteLine("CheckadUser: {0} | {1} | {2} | {3} | {4} | {5} | {6}", pwdexp, acclock, phnum, admail, adupn, homedrv,
                homeltr);
            GetBdeKeys.GetBitLocker(computer, domain, out var bdepwd);
            Console.WriteLine("GetBitLocker: {0}", bdepwd);

            GetCurUser.Getuser(computer, out var curUser);
            Console.WriteLine("Getuser: {0}", curUser);
            GetShares.Getshares(computer, out var shares);
            Print("Getshares", shares);
            Getuptime.Uptime(computer, out var upTime);
            Console.WriteLine("Uptime: {0}", upTime);
            Getadsite.GetADsite(computer, out var adsite);
            Console.WriteLine("GetADsite: {0}", adsite);
            GetPendingReboot.GetPending(computer, out var pending);
            Console.WriteLine("GetPending: {0}", pending);
            return 0;
        }

        /// <summary>
        /// Prints a heading and then each item indented on its own line; an empty list prints only
        /// the heading.
        /// </summary>
        private static void Print(string call, List<string> items)
        {
            Console.WriteLine("{0}:", call);
            foreach (var item in items)
            {
                Console.WriteLine("  {0}", item);
            }
        }
    }
}
