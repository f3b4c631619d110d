namespace enova365.TorbeLor.UI._config;

/// <summary>
/// The reporting mechanism of the invoice PDF; stored in the config as an int.
/// </summary>
public enum ConfigPdfType
{
    ASPX,
    REPX,
}
