/*
 * Adds a sales-document list action that imports invoices from SolnoZa, for one configured account
 * or for all of them. The account name and the only-new flag come from ParamsImportInvoices in the
 * context. The action is visible only in a sales view with at least one account. The constructor
 * runs the licence check against the account list loaded by the most recent visibility call.
 */
using enova365.TorbeLor.UI.Models;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Handel;
using System;
using System.Collections.Generic;
using System.Linq;

[assembly: Worker(typeof(enova365.TorbeLor.UI.Workers.DokHandloweImportInvoicesWorkers), typeof(DokHandlowe))]

namespace enova365.TorbeLor.UI.Workers
{
    public class DokHandloweImportInvoicesWorkers : ContextBase
    {
        /// <summary>
        /// Static and shared. It is filled by IsVisibleImportInvoices, so the constructor's licence
        /// check uses the list from the last visibility call.
        /// </summary>
        private static List<ConfigAccount> configAccounts { get; set; }

        public DokHandloweImportInvoicesWorkers(Context cx)
            : base(cx)
        {
            // Check skips the licence test while the static list is still null, which is the case
            // before any visibility call has filled it.
            _licence.LicenceChecker.Check(Context, configAccounts);
        }

        [Context]
        public ParamsImportInvoices @params { get; set; }

        [Action("SolnoZa/Importuj faktury",
                Mode = ActionMode.Indifferent,
                Icon = ActionIcon.Print,
                Priority = 90000)]
        public object ImportInvoices()
        {
            try
            {
                // The action takes the accounts cached in its own context.
                var configAccounts = WorkersTools.AddConfigAccountsToCx(Context);
                // The literal "Wszystkie" selects every account. Each import's result text is
                // joined to the others with a line break and shown in one information box, so two
                // accounts give two lines.
                if (@params.AccountName == "Wszystkie")
                {
                    var mbtext = "";
                    foreach (var ca in configAccounts)
                    {
                        mbtext += SyncDokHandlowe.ImportInvoices(ca, @params.IsOnlyNew).Text + "\r\n";
                    }
                    return Tools.GetMbox("Synchronizacja SolnoZa...", mbtext, MessageBoxInformationType.Information);
                }
                else
                {
                    // If no account has this name, FirstOrDefault gives null, and that null is
                    // passed to ImportInvoices unchanged.
                    var ca = configAccounts.Where(ca => ca.Name == @params.AccountName).FirstOrDefault();
                    return SyncDokHandlowe.ImportInvoices(ca, @params.IsOnlyNew);
                }
            }
            catch (Exception ex)
            {
                Tools.SaveEnovaError(ex);
                return Tools.GetMbox("Błąd", ex.Message, MessageBoxInformationType.Error);
            }
        }

        public static bool IsVisibleImportInvoices(Context cx) 
        {
            configAccounts = WorkersTools.AddConfigAccountsToCx(cx);

            return WorkersTools.IsCorrectView(cx, KategoriaHandlowa.Sprzedaż)
                && configAccounts.Count() > 0;
        }
    }
}
