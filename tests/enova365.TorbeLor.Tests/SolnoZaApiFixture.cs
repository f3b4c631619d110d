using enova365.TorbeLor.UI.Models;
using Example;
using Microsoft.AspNetCore.Builder;
using Soneta.Business;
using System;
using System.IO;
using System.Linq;

namespace enova365.TorbeLor.Tests;

/// <summary>
/// The SolnoZa API stand-in on a free loopback port, serving its sample data, and a company whose
/// settings and account point at it.
/// </summary>
public sealed class SolnoZaApiFixture : IDisposable
{
    private readonly WebApplication app;

    public SolnoZaApiFixture()
    {
        var repo = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(repo, "enova365.TorbeLor.slnx")))
            repo = Path.GetDirectoryName(repo);
        Repo = repo;
        PdfFolder = Directory.CreateTempSubdirectory("solnoza-pdf").FullName;
        app = SolnoZaApi.SolnoZaApiServer.Create(new[] { "http://127.0.0.1:0", Path.Combine(repo, "stubs/SolnoZaApi/sample-data.json"), PdfFolder });
        app.StartAsync().Wait();
        Url = app.Urls.First() + "/";
    }

    public string Repo { get; }
    public string Url { get; }
    public string PdfFolder { get; }

    /// <summary>A new company with the settings written on the config page and one stored account.</summary>
    public (Login Login, ConfigAccount Account) NewCompany(Action<UI._config._configTorbeLor> settings = null)
    {
        var login = Company.Create();
        var session = login.CreateSession(false, true);
        var page = Company.Configure(Context.Empty.Clone(session));
        settings?.Invoke(page);
        JsonTools.SaveConfigAccountsJsonToEnova(session, new() { Company.FillAccount(new ConfigAccount(session), Url) });
        return (login, JsonTools.GetConfigAccountsFromEnovaJson(session).Single());
    }

    public void Dispose()
    {
        app.StopAsync().Wait();
    }
}
