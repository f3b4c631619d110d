/*
 * Adds a sales-document list action that asks the user for confirmation and then passes the
 * selected documents to SyncDokHandlowe.ExportPdfDokumentow. IsVisibleExportPdfDokumentow shows
 * the action only in a sales view that has at least one configured account. It also stores that
 * account list in a static field, and the constructor passes this field to the licence check.
 */
using Soneta.Business;
using Soneta.Handel;
using System;
using System.Collections.Generic;
using System.Linq;
using enova365.TorbeLor.UI.Models;
using Soneta.Business.UI;

[assembly: Worker(typeof(enova365.TorbeLor.UI.Workers.DokHandloweExportPdfDokumentowWorkers), typeof(DokHandlowe))]

namespace enova365.TorbeLor.UI.Workers
{
    public class DokHandloweExportPdfDokumentowWorkers : ContextBase
    {
        private static List<ConfigAccount> configAccounts { get; set; }

        public DokHandloweExportPdfDokumentowWorkers(Context cx)
            : base(cx)
        {
            // LicenceChecker.Check runs the add-in licence test only when the list is non-null. A
            // failed test logs its message and rethrows, so the worker is not created.
            _licence.LicenceChecker.Check(Context, configAccounts);
        }

        [Context]
        public DokumentHandlowy[] Dokumenty { get; set; }

        [Action("SolnoZa/Eksportuj PDF faktury",
                Mode = ActionMode.Indifferent,
                Icon = ActionIcon.Print,
                Priority = 90010)]
        public object ExportPdfDokumentow()
        {
            try
            {
            // The export runs only when the user answers Yes, and the handler returns the export's
            // result.
            return new MessageBoxInformation
            {
                Text = "Czy na pewno chcesz wyeksportować PDF zaznaczonych faktur do systemu SolnoZa?",
                YesHandler = () => { return SyncDokHandlowe.ExportPdfDokumentow(Dokumenty); }
            };
            }
            catch (Exception ex)
            {
                // Errors raised while the prompt is being built are logged and shown as an error
                // box rather than propagated.
                Tools.SaveEnovaError(ex);
                return Tools.GetMbox("Błąd", ex.Message, MessageBoxInformationType.Error);
            }
        }

        public static bool IsVisibleExportPdfDokumentow(Context cx) 
        {
            // Besides deciding visibility, this loads the accounts into the context and the static
            // field read by the constructor.
            configAccounts = WorkersTools.AddConfigAccountsToCx(cx);

            return WorkersTools.IsCorrectView(cx, KategoriaHandlowa.Sprzedaż)
                && configAccounts.Count() > 0;
        }
    }
}
