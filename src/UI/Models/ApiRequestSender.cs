/*
 * Calls an external invoice REST API with bearer-token authentication and turns its error replies
 * into exceptions. Each public method builds a URL from the account's ApiEntryPoint and sends it
 * through makeRequest. It then passes the raw reply to checkApiError and deserializes it with
 * Json.NET. makeRequest fetches a token on first use, stores it in ConfigAccount.ApiToken and
 * fetches a new one once after a 401. Token requests go through the same path with isLoginRequest
 * set, so they carry no header and are never retried. Other HTTP status codes are not checked;
 * errors are detected only from the reply body.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;

namespace enova365.TorbeLor.UI.Models;

public class ApiRequestSender
{
    /// <summary>
    /// Appended directly to ApiEntryPoint, so the entry point must end with a slash.
    /// </summary>
    private static string InvoiceGetListResource = "runs/4/invoices";
    /// <summary>
    /// A format string; InvoiceExportPdf puts the invoice id in place of {0}.
    /// </summary>
    private static string InvoiceExportPdfResource = "invoices/{0}";

    /// <summary>
    /// Sends one request synchronously and returns the reply body as text, whatever the status
    /// code.
    /// </summary>
    private static string makeRequest(ConfigAccount configAccount, string url, ApiRequestSenderMethodType methodType, object body = null, bool isLoginRequest = false)
    {
        // Tworzenie obiektu HttpClient do komunikacji z API
        using var client = new HttpClient();

        // Konfiguracja HttpClient
        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11
                                                        | System.Net.SecurityProtocolType.Tls12;

        // Dodanie token do nagłówka autoryzacji
        if (!isLoginRequest)
        {
            // A missing token is fetched here and written back to the account, whose setter also
            // notifies the account's session of a change.
            if (string.IsNullOrEmpty(configAccount.ApiToken))
                configAccount.ApiToken = ApiRequestSender.GetAccessToken(configAccount);
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + configAccount.ApiToken);
        }

        var uri = new Uri(url);
        // A null body serializes to the text null; getResponse never sends content for GET or
        // DELETE.
        var json = JsonConvert.SerializeObject(body);
        var content = new StringContent(json, Encoding.UTF8, "application/json");

        // Wykonujemy odpowiednie zapytanie w zależności od metody zapytania
        var response = getResponse(client, uri, methodType, content);
        // A stored token that has expired or was revoked is refused; a new one is fetched and the
        // request is sent once more.
        if (!isLoginRequest && response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            configAccount.ApiToken = ApiRequestSender.GetAccessToken(configAccount);
            // Removing the header first keeps it to a single value; Add alone would append a
            // second Authorization value.
            client.DefaultRequestHeaders.Remove("Authorization");
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + configAccount.ApiToken);
            response = getResponse(client, uri, methodType, content);
        }

        // Odbieramy odpowiedź
        return response.Content.ReadAsStringAsync().Result;
    }

    private static HttpResponseMessage getResponse(HttpClient httpClient, Uri uri,
        ApiRequestSenderMethodType methodType, StringContent content)
    {
        HttpResponseMessage response = null;
        switch (methodType)
        {
            case ApiRequestSenderMethodType.Get:
                response = httpClient.GetAsync(uri).Result;
                break;
            case ApiRequestSenderMethodType.Post:
                response = httpClient.PostAsync(uri, content).Result;
                break;
            case ApiRequestSenderMethodType.Patch:
                // PATCH is built as an HttpRequestMessage with a custom HttpMethod and sent with
                // SendAsync; every branch blocks on .Result.
                var request = new HttpRequestMessage(new HttpMethod("PATCH"), uri) { Content = content };
                response = httpClient.SendAsync(request).Result;
                break;
            case ApiRequestSenderMethodType.Delete:
                response = httpClient.DeleteAsync(uri).Result;
                break;
        }

        return response;
    }

    public static string GetAccessToken(ConfigAccount configAccount)
    {
        // Returns null when the reply deserializes to nothing; an API error has already thrown
        // inside GetAccessTokenSync.
        var responseObj = GetAccessTokenSync(configAccount);
        return responseObj?.access_token;
    }
    public static ResponseTokenGet GetAccessTokenSync(ConfigAccount configAccount)
    {
        // Every credential field must be non-empty, otherwise no request is made at all.
        if (string.IsNullOrEmpty(configAccount.ApiEntryPoint)
            || string.IsNullOrEmpty(configAccount.ApiUsername)
            || string.IsNullOrEmpty(configAccount.ApiPassword)
            || string.IsNullOrEmpty(configAccount.ApiClientId)
            || string.IsNullOrEmpty(configAccount.ApiClientSecret)
            || string.IsNullOrEmpty(configAccount.ApiGrantType))
            throw new Exception("Nie podano danych do API.");

        var body = new
        {
            username = configAccount.ApiUsername,
            password = configAccount.ApiPassword,
            client_id = configAccount.ApiClientId,
            client_secret = configAccount.ApiClientSecret,
            grant_type = configAccount.ApiGrantType,
        };
        // Passing isLoginRequest true skips the bearer header and the 401 retry, so fetching a
        // token never calls back into itself.
        var result = makeRequest(configAccount, configAccount.ApiEntryPoint + "oauth/v2/token",
            ApiRequestSenderMethodType.Post, body, true);
        checkApiError(result);
        return JsonConvert.DeserializeObject<ResponseTokenGet>(result);
    }

    public static List<ResponseInvoice> InvoiceGetList(ConfigAccount configAccount, string parameters = null)
    {
        // The query always starts with '?', so parameters 'page=2' give runs/4/invoices?&page=2.
        var url = configAccount.ApiEntryPoint + InvoiceGetListResource + "?";
        if (parameters != null)
            url += "&" + parameters;

        var result = makeRequest(configAccount, url, ApiRequestSenderMethodType.Get);
        checkApiError(result);

        // Invoices are returned sorted by dateCreate in ascending order.
        return JsonConvert.DeserializeObject<List<ResponseInvoice>>(result)
            .OrderBy(i => i.dateCreate).ToList();
    }

    public static string InvoiceExportPdf(ConfigAccount configAccount, string invoiceId, BodyInvoiceExportPdf body)
    {
        var resource = string.Format(InvoiceExportPdfResource, invoiceId);
        var url = configAccount.ApiEntryPoint + resource;
        // The body holds the base64 PDF built by BodyInvoiceExportPdf; the raw reply text is
        // returned once the error check passes.
        var result = makeRequest(configAccount, url, ApiRequestSenderMethodType.Patch, body);

        checkApiError(result);

        return result;
    }

    private static void checkApiError(string response)
    {
        ResponseError responseObj = null;
        try
        {
            // A reply that is a JSON array, or not JSON at all, fails to deserialize here, and the
            // catch treats it as no error; this is how invoice lists pass the check.
            responseObj = JsonConvert.DeserializeObject<ResponseError>(response);

        }
        catch
        {
            responseObj = null;
        }
        // Only a non-null error field counts; the thrown message is error and error_description
        // joined by a space.
        if (responseObj?.error != null)
        {
            throw new Exception(responseObj.error + " " + responseObj.error_description);
        }
    }
}
