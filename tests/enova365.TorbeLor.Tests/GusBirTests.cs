/*
 * These tests drive the add-on's GUS BIR client and the invoice import against a local registry
 * server. The fixture starts that server from the repository's companies.json and publishes its
 * address in GUS_BIR_URL. It also owns a SolnoZa API fixture that the import test uses to create a
 * company. The tests look up a company by a formatted NIP and check the error for an unknown NIP.
 * They then check that imported invoices share one customer per NIP, filled from the registry
 * where it knows the NIP and from the invoice otherwise.
 */
using enova365.TorbeLor.UI.Models;
using Microsoft.AspNetCore.Builder;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel;
using System;
using System.IO;
using System.Linq;

namespace enova365.TorbeLor.Tests;

/// <summary>
/// The GUS BIR stand-in on a free loopback port; GUS_BIR_URL points the add-on's client at it.
/// </summary>
public sealed class GusBirFixture : IDisposable
{
    private readonly WebApplication app;

    public GusBirFixture()
    {
        // The API fixture is created directly rather than injected by xUnit, so this fixture must
        // dispose it itself in Dispose.
        var api = new SolnoZaApiFixture();
        Api = api;
        // Port 0 lets the system pick a free port, so the service address is read from app.Urls
        // only after StartAsync has bound it.
        app = GusBirServer.GusBirServer.Create(new[] { "https://127.0.0.1:0", Path.Combine(api.Repo, "stubs/GusBir/companies.json") });
        app.StartAsync().Wait();
        // The variable is process-wide, so every client call in this test class goes to this
        // server until Dispose clears it.
        Environment.SetEnvironmentVariable("GUS_BIR_URL", app.Urls.First() + "/wsBIR/UslugaBIRzewnPubl.svc");
    }

    public SolnoZaApiFixture Api { get; }

    public void Dispose()
    {
        // The variable is cleared before the server stops, so no later client call is pointed at a
        // stopped address.
        Environment.SetEnvironmentVariable("GUS_BIR_URL", null);
        app.StopAsync().Wait();
        Api.Dispose();
    }
}

public class GusBirTests(GusBirFixture gus) : IClassFixture<GusBirFixture>
{
    [Fact]
    public void CompanyIsFoundByAFormattedNip()
    {
        // The "PL" prefix and dashes do not prevent the lookup. The registry's voivodeship comes
        // back upper-case, as MAZOWIECKIE.
        var podmiot = GusBirSoapClient.GetPodmiotByNip("PL 526-000-12-46");

        Assert.Equal("BIEGACZ SPÓŁKA Z OGRANICZONĄ ODPOWIEDZIALNOŚCIĄ", podmiot.Nazwa);
        Assert.Equal("012345678", podmiot.Regon);
        Assert.Equal("MAZOWIECKIE", podmiot.Wojewodztwo);
    }

    [Fact]
    public void UnknownNipThrowsTheRegistrysCode()
    {
        var ex = Assert.Throws<ExceptionWithoutStack>(() => GusBirSoapClient.GetPodmiotByNip("111-222-33-44"));

        // The message quotes the NIP as digits only: "111-222-33-44" becomes "1112223344".
        Assert.Contains("'1112223344'", ex.Message);
        Assert.Contains("Kod '4'", ex.Message);
    }

    [Fact]
    public void CompanyInvoicesGetOneCustomerPerNipFromTheRegistryOrFromTheInvoice()
    {
        var (login, account) = gus.Api.NewCompany();

        // All four invoices are fetched and added, and none is skipped or failed, even though one
        // NIP is unknown to the registry.
        var box = SyncDokHandlowe.ImportInvoices(account, true);

        Assert.Contains("Pobrano: 4. Dodano: 4. Zaktualizowano: 0. Pominięto: 0. Błędy: 0.", box.Text);
        var session = login.CreateSession(true, false);
        // Documents are keyed by their SolnoZa invoice number; two documents with one number would
        // make ToDictionary throw.
        var faktury = HandelModule.GetInstance(session).DokHandlowe.ToDictionary(d => (string)d.Features["SolnoZa faktura"]);
        // Invoices 102 and 103 share this NIP, yet exactly one customer may exist for it, with the
        // registry's MAZOWIECKIE stored as Wojewodztwa.mazowieckie.
        var biegacz = Assert.Single(CRMModule.GetInstance(session).Kontrahenci, k => k.NIP == "5260001246");
        Assert.Equal(("BIEGACZ SPÓŁKA Z OGRANICZONĄ ODPOWIEDZIALNOŚCIĄ", "012345678", Wojewodztwa.mazowieckie),
            (biegacz.Nazwa, biegacz.REGON, biegacz.Adres.Wojewodztwo));
        Assert.Equal(("ul. Testowa", "12", "4", "00-950", "Warszawa", "Śródmieście"),
            (biegacz.Adres.Ulica, biegacz.Adres.NrDomu, biegacz.Adres.NrLokalu, biegacz.Adres.KodPocztowyS, biegacz.Adres.Miejscowosc, biegacz.Adres.Gmina));
        Assert.Equal("FVN", faktury["102"].Definicja.Symbol);
        Assert.Same(biegacz, faktury["102"].Kontrahent);
        Assert.Same(biegacz, faktury["103"].Kontrahent);
        Assert.Null(faktury["102"].Features["SolnoZa błąd GUS"]);

        // Invoice 104's NIP is unknown to the registry, so its customer takes a BEZ_NAZWY_FV_104
        // name and the invoice's address, and the registry's code 4 error is kept on the document.
        var bezGus = faktury["104"].Kontrahent;
        Assert.Equal(("BEZ_NAZWY_FV_104", "1112223344", "Polna", "30-001", "Kraków"),
            (bezGus.Nazwa, bezGus.NIP, bezGus.Adres.Ulica, bezGus.Adres.KodPocztowyS, bezGus.Adres.Miejscowosc));
        Assert.Contains("Kod '4'", (string)faktury["104"].Features["SolnoZa błąd GUS"]);
    }
}
