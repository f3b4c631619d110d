/*
 * These tests cover the PDF export of sales documents against the SolnoZa API fixture. The main
 * test imports invoices into a new company and adds two more documents by hand. It then exports
 * the whole selection twice, checking the message box counts, the written PDF, the exported flag
 * and the log. A second test checks the warning given for an empty selection.
 */
using enova365.TorbeLor.UI.Models;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Handel;
using System.IO;
using System.Linq;
using System.Text;

namespace enova365.TorbeLor.Tests;

public class ExportTests(SolnoZaApiFixture api) : IClassFixture<SolnoZaApiFixture>
{
    [Fact]
    public void OnlyImportedDocumentsNotYetExportedAreSentAndMarked()
    {
        // FakturaSymbolNip is set to FVX; with it, the selection below holds three documents, two
        // of them added by hand, so exactly one came from the import.
        var (login, account) = api.NewCompany(page => page.FakturaSymbolNip = "FVX");
        SyncDokHandlowe.ImportInvoices(account, true);
        var session = login.CreateSession(false, false);
        var handel = HandelModule.GetInstance(session);
        var reczna = new DokumentHandlowy();
        handel.DokHandlowe.AddRow(reczna);
        reczna.Definicja = handel.DefDokHandlowych.WgSymbolu["FV"];
        var obca = new DokumentHandlowy();
        handel.DokHandlowe.AddRow(obca);
        obca.Definicja = handel.DefDokHandlowych.WgSymbolu["FV"];
        // This document carries an invoice number and an account Guid that no stored account has,
        // so each run counts it under Błędy and logs the not-found message.
        obca.Features["SolnoZa faktura"] = "102";
        obca.Features["SolnoZa konto"] = "konto-bez-zapisu";
        session.Save();
        var zaznaczone = handel.DokHandlowe.ToArray();

        var box = SyncDokHandlowe.ExportPdfDokumentow(zaznaczone);
        // The second run over the same selection skips the document the first run marked, giving
        // Wyeksportowano 0 and Pominięto 2, while the failing document is still an error.
        var again = SyncDokHandlowe.ExportPdfDokumentow(zaznaczone);

        Assert.Equal("SolnoZa: Zakończono eksport PDF faktur.\r\nZaznaczono: 3. Wyeksportowano: 1. Pominięto: 1. Błędy: 1.", box.Text);
        Assert.EndsWith("Zaznaczono: 3. Wyeksportowano: 0. Pominięto: 2. Błędy: 1.", again.Text);
        // The file is named after the exported invoice's number. Its text names the template and
        // the document number FV/1/2024, the first number given under FV, since the imported
        // document received its definition before the two added by hand.
        var pdf = Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(api.PdfFolder, "101.pdf")));
        Assert.StartsWith("%PDF", pdf);
        Assert.Contains("Sprzedaz.aspx: FV/1/2024", pdf);
        // The assertion assumes the first row of the selection is the imported document.
        Assert.Equal(true, zaznaczone[0].Features["SolnoZa wyeksportowano"]);
        Assert.Null(obca.Features["SolnoZa wyeksportowano"]);
        Assert.Contains(Log.Lines, l => l.StartsWith($"Błąd dokument: '{obca}' => 'Nie znaleziono konta SolnoZa o GUIDzie 'konto-bez-zapisu'"));
    }

    [Fact]
    public void EmptySelectionGivesTheWarning()
    {
        var box = SyncDokHandlowe.ExportPdfDokumentow(new DokumentHandlowy[0]);

        Assert.Equal(MessageBoxInformationType.Warning, box.Type);
        Assert.Equal("SolnoZa: Nie zaznaczono żadnych dokumentów do eksportu.", box.Text);
    }
}
