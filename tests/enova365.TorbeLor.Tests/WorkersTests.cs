/*
 * Tests the invoice-import worker: when it is visible, that the licence stops its construction,
 * that it is registered for DokHandlowe, and how its dialog offers accounts. Each case builds its
 * context with list, which stores the given accounts in a new company.
 */
using enova365.TorbeLor.UI.Models;
using enova365.TorbeLor.UI.Workers;
using Example;
using Soneta.Business;
using Soneta.Business.Licence;
using Soneta.Handel;
using System.Collections.Generic;
using System.Reflection;

namespace enova365.TorbeLor.Tests;

public class WorkersTests
{
    /// <summary>
    /// Accounts are built without a session, get the writing session before being stored, and the
    /// returned context uses a separate session with the trade category set.
    /// </summary>
    private static Context list(KategoriaHandlowa kategoria, params ConfigAccount[] accounts)
    {
        var login = Company.Create();
        var session = login.CreateSession(false, true);
        foreach (var account in accounts)
            account.Session = session;
        JsonTools.SaveConfigAccountsJsonToEnova(session, new List<ConfigAccount>(accounts));
        var cx = Context.Empty.Clone(login.CreateSession(false, false));
        // Visibility depends on this category as well as on the accounts.
        cx.Set(kategoria);
        return cx;
    }

    [Fact]
    public void ImportIsVisibleInSalesWithAnActiveAccountAndThenTheLicenceRefusesTheWorker()
    {
        var sales = list(KategoriaHandlowa.Sprzedaż, new ConfigAccount(null) { Name = "Maraton" });

        // Visible only for Sprzedaż with an active account. An account that does not set IsActive
        // counts as active.
        Assert.True(DokHandloweImportInvoicesWorkers.IsVisibleImportInvoices(sales));
        Assert.False(DokHandloweImportInvoicesWorkers.IsVisibleImportInvoices(list(KategoriaHandlowa.Zakup, new ConfigAccount(null) { Name = "Maraton" })));
        Assert.False(DokHandloweImportInvoicesWorkers.IsVisibleImportInvoices(list(KategoriaHandlowa.Sprzedaż, new ConfigAccount(null) { Name = "Maraton", IsActive = false })));
        // Construction itself throws when the licence check fails.
        Assert.Throws<LicenceException>(() => new DokHandloweImportInvoicesWorkers(sales));
        // The assembly-level WorkerAttribute is what attaches the worker to the DokHandlowe list.
        Assert.Contains(typeof(WorkersTools).Assembly.GetCustomAttributes<WorkerAttribute>(),
            w => w.Worker == typeof(DokHandloweImportInvoicesWorkers) && w.Data == typeof(DokHandlowe));
    }

    [Fact]
    public void ImportDialogOffersOneAccountAloneAndSeveralAfterWszystkie()
    {
        var one = list(KategoriaHandlowa.Sprzedaż, new ConfigAccount(null) { Name = "Maraton" });
        var several = list(KategoriaHandlowa.Sprzedaż, new ConfigAccount(null) { Name = "Maraton" }, new ConfigAccount(null) { Name = "Bieg nocny" });
        // ParamsImportInvoices reads the accounts that this call puts into the context, so it must
        // run first.
        WorkersTools.AddConfigAccountsToCx(one);
        WorkersTools.AddConfigAccountsToCx(several);

        var single = new ParamsImportInvoices(one);
        var many = new ParamsImportInvoices(several);

        Assert.Equal(new[] { "Maraton" }, single.GetListAccountName());
        Assert.Equal(("Maraton", true), (single.AccountName, single.IsReadOnlyAccountName()));
        // With several accounts, "Wszystkie" comes first and is preselected and editable, followed
        // by the names in alphabetical order rather than stored order. A single account is
        // preselected and read-only.
        Assert.Equal(new[] { "Wszystkie", "Bieg nocny", "Maraton" }, many.GetListAccountName());
        Assert.Equal(("Wszystkie", false), (many.AccountName, many.IsReadOnlyAccountName()));
    }
}
