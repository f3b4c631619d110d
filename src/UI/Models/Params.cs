/*
 * Base parameter model for choosing which configured e-commerce account an operation applies to.
 * The constructor reads the ConfigAccount list from the Context, or starts empty, then preselects
 * the first name offered. With exactly one account only its name is offered and
 * IsReadOnlyAccountName reports true; otherwise the choices begin with "Wszystkie".
 */
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.Tools;
using Soneta.Types;

namespace enova365.TorbeLor.UI.Models;

public class Params : ContextBase
{
    public Params(
        Context cx
    ) : base(cx)
    {
        configAccounts = (List<ConfigAccount>)(cx[typeof(List<ConfigAccount>)]) ?? new List<ConfigAccount>();
        AccountName = GetListAccountName().FirstOrDefault();
    }
    protected List<ConfigAccount> configAccounts;
    /// <summary>
    /// Yields null when no account has the selected name, as with "Wszystkie" unless an account is
    /// named that.
    /// </summary>
    protected ConfigAccount configAccount => configAccounts.Where(ca => ca.Name == this.AccountName).FirstOrDefault();

    private string _accountName;
    [Caption("Konto e-commerce")]
    [Priority(1)]
    [DefaultWidth(30)]
    public string AccountName { get => _accountName; set { _accountName = value; OnChanged(); } }

    public virtual string[] GetListAccountName()
    {
        // Zero accounts falls to the else branch, so the only choice is "Wszystkie".
        if (configAccounts.Count == 1)
        {
            return configAccounts.Select(ca => ca.Name).ToArray();
        }
        else
        {
            var list = new List<string>() { "Wszystkie" };
            list.AddRange(configAccounts.Select(ca => ca.Name));
            return list.ToArray();
        }

    }

    public bool IsReadOnlyAccountName()
    {
        return configAccounts.Count == 1;
    }
}
