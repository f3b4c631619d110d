/*
 * Loads and saves the account list as one JSON file in the host's file storage under
 * ConfigAccountsJsonPath. Loading tolerates a missing file, returns an empty list in that case and
 * attaches the given session to every account. Saving serializes the whole list and writes it to
 * the same path.
 */
using Newtonsoft.Json;
using Soneta.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace enova365.TorbeLor.UI.Models;

public static class JsonTools
{
    public static string ConfigAccountsJsonPath = "pridarex/config-solnoza.json";

    public static List<ConfigAccount> GetConfigAccountsFromEnovaJson(Soneta.Business.Session session)
    {
        var accounts = new List<ConfigAccount>();
        var kontaJson = getConfigAccountsJsonFromEnova(session);
        if (!string.IsNullOrEmpty(kontaJson))
        {
            // Accounts come back sorted by Name. Setting a missing Guid goes through the property
            // setter, so it notifies the session.
            accounts = JsonConvert.DeserializeObject<List<ConfigAccount>>(kontaJson)
                .OrderBy(w => w.Name).ToList();
            foreach (var ca in accounts)
            {
                ca.Session = session;
                if (string.IsNullOrEmpty(ca.Guid))
                    ca.Guid = Guid.NewGuid().ToString();
            }
        }

        return accounts;
    }

    public static void SaveConfigAccountsJsonToEnova(Soneta.Business.Session session, List<ConfigAccount> accountsList)
    {
        var kontaJson = JsonConvert.SerializeObject(accountsList);

        // Mode is a static setting, so it also applies to later storage use elsewhere in the
        // process.
        FileStorageProvider.Mode = FileStorageMode.EnovaDatabase;
        var storageProvider = session.Login.StorageProvider;
        // The file goes to the storage context named 'Wszyscy operatorzy'; FirstOrDefault gives
        // null if no context has that name.
        var storageContext = storageProvider.GetContexts(false)
            .Where(c => c.Name == "Wszyscy operatorzy").FirstOrDefault();
        var stream = storageProvider.GetStreamWriter(ConfigAccountsJsonPath, storageContext);
        using (var sw = new StreamWriter(stream))
        {
            sw.Write(kontaJson);
        }
    }

    private static string getConfigAccountsJsonFromEnova(Soneta.Business.Session session)
    {
        var storageProvider = session.Login.StorageProvider;
        Stream stream = null;
        try
        {
            // Any failure opening the file is swallowed, so a missing file yields an empty string
            // and therefore an empty account list.
            stream = storageProvider.GetStreamReader(ConfigAccountsJsonPath);
        }
        catch
        {
        }

        var kontaJson = string.Empty;
        if (stream != null)
        {
            using (var sr = new StreamReader(stream))
            {
                kontaJson = sr.ReadToEnd();
            }
        }
        return kontaJson;
    }
}
