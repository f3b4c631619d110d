// Stand-in for the GUS BIR registry, which cannot be reached here: SOAP 1.2 with WS-Addressing over
// HTTPS on 127.0.0.1, replies MTOM-encoded, with Zaloguj and DaneSzukajPodmioty over the companies of
// a JSON data file. The self-signed certificate for localhost and 127.0.0.1 is localhost.pem.
// Start: dotnet run --project stubs/GusBir -- <https url on 127.0.0.1> <data file>
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace GusBirServer;

public static class GusBirServer
{
    private static readonly XNamespace soap = "http://www.w3.org/2003/05/soap-envelope";
    private static readonly XNamespace wsa = "http://www.w3.org/2005/08/addressing";
    private static readonly XNamespace bir = "http://CIS/BIR/PUBL/2014/07";
    private static readonly XNamespace dataContract = "http://CIS/BIR/PUBL/2014/07/DataContract";

    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(args[0]);
        builder.WebHost.UseKestrelHttpsConfiguration();
        var folder = AppContext.BaseDirectory;
        var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(folder, "localhost.pem"), Path.Combine(folder, "localhost.key"));
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
        builder.Logging.ClearProviders();
        var app = builder.Build();

        var companies = JsonNode.Parse(File.ReadAllText(args[1])).AsArray();
        // Sessions are never removed or timed out in this stub, whereas the registry ends a
        // session after a period without calls.
        var sessions = new ConcurrentDictionary<string, DateTime>();

        app.MapPost("/{**path}", async (HttpRequest request) =>
        {
            var text = await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
            var envelope = XElement.Parse(Regex.Match(text, @"<(\w+:)?Envelope\b.*</(\w+:)?Envelope>", RegexOptions.Singleline).Value);
            var action = envelope.Descendants(wsa + "Action").FirstOrDefault()?.Value ?? string.Empty;
            var operation = action.Substring(action.LastIndexOf('/') + 1);
            string result;
            if (operation == "Zaloguj")
            {
                var key = envelope.Descendants(bir + "pKluczUzytkownika").FirstOrDefault()?.Value;
                // Any non-empty key opens a session here; the registry accepts only a key it has
                // issued to a user.
                result = string.IsNullOrEmpty(key) ? string.Empty : Guid.NewGuid().ToString("N").Substring(0, 20);
                if (result.Length > 0)
                    sessions[result] = DateTime.UtcNow;
            }
            else if (operation == "DaneSzukajPodmioty")
            {
                var nip = envelope.Descendants(dataContract + "Nip").FirstOrDefault()?.Value;
                var company = companies.FirstOrDefault(c => (string)c["Nip"] == nip);
                var dane = !sessions.ContainsKey(request.Headers["sid"].ToString())
                    ? error(7, "Brak sesji: nagłówek sid nie wskazuje otwartej sesji.", "No session: the sid header names no open session.", nip)
                    : company == null
                        ? error(4, "Nie znaleziono podmiotu dla podanych kryteriów wyszukiwania.", "No entity was found for the given search criteria.", nip)
                        : new XElement("dane", company.AsObject().Select(p => new XElement(p.Key, (string)p.Value)));
                result = new XElement("root", dane).ToString();
            }
            else
            {
                // An unknown action gets a plain-text 400 reply here; the registry, being a WCF
                // service, answers with a SOAP fault instead.
                return Results.BadRequest($"Nieznana operacja '{action}'.");
            }
            var reply = new XElement(soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", soap), new XAttribute(XNamespace.Xmlns + "a", wsa),
                new XElement(soap + "Header",
                    new XElement(wsa + "Action", new XAttribute(soap + "mustUnderstand", "1"), action + "Response"),
                    new XElement(wsa + "RelatesTo", envelope.Descendants(wsa + "MessageID").FirstOrDefault()?.Value)),
                new XElement(soap + "Body",
                    new XElement(bir + (operation + "Response"), new XElement(bir + (operation + "Result"), result))));
            return Results.Text(mtom(reply.ToString(SaveOptions.DisableFormatting), out var contentType), contentType, Encoding.UTF8);
        });

        return app;
    }

    private static XElement error(int code, string messagePl, string messageEn, string nip) =>
        new XElement("dane", new XElement("ErrorCode", code), new XElement("ErrorMessagePl", messagePl),
            new XElement("ErrorMessageEn", messageEn), new XElement("Nip", nip));

    /// <summary>The envelope as the one part of an MTOM (XOP) multipart message.</summary>
    private static string mtom(string envelope, out string contentType)
    {
        var boundary = "uuid:" + Guid.NewGuid() + "+id=1";
        contentType = $"multipart/related; type=\"application/xop+xml\"; start=\"<http://tempuri.org/0>\"; boundary=\"{boundary}\"; start-info=\"application/soap+xml\"";
        return $"--{boundary}\r\nContent-ID: <http://tempuri.org/0>\r\nContent-Transfer-Encoding: 8bit\r\n" +
            "Content-Type: application/xop+xml;charset=utf-8;type=\"application/soap+xml\"\r\n\r\n" +
            $"{envelope}\r\n--{boundary}--\r\n";
    }
}
