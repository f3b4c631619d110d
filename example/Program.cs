/*
 * Runs the add-on against the in-memory host from start to finish. It builds the company, writes
 * the config page's settings and prints the choices the page offers. It then adds an API account
 * through the accounts view and commits the account and the page. Finally it finds each worker the
 * add-on's assembly registers for trade documents, checks that worker's visibility on a sales list
 * and runs its action. The helper answer turns whatever a call returns into one printed line.
 */
using enova365.TorbeLor.UI._config;
using enova365.TorbeLor.UI.Models;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Handel;
using System;
using System.Linq;
using System.Reflection;

namespace Example;

/// <summary>
/// Plays the host's part on the enova365 stand-in: the config page, the accounts view and the
/// workers of the sales list. It passes no licence check: what the refusal stops, it prints.
/// </summary>
public static class Program
{
    public static void Main()
    {
        var login = Company.Create();
        // Each session of the login sees the one database, so this second session finds the rows
        // that Create saved.
        var cx = Context.Empty.Clone(login.CreateSession(false, true));

        var page = Company.Configure(cx);
        Console.WriteLine($"Konfiguracja SolnoZa {page.Version}");
        Console.WriteLine("Definicje: " + string.Join(", ", page.GetListFakturaSymbol()));
        Console.WriteLine("Magazyny: " + string.Join(", ", page.GetListFakturaMagazyn()));
        Console.WriteLine("Kontrahenci: " + string.Join(", ", page.GetListDomyslnyKontrahentKod()));
        Console.WriteLine("Sposoby zapłaty: " + string.Join(", ", page.GetListNazwaSposobuZaplaty()));
        Console.WriteLine("Towary braku: " + string.Join(", ", page.GetListKodBrakuTowaru()));
        Console.WriteLine("Cechy dokumentu: " + string.Join(", ", page.GetListFeatureInvoiceId()));
        Console.WriteLine("Cechy eksportu: " + string.Join(", ", page.GetListFeatureInvoiceIsExported()));
        Console.WriteLine("Cechy pozycji: " + string.Join(", ", page.GetListFeatureInvoiceOrderPositionId()));

        var view = page.ConfigAccountsViewInfo;
        view.RaiseInitContext(cx);
        // The account count is printed before and after New, so the two numbers show whether the
        // action added a row.
        Console.WriteLine($"Konta: {((ConfigAccount[])view.RaiseCreateView(cx)).Length}");
        // New gives back the added account, which FillAccount fills in place and returns.
        var account = Company.FillAccount((ConfigAccount)view.RaiseAction(cx, ActionEventArgs.Actions.New, null), "http://127.0.0.1:5080/");
        Console.WriteLine($"Dodano: {account}, konta: {((ConfigAccount[])view.RaiseCreateView(cx)).Length}");
        // The account commits first, and the page commits only if the account gives null, so a
        // refusal from the account is the message shown.
        Console.WriteLine("Zapis konfiguracji: " + answer(() => account.OnCommitting(cx) ?? page.OnCommitting(cx)));

        var salesList = Context.Empty.Clone(login.CreateSession(false, false));
        // The sales category goes into the context that the IsVisible methods receive and the
        // workers are built with.
        salesList.Set(KategoriaHandlowa.Sprzedaż);
        foreach (var worker in typeof(_configTorbeLor).Assembly.GetCustomAttributes<WorkerAttribute>().Where(w => w.Data == typeof(DokHandlowe)))
        {
            // Takes the first public static method whose name starts with IsVisible; First throws
            // if a worker has none.
            var isVisible = worker.Worker.GetMethods(BindingFlags.Public | BindingFlags.Static).First(m => m.Name.StartsWith("IsVisible"));
            var action = worker.Worker.GetMethods().First(m => m.GetCustomAttribute<ActionAttribute>() != null);
            var name = action.GetCustomAttribute<ActionAttribute>().Name;
            // IsVisible is called with the context as its only argument, and a false answer skips
            // the worker.
            if (!(bool)isVisible.Invoke(null, new object[] { salesList }))
            {
                Console.WriteLine($"{name}: niewidoczna");
                continue;
            }
            Console.WriteLine($"{name}: " + answer(() =>
            {
                // The worker is built with the sales-list context as its only constructor
                // argument.
                var instance = Activator.CreateInstance(worker.Worker, salesList);
                // Each property marked with ContextAttribute is filled. A document array gets
                // every trade document of the session, and any other type is created from the
                // context.
                foreach (var property in worker.Worker.GetProperties().Where(p => p.GetCustomAttribute<ContextAttribute>() != null))
                    property.SetValue(instance, property.PropertyType == typeof(DokumentHandlowy[])
                        ? HandelModule.GetInstance(salesList.Session).DokHandlowe.ToArray()
                        : Activator.CreateInstance(property.PropertyType, salesList));
                // The action takes no arguments; its return value, often a message box, is handed
                // to answer.
                return action.Invoke(instance, null);
            }));
        }
        Console.WriteLine("Koniec.");
    }

    /// <summary>Answers Yes to a question and gives the last message box, or the error.</summary>
    private static string answer(Func<object> call)
    {
        try
        {
            var result = call();
            // Each question box that has a Yes handler is answered by calling that handler. The
            // loop stops at the first result that is not such a question.
            while (result is MessageBoxInformation question && question.YesHandler != null)
            {
                Console.WriteLine($"{question.Text} Tak.");
                result = question.YesHandler();
            }
            // A final message box prints its type, caption and text. Any other result, null
            // included, counts as saved.
            return result is MessageBoxInformation box ? $"[{box.Type}] {box.Caption} {box.Text}" : "zapisano";
        }
        catch (Exception ex)
        {
            // Reflection wraps whatever an invoked method throws in TargetInvocationException, so
            // its inner message is the one shown.
            return "błąd: " + (ex is TargetInvocationException { InnerException: not null } ? ex.InnerException.Message : ex.Message);
        }
    }
}
