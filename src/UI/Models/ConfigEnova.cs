/*
 * Reads the add-in's settings once, in the constructor, from the host configuration through
 * _configTorbeLor.GetValue. Each key is _configTorbeLor.prefix followed by the property name taken
 * with nameof. Renaming a property therefore changes the key it reads, and the value stored under
 * the old key is no longer found. Setters are private, so an instance is a fixed snapshot; a
 * changed setting is seen only by a new ConfigEnova.
 */
using enova365.TorbeLor.UI._config;
using Soneta.Business;
using Soneta.Handel;

namespace enova365.TorbeLor.UI.Models;

public class ConfigEnova
{
    public string FakturaSymbol { get; private set; }
    public string FakturaSymbolNip { get; private set; }
    public string FakturaMagazyn { get; private set; }
    public string DomyslnyKontrahentKod { get; private set; }
    public string NazwaSposobuZaplaty { get; private set; }
    public StanDokumentuHandlowego FakturaStan { get; private set; }

    /// <summary>
    /// These settings are read as plain strings under their own keys and are empty when not set.
    /// </summary>
    public string FeatureAccountGuid { get; private set; }
    public string FeatureInvoiceId { get; private set; }
    public string FeatureInvoiceOrderId { get; private set; }
    public string FeatureInvoiceRunUserId { get; private set; }
    public string FeatureInvoiceOrderPositionId { get; private set; }
    public string FeatureInvoiceIsExported { get; private set; }
    public string FeatureInvoiceGusError { get; private set; }

    public string KodBrakuTowaru { get; private set; }
    /// <summary>
    /// PdfMechanizmRaportowania, PdfPath and the three PdfParam values control how
    /// BodyInvoiceExportPdf renders the PDF.
    /// </summary>
    public ConfigPdfType PdfMechanizmRaportowania { get; private set; }
    public string PdfPath { get; private set; }
    public bool PdfParamOryginal { get; private set; }
    public bool PdfParamDuplikat { get; private set; }
    public int PdfParamKopie { get; private set; }

    public ConfigEnova(Session session)
    {
        FakturaSymbol = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(FakturaSymbol), string.Empty);
        FakturaSymbolNip = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(FakturaSymbolNip), string.Empty);
        FakturaMagazyn = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(FakturaMagazyn), string.Empty);
        DomyslnyKontrahentKod = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(DomyslnyKontrahentKod), string.Empty);
        NazwaSposobuZaplaty = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(NazwaSposobuZaplaty), string.Empty);
        // An unset FakturaStan falls back to Bufor; every string setting falls back to an empty
        // string.
        FakturaStan = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(FakturaStan), StanDokumentuHandlowego.Bufor);

        FeatureAccountGuid = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(FeatureAccountGuid), string.Empty);
        FeatureInvoiceId = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(FeatureInvoiceId), string.Empty);
        FeatureInvoiceOrderId = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(FeatureInvoiceOrderId), string.Empty);
        FeatureInvoiceRunUserId = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(FeatureInvoiceRunUserId), string.Empty);
        FeatureInvoiceOrderPositionId = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(FeatureInvoiceOrderPositionId), string.Empty);
        FeatureInvoiceIsExported = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(FeatureInvoiceIsExported), string.Empty);
        FeatureInvoiceGusError = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(FeatureInvoiceGusError), string.Empty);

        KodBrakuTowaru = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(KodBrakuTowaru), string.Empty);
        // Unset PDF settings default to the ASPX mechanism, original on, duplicate off and zero
        // copies. PdfPath stays empty, which makes report generation throw.
        PdfMechanizmRaportowania = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(PdfMechanizmRaportowania), ConfigPdfType.ASPX);
        PdfPath = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(PdfPath), string.Empty);
        PdfParamOryginal = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(PdfParamOryginal), true);
        PdfParamDuplikat = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(PdfParamDuplikat), false);
        PdfParamKopie = _configTorbeLor.GetValue(session, _configTorbeLor.prefix + nameof(PdfParamKopie), 0);
    }
}
