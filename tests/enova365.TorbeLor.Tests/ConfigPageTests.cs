/*
 * Each test exercises the account configuration page on a fresh company, because xUnit builds this
 * class anew for every test. The constructor stores one account named Maraton through JsonTools.
 * It then builds the page on a cloned context and raises InitContext on the page's accounts view.
 * The shown() helper reads what the view currently holds from its CreateView result. The stored()
 * helper reads account names back through a new session, so assertions can tell the page's own
 * rows apart from what was saved. Commits go through the page's OnCommitting, and Log.Lines counts
 * show whether a refusal was logged.
 */
using enova365.TorbeLor.UI._config;
using enova365.TorbeLor.UI.Models;
using Example;
using Soneta.Business;
using Soneta.Business.Licence;
using Soneta.Business.UI;
using System;
using System.Linq;

namespace enova365.TorbeLor.Tests;

public class ConfigPageTests
{
    private readonly Login login = Company.Create();
    private readonly Session session;
    private readonly Context cx;
    private readonly _configTorbeLor page;
    private readonly ViewInfo view;

    public ConfigPageTests()
    {
        session = login.CreateSession(false, true);
        JsonTools.SaveConfigAccountsJsonToEnova(session, new() { Company.FillAccount(new ConfigAccount(session), "http://127.0.0.1:1/") });
        cx = Context.Empty.Clone(session);
        page = new _configTorbeLor(cx);
        view = page.ConfigAccountsViewInfo;
        view.RaiseInitContext(cx);
    }

    /// <summary>
    /// The view's data source is cast to an array; a source of another type would throw
    /// InvalidCastException here rather than fail an assertion.
    /// </summary>
    private ConfigAccount[] shown() => (ConfigAccount[])view.RaiseCreateView(cx);

    /// <summary>
    /// A separate session reads the saved JSON, so accounts that exist only in the page's view
    /// never appear in this list.
    /// </summary>
    private string[] stored() => JsonTools.GetConfigAccountsFromEnovaJson(login.CreateSession(true, false)).Select(ca => ca.Name).ToArray();

    [Fact]
    public void AccountsViewLoadsTheStoredAccountsAddsAndDeletes()
    {
        var maraton = Assert.Single(shown());
        Assert.Equal("Maraton", maraton.Name);

        // RaiseAction returns FocusedData after the handlers run, so the test takes the New
        // handler's focused row as the account it added.
        var added = view.RaiseAction(cx, ActionEventArgs.Actions.New, maraton);
        // InitContext is raised again before the view is read; the next assertion expects the
        // added account after Maraton, in that order.
        view.RaiseInitContext(cx);
        Assert.Equal(new object[] { maraton, added }, shown());

        view.RaiseAction(cx, ActionEventArgs.Actions.Delete, maraton);
        // After Delete with Maraton focused, the only row left must be the very instance that New
        // returned.
        Assert.Same(added, Assert.Single(shown()));
    }

    [Fact]
    public void CommitWithTwoAccountsOfOneNameIsRefusedBeforeAnythingIsStored()
    {
        ((ConfigAccount)view.RaiseAction(cx, ActionEventArgs.Actions.New, null)).Name = "Maraton";
        // The log count is taken after the duplicate name is set, so an unchanged count later
        // proves the refused commit logged nothing.
        var logged = Log.Lines.Count;

        var ex = Assert.Throws<Exception>(() => page.OnCommitting(cx));

        Assert.Equal("Istnieje już konto o nazwie 'Maraton'.", ex.Message);
        Assert.Equal(logged, Log.Lines.Count);
        Assert.Equal(new[] { "Maraton" }, stored());
    }

    [Fact]
    public void CommitWithValidAccountsIsRefusedByTheLicenceAndLogged()
    {
        ((ConfigAccount)view.RaiseAction(cx, ActionEventArgs.Actions.New, null)).Name = "Półmaraton";

        // With distinct names the commit passes the name checks and reaches the licence, which
        // refuses it; its message must be the last logged line, and storage still holds only
        // Maraton.
        var ex = Assert.Throws<LicenceException>(() => page.OnCommitting(cx));

        Assert.Equal(ex.Message, Log.Lines.Last());
        Assert.Equal(new[] { "Maraton" }, stored());
    }

    [Fact]
    public void CommitWithTheAccountsViewNeverOpenedKeepsTheStoredAccounts()
    {
        // This context never went through the view's InitContext or CreateView, and committing on
        // it must leave the stored accounts as they were.
        var unopened = Context.Empty.Clone(session);

        new _configTorbeLor(unopened).OnCommitting(unopened);

        Assert.Equal(new[] { "Maraton" }, stored());
    }

    [Fact]
    public void AccountWithoutANameIsRefusedByItsOwnCommit()
    {
        var ex = Assert.Throws<Exception>(() => new ConfigAccount(session).OnCommitting(cx));

        Assert.Equal("Pole Ogólne/Nazwa konta jest wymagane.", ex.Message);
    }

    [Fact]
    public void StoredAccountsComeBackOrderedByNameWithAGuidAndTheSession()
    {
        // The accounts are saved unordered, with Lato's Guid set to an empty string; reading them
        // back must give them sorted by name, each with a parseable Guid and bound to the reading
        // session.
        JsonTools.SaveConfigAccountsJsonToEnova(session, new()
        {
            new ConfigAccount(session) { Name = "Zima" },
            new ConfigAccount(session) { Name = "Lato", Guid = "" },
        });
        var reader = login.CreateSession(true, false);

        var accounts = JsonTools.GetConfigAccountsFromEnovaJson(reader);

        Assert.Equal(new[] { "Lato", "Zima" }, accounts.Select(ca => ca.Name));
        Assert.All(accounts, ca => Assert.True(Guid.TryParse(ca.Guid, out _)));
        Assert.All(accounts, ca => Assert.Same(reader, ca.Session));
    }
}
