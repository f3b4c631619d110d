/*
 * Helpers for workers: checking the trade category held in the context, and loading the active API
 * accounts once per context.
 */
using enova365.TorbeLor.UI.Models;
using Soneta.Handel;
using Soneta.Kasa;
using System.Collections.Generic;
using System.Linq;

namespace enova365.TorbeLor.UI.Workers;

public static class WorkersTools
{
    /// <summary>
    /// Returns true only when the context holds a KategoriaHandlowa that is one of the given ones;
    /// no category in the context, or no arguments, gives false.
    /// </summary>
    public static bool IsCorrectView(Soneta.Business.Context cx, params KategoriaHandlowa[] kategorieHandlowe)
    {
        var isView = false;
        var kategoriaCx = cx[typeof(KategoriaHandlowa), false];
        if (kategoriaCx != null)
        {
            var kategoria = (KategoriaHandlowa)kategoriaCx;
            isView = kategorieHandlowe.Contains(kategoria);
        }
        return isView;
    }

    public static List<ConfigAccount> AddConfigAccountsToCx(Soneta.Business.Context cx)
    {
        // The list is loaded only once per context; later calls return the cached list even if the
        // stored accounts have changed.
        var accountsSession = (List<ConfigAccount>)cx[typeof(List<ConfigAccount>), false];
        if (accountsSession == null)
        {
            using var session = cx.Session.Login.CreateSession(true, false);
            var accounts = JsonTools.GetConfigAccountsFromEnovaJson(session)
                .Where(ca => ca.IsActive).ToList();
            cx.Set(accounts);
        }

        return (List<ConfigAccount>)cx[typeof(List<ConfigAccount>), false];
    }
}
