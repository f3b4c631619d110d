/*
 * Builds a sample company in the in-memory host, then gives the add-on settings and an API account
 * that refer to it. Create adds sales and purchase document definitions, a warehouse, three goods,
 * a payment method, the incidental contractor and the add-on's feature definitions, and saves them
 * all in one session. Configure and FillAccount name those rows by symbol, name or code, so a row
 * renamed in Create must be renamed there too.
 */
using enova365.TorbeLor.UI._config;
using enova365.TorbeLor.UI.Models;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Magazyny;
using Soneta.Towary;

namespace Example;

/// <summary>
/// The host's part: a small company database on the enova365 stand-in, and the add-on's settings
/// written on its config page.
/// </summary>
public static class Company
{
    public static Login Create()
    {
        var login = new Login();
        // The session is disposed when Create returns, and a session disposed unsaved takes its
        // added rows out again, so the Save below is what keeps them.
        using var session = login.CreateSession(false, false);
        var handel = HandelModule.GetInstance(session);
        // FV and FVN are the sales definitions Configure sets as FakturaSymbol and
        // FakturaSymbolNip; FZ is a purchase definition, so the config page has more than one
        // category to choose from.
        handel.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "FV", Kategoria = KategoriaHandlowa.Sprzedaż });
        handel.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "FVN", Kategoria = KategoriaHandlowa.Sprzedaż });
        handel.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "FZ", Kategoria = KategoriaHandlowa.Zakup });
        // The warehouse name "Firma" is the FakturaMagazyn value in Configure.
        handel.Magazyny.Magazyny.AddRow(new Magazyn { Nazwa = "Firma" });
        // USLUGA is the service code FillAccount gives the account as KodUslugi.
        handel.Towary.Towary.AddRow(new Towar { Kod = "USLUGA", Nazwa = "Pakiet startowy", Typ = TypTowaru.Usługa });
        // BRAK is the code Configure sets as KodBrakuTowaru.
        handel.Towary.Towary.AddRow(new Towar { Kod = "BRAK", Nazwa = "Produkt spoza kartoteki", Typ = TypTowaru.Usługa });
        handel.Towary.Towary.AddRow(new Towar { Kod = "KOSZULKA", Nazwa = "Koszulka biegowa", Typ = TypTowaru.Towar });
        KasaModule.GetInstance(session).SposobyZaplaty.AddRow(new SposobZaplaty { Nazwa = "Przelew" });
        // The incidental contractor uses the table's incidental code, so the config page can offer
        // it as a default contractor.
        CRMModule.GetInstance(session).Kontrahenci.AddRow(new Kontrahent { Kod = KontrahentTable.KodIncydentalny, Nazwa = "Kontrahent incydentalny" });
        // These text features go on trade documents under the same names that Configure assigns to
        // its Feature* settings.
        foreach (var name in new[] { "SolnoZa konto", "SolnoZa faktura", "SolnoZa zamówienie", "SolnoZa uczestnik", "SolnoZa błąd GUS" })
            handel.DokHandlowe.FeatureDefinitions.Add(new FeatureDefinition(name, FeatureTypeNumber.Text));
        // The export flag is the only Boolean feature, so it appears in a separate list of its own
        // on the config page.
        handel.DokHandlowe.FeatureDefinitions.Add(new FeatureDefinition("SolnoZa wyeksportowano", FeatureTypeNumber.Boolean));
        // The position feature is defined on document positions, not on the documents themselves.
        handel.PozycjeDokHan.FeatureDefinitions.Add(new FeatureDefinition("SolnoZa pozycja", FeatureTypeNumber.Text));
        session.Save();
        // The login is returned rather than the session: its database keeps the saved rows for
        // every later session it creates.
        return login;
    }

    /// <summary>Writes the settings through the config page's properties, as a user would.</summary>
    public static _configTorbeLor Configure(Context cx) => new _configTorbeLor(cx)
    {
        FakturaSymbol = "FV",
        FakturaSymbolNip = "FVN",
        FakturaMagazyn = "Firma",
        NazwaSposobuZaplaty = "Przelew",
        FeatureAccountGuid = "SolnoZa konto",
        FeatureInvoiceId = "SolnoZa faktura",
        FeatureInvoiceOrderId = "SolnoZa zamówienie",
        FeatureInvoiceRunUserId = "SolnoZa uczestnik",
        FeatureInvoiceOrderPositionId = "SolnoZa pozycja",
        FeatureInvoiceIsExported = "SolnoZa wyeksportowano",
        FeatureInvoiceGusError = "SolnoZa błąd GUS",
        KodBrakuTowaru = "BRAK",
        PdfPath = "Sprzedaz.aspx",
    };

    /// <summary>Fills an account with the sample user of the SolnoZa API stand-in.</summary>
    public static ConfigAccount FillAccount(ConfigAccount account, string apiEntryPoint)
    {
        account.Name = "Maraton";
        // Program passes the loopback address where the local SolnoZa API server listens.
        account.ApiEntryPoint = apiEntryPoint;
        account.ApiUsername = "biuro@maraton.example";
        account.ApiPassword = "haslo-testowe";
        account.ApiClientId = "4_solnoza-test";
        account.ApiClientSecret = "sekret-testowy";
        account.KodUslugi = "USLUGA";
        return account;
    }
}
