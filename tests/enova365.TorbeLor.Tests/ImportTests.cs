/*
 * Tests of the invoice import against the local HTTP service the fixture starts with its sample
 * data. Each test gets a fresh company from NewCompany, adjusts its settings or stored account if
 * needed, and calls SyncDokHandlowe.ImportInvoices. It then checks the returned message text, the
 * Log lines and the documents read back through a new session. The server is shared by the class,
 * but no test reuses another's company.
 */
using enova365.TorbeLor.UI.Models;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Types;
using System;
using System.Linq;

namespace enova365.TorbeLor.Tests;

public class ImportTests(SolnoZaApiFixture api) : IClassFixture<SolnoZaApiFixture>
{
    /// <summary>
    /// Opens a new session on each call, so the result shows what the import has saved by then.
    /// </summary>
    private static DokumentHandlowy[] documents(Login login) =>
        HandelModule.GetInstance(login.CreateSession(true, false)).DokHandlowe.ToArray();

    [Fact]
    public void PersonInvoiceBecomesASalesDocumentAndFailingInvoicesAreCountedAsErrors()
    {
        // No document definition has the symbol FVX, so every invoice routed to it fails. The log
        // line checked below shows this for invoice 102.
        var (login, account) = api.NewCompany(page => page.FakturaSymbolNip = "FVX");

        var box = SyncDokHandlowe.ImportInvoices(account, true);

        // The counts add up: 4 fetched = 1 added + 0 updated + 0 skipped + 3 errors.
        Assert.Equal("SolnoZa: Zakończono import faktur.\r\nPobrano: 4. Dodano: 1. Zaktualizowano: 0. Pominięto: 0. Błędy: 3.", box.Text);
        Assert.Contains(Log.Lines, l => l.StartsWith("Błąd dokumentu ID: '102' => 'Nieznaleziona definicja dokumentu: 'FVX'."));
        var faktura = Assert.Single(documents(login));
        Assert.Equal("FV/1/2024", faktura.Numer.NumerPelny);
        Assert.Equal("Firma", faktura.Magazyn.Nazwa);
        // The buyer is the incidental contractor, so the person's name and address live only in
        // the document's own contractor data.
        Assert.Equal(KontrahentTable.KodIncydentalny, faktura.Kontrahent.Kod);
        Assert.Equal("Jan Kowalski", faktura.DaneKontrahenta.Nazwa);
        Assert.Equal("Długa", faktura.DaneKontrahenta.Adres.Ulica);
        Assert.Equal(new Date(2024, 5, 2), faktura.Data);
        Assert.Equal("ID zgłoszenia: 9001", faktura.Opis.ToString());
        // These features link the document back to the account, the invoice (101), the order (501)
        // and the participant. The participant value 9001 also appears in the description.
        Assert.Equal(account.Guid, faktura.Features["SolnoZa konto"]);
        Assert.Equal("101", faktura.Features["SolnoZa faktura"]);
        Assert.Equal("501", faktura.Features["SolnoZa zamówienie"]);
        Assert.Equal("9001", faktura.Features["SolnoZa uczestnik"]);
        // Positions keep the order of the source lines. A product with no matching goods gets the
        // code BRAK, and its name and product ID go into the full name.
        Assert.Collection(faktura.Pozycje,
            p => Assert.Equal(("USLUGA", 1d, 120d), (p.Towar.Kod, p.Ilosc.Value, p.Cena.Value)),
            p => Assert.Equal(("KOSZULKA", 2d, 25d, "7001"), (p.Towar.Kod, p.Ilosc.Value, p.Cena.Value, p.Features["SolnoZa pozycja"])),
            p => Assert.Equal(("BRAK", "Nazwa: Medal grawerowany\r\nID produktu: 32"), (p.Towar.Kod, p.PełnaNazwa)));
        var platnosc = Assert.Single(faktura.Platnosci);
        Assert.Equal((185.5m, "Przelew"), (platnosc.Kwota.Value, platnosc.SposobZaplaty.Nazwa));
        // New documents stay in Bufor, the default state when FakturaStan is not set.
        Assert.Equal(StanDokumentuHandlowego.Bufor, faktura.Stan);
    }

    [Fact]
    public void ImportedAgainTheDocumentIsUpdatedInBuforAndSkippedOnceItLeftBufor()
    {
        var (login, account) = api.NewCompany(page => page.FakturaSymbolNip = "FVX");
        var session = login.CreateSession(false, false);
        var hm = HandelModule.GetInstance(session);
        // A foreign FVN document whose position carries the same "SolnoZa pozycja" value (7001) as
        // an imported line. Its quantity of 5 must survive both imports.
        var inny = new DokumentHandlowy { Definicja = hm.DefDokHandlowych.WgSymbolu["FVN"] };
        hm.DokHandlowe.AddRow(inny);
        var obca = new PozycjaDokHandlowego(inny) { Towar = hm.Towary.Towary.WgKodu["KOSZULKA"], Ilosc = new Quantity(5, "szt") };
        hm.PozycjeDokHan.AddRow(obca);
        obca.Features["SolnoZa pozycja"] = "7001";
        session.Save();
        // The first import adds the document in Bufor.
        SyncDokHandlowe.ImportInvoices(account, true);
        // The page is built only for its setter, which stores the new target state in a separate
        // session.
        new UI._config._configTorbeLor(Context.Empty.Clone(login.CreateSession(false, true))) { FakturaStan = StanDokumentuHandlowego.Zatwierdzony };

        // The second import finds the document still in Bufor, so it updates it and moves it to
        // Zatwierdzony. The third import finds it approved, so it skips it and logs why.
        var updated = SyncDokHandlowe.ImportInvoices(account, true);
        var skipped = SyncDokHandlowe.ImportInvoices(account, true);

        Assert.Contains("Dodano: 0. Zaktualizowano: 1. Pominięto: 0.", updated.Text);
        Assert.Contains("Dodano: 0. Zaktualizowano: 0. Pominięto: 1.", skipped.Text);
        var faktura = documents(login).Single(d => d != inny);
        // After the update there are still 3 positions and one payment, so updating does not
        // append duplicates.
        Assert.Equal(3, faktura.Pozycje.Count());
        Assert.Equal(5d, obca.Ilosc.Value);
        Assert.Single(faktura.Platnosci);
        Assert.Equal(StanDokumentuHandlowego.Zatwierdzony, faktura.Stan);
        Assert.Contains("Nie można aktualizować zatwierdzonego dokumentu: 'FV/1/2024'.", Log.Lines);
    }

    [Fact]
    public void AStoredTokenTheServiceNoLongerAcceptsIsRenewed()
    {
        var (login, account) = api.NewCompany();
        var session = login.CreateSession(false, true);
        var stored = JsonTools.GetConfigAccountsFromEnovaJson(session);
        // Only the stored JSON gets the token the service rejects. Fetching all 4 invoices shows
        // the import obtains a new token itself.
        stored[0].ApiToken = "wygasly-token";
        JsonTools.SaveConfigAccountsJsonToEnova(session, stored);

        var box = SyncDokHandlowe.ImportInvoices(account, true);

        Assert.Contains("Pobrano: 4.", box.Text);
    }

    [Fact]
    public void WrongApiPasswordEndsTheImportWithTheServicesError()
    {
        var (login, account) = api.NewCompany();
        var session = login.CreateSession(false, true);
        var stored = JsonTools.GetConfigAccountsFromEnovaJson(session);
        stored[0].ApiPassword = "złe hasło";
        JsonTools.SaveConfigAccountsJsonToEnova(session, stored);

        // The service's authentication error is rethrown as a plain Exception, and no document is
        // saved.
        var ex = Assert.Throws<Exception>(() => SyncDokHandlowe.ImportInvoices(account, true));

        Assert.Equal("invalid_grant Invalid username, password or client.", ex.Message);
        Assert.Empty(documents(login));
    }
}
