// Stand-in for the SolnoZa registration service's API, which cannot be had here: the token, invoice
// list and PDF upload calls the add-on makes, with users and invoices from a JSON data file.
// Start: dotnet run --project stubs/SolnoZaApi -- <url on 127.0.0.1> <data file> <folder for PDFs>
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace SolnoZaApi;

public static class SolnoZaApiServer
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(args[0]);
        builder.Logging.ClearProviders();
        var app = builder.Build();

        var data = JsonNode.Parse(File.ReadAllText(args[1]));
        var users = data["users"].AsArray();
        var invoices = data["invoices"].AsArray();
        var pdfFolder = Directory.CreateDirectory(args[2]).FullName;
        var tokens = new ConcurrentDictionary<string, DateTime>();
        const int expiresIn = 3600;

        IResult error(int status, string error, string description) =>
            Results.Json(new JsonObject { ["error"] = error, ["error_description"] = description }, statusCode: status);

        bool authorized(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") && tokens.TryGetValue(header.Substring("Bearer ".Length), out var issued)
                && DateTime.UtcNow - issued < TimeSpan.FromSeconds(expiresIn);
        }

        app.MapPost("/oauth/v2/token", (JsonObject body) =>
        {
            if ((string)body["grant_type"] != "password")
                return error(400, "unsupported_grant_type", "Only the password grant is supported.");
            var fields = new[] { "username", "password", "client_id", "client_secret" };
            if (!users.Any(u => fields.All(f => (string)u[f] == (string)body[f])))
                return error(400, "invalid_grant", "Invalid username, password or client.");
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            tokens[token] = DateTime.UtcNow;
            return Results.Json(new JsonObject { ["access_token"] = token, ["expires_in"] = expiresIn, ["token_type"] = "bearer" });
        });

        app.MapGet("/runs/4/invoices", (HttpRequest request, string status) =>
        {
            if (!authorized(request))
                return error(401, "invalid_grant", "The access token provided is invalid.");
            lock (invoices)
                return Results.Json(new JsonArray(invoices.Where(i => string.IsNullOrEmpty(status) || (string)i["status"] == status)
                    .Select(i => i.DeepClone()).ToArray()));
        });

        app.MapMethods("/invoices/{id}", new[] { "PATCH" }, (HttpRequest request, string id, JsonObject body) =>
        {
            if (!authorized(request))
                return error(401, "invalid_grant", "The access token provided is invalid.");
            lock (invoices)
            {
                var invoice = invoices.FirstOrDefault(i => (string)i["id"] == id);
                if (invoice == null)
                    return error(404, "not_found", $"Invoice '{id}' does not exist.");
                var fileName = id + ".pdf";
                File.WriteAllBytes(Path.Combine(pdfFolder, fileName), Convert.FromBase64String((string)body["file"]));
                invoice["file"] = fileName;
                return Results.Json(invoice.DeepClone());
            }
        });

        return app;
    }
}
