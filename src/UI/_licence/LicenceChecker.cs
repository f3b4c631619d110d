using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Business.Licence;
using Soneta.Types;
using System;
using System.Collections.Generic;
using enova365.TorbeLor.UI.Models;

namespace enova365.TorbeLor.UI._licence
{
    /// <summary>
    /// Guards every use of the add-on: callers pass the account list, and the licence is checked
    /// only when that list exists.
    /// </summary>
    public class LicenceChecker
    {
        //Wymagane przy licencjonowaniu!
        private static bool checkLicence = true;//true w releasie
        public static readonly String Company = "PRIDAREX";//nazwa firmy kontaktowej - taż w project.xml!
        public static readonly String DllName = "enova365.TorbeLor";//nazwa biblioteki (projektu) - taż w project.xml!
        public static readonly Date Date = new Date(2022, 7, 11);//wygenerowane data: 2022-07-11
        public static readonly byte[] PublicKey = new byte[] { /* licence public key placeholder */ };

        /// <summary>
        /// Funkcja sprawdza czy moduł jest licencjonowany
        /// </summary>
        public static void Check(Context cx, List<ConfigAccount> configAccounts)
        {
            // A null account list skips the licence check entirely. Workers pass null until their
            // visibility check has loaded the accounts.
            if (configAccounts != null)
            {
                check(cx);
            }
        }

        private static void check(Context cx)
        {
            try
            {
                if (checkLicence)
                {
                    checkLicenses(cx, DllName);
                }
            }
            catch (Exception ex)
            {
                // The message goes to the ERP log first, so the failure is recorded even though it
                // is rethrown to the caller.
                Tools.SaveEnovaLog(ex.Message);
                throw ex;
            }
        }

        private static void checkLicenses(Context cx, String name)
        {
            bool check = cx.Login.CheckAddinLicence(Company, name, PublicKey, Date);
            if (!check)
            {
                // This runs only after the key-based check fails. The call with the final true
                // argument makes the platform report the licence error.
                cx.Login.CheckAddinLicence(Company, name, Date, true);//error
            }
        }
    }


}
