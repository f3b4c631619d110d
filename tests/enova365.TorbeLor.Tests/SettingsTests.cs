/*
 * Checks that values set on the config page are stored and read back by ConfigEnova in another
 * session, and which defaults apply when nothing is stored. The assembly attribute in this file
 * turns off parallel runs for every test class, because the tests share the server and the Log.
 */
using enova365.TorbeLor.UI._config;
using enova365.TorbeLor.UI.Models;
using Soneta.Business;
using Soneta.Handel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace enova365.TorbeLor.Tests;

public class SettingsTests
{
    [Fact]
    public void ValuesWrittenOnTheConfigPageAreReadByConfigEnovaFromAnotherSession()
    {
        var login = new Login();
        // Each setter in the initializer stores its value, so no explicit save follows.
        var page = new _configTorbeLor(Context.Empty.Clone(login.CreateSession(false, true)))
        {
            FakturaSymbol = "FV",
            FakturaMagazyn = "Firma",
            FeatureInvoiceIsExported = "Wyeksportowano",
            FakturaStan = StanDokumentuHandlowego.Zatwierdzony,
            PdfMechanizmRaportowania = ConfigPdfType.REPX,
            PdfParamDuplikat = true,
            PdfParamKopie = 2,
        };

        // A second session on the same login, so these values come from storage rather than from
        // the page object.
        var config = new ConfigEnova(login.CreateSession(true, false));

        Assert.Equal("FV", config.FakturaSymbol);
        Assert.Equal("Firma", config.FakturaMagazyn);
        Assert.Equal("Wyeksportowano", config.FeatureInvoiceIsExported);
        Assert.Equal(StanDokumentuHandlowego.Zatwierdzony, config.FakturaStan);
        Assert.Equal(ConfigPdfType.REPX, config.PdfMechanizmRaportowania);
        Assert.True(config.PdfParamDuplikat);
        Assert.Equal(2, config.PdfParamKopie);
        // Choosing REPX as the reporting mechanism is what makes the REPX path label visible.
        Assert.True(page.IsVisiblePdfPathRepxLabel);
        Assert.Equal("v. 1.0.0", page.Version);
    }

    [Fact]
    public void NothingStoredGivesTheDefaults()
    {
        // A bare Login with no company setup and no stored settings.
        var config = new ConfigEnova(new Login().CreateSession(true, false));

        Assert.Equal(string.Empty, config.FakturaSymbol);
        Assert.Equal(StanDokumentuHandlowego.Bufor, config.FakturaStan);
        Assert.Equal(ConfigPdfType.ASPX, config.PdfMechanizmRaportowania);
        Assert.True(config.PdfParamOryginal);
        Assert.False(config.PdfParamDuplikat);
        Assert.Equal(0, config.PdfParamKopie);
    }
}
