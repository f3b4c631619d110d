/*
 * Extends the account selection with a switch, on by default, to import only new invoices; each
 * change raises OnChanged.
 */
using Soneta.Business;
using Soneta.Core;
using Soneta.Tools;
using Soneta.Types;

namespace enova365.TorbeLor.UI.Models;

public class ParamsImportInvoices : Params
{
    public ParamsImportInvoices(
        Context cx
    ) : base(cx)
    {
    }

    bool _isOnlyNew = true;
    [Caption("Wyłącznie nowe faktury")]
    public bool IsOnlyNew { get => _isOnlyNew; set { _isOnlyNew = value; OnChanged(); } }
}
