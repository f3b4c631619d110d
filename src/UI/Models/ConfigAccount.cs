/*
 * Holds the settings of one API account: entry point, OAuth credentials, cached token and a
 * service code. JsonTools stores instances as a JSON list and sets Session again after loading,
 * since Session is excluded from JSON. Every property setter notifies the session of a change.
 * Committing runs validateModel, which throws when Name is empty. ApiRequestSender reads the
 * credentials and writes ApiToken back here.
 */
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Handel;
using System;
using System.Linq;

namespace enova365.TorbeLor.UI.Models
{
    public class ConfigAccount : ISessionable, ICommittable
    {
        [JsonIgnore]
        public Session Session { get; set; }
        /// <summary>
        /// Not excluded from JSON. When true, GetRefreshedByName returns the instance as is instead
        /// of reloading it.
        /// </summary>
        public bool IsTest { get; set; } = false;

        #region Fields
        /// <summary>
        /// Each new instance gets its own GUID; JsonTools also fills one in for loaded accounts
        /// whose Guid is empty.
        /// </summary>
        private string _guid = System.Guid.NewGuid().ToString();
        private string _name;
        private bool _isActive = true;
        private string _apiEntryPoint = "https://api.events.example/api/v1/";
        private string _apiUsername;
        private string _apiPassword;
        private string _apiClientId;
        private string _apiClientSecret;
        /// <summary>
        /// Default grant type, sent as grant_type in token requests.
        /// </summary>
        private string _apiGrantType = "password";
        /// <summary>
        /// Cached bearer token, filled on first use and replaced after a 401 by ApiRequestSender;
        /// it has no JsonIgnore, so it is serialized with the other properties.
        /// </summary>
        private string _apiToken;
        private string _kodUslugi;
        #endregion
        public ConfigAccount(Session session)
        {
            Session = session;
        }

        public object OnCommitted(Context cx) => null;
        public object OnCommitting(Context cx)
        {
            validateModel();

            return null;
        }

        private void validateModel()
        {
            // Messages are collected one per line, then the final \r\n is cut off. With an empty
            // Name, the exception text is just the single required-field message.
            var errors = string.Empty;
            if (string.IsNullOrEmpty(Name)) errors += "Pole Ogólne/Nazwa konta jest wymagane.\r\n";
            errors = errors.Length > 0 ? errors.Substring(0, errors.Length - 2) : errors;

            if (!string.IsNullOrEmpty(errors)) throw new Exception(errors);
        }

        #region Properties
        public string Guid
        {
            get { return _guid; }
            set
            {
                _guid = value;
                // The null-conditional lets a setter run on an instance that has no session yet.
                Session?.InvokeChanged();
            }
        }
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                Session?.InvokeChanged();
            }
        }
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                Session?.InvokeChanged();
            }
        }
        public string ApiEntryPoint
        {
            get { return _apiEntryPoint; }
            set
            {
                _apiEntryPoint = value;
                Session?.InvokeChanged();
            }
        }
        public string ApiUsername
        {
            get { return _apiUsername; }
            set
            {
                _apiUsername = value;
                Session?.InvokeChanged();
            }
        }
        public string ApiPassword
        {
            get { return _apiPassword; }
            set
            {
                _apiPassword = value;
                Session?.InvokeChanged();
            }
        }
        public string ApiClientId
        {
            get { return _apiClientId; }
            set
            {
                _apiClientId = value;
                Session?.InvokeChanged();
            }
        }
        public string ApiClientSecret
        {
            get { return _apiClientSecret; }
            set
            {
                _apiClientSecret = value;
                Session?.InvokeChanged();
            }
        }
        public string ApiGrantType
        {
            get { return _apiGrantType; }
            set
            {
                _apiGrantType = value;
                Session?.InvokeChanged();
            }
        }
        public string ApiToken
        {
            get { return _apiToken; }
            set
            {
                _apiToken = value;
                Session?.InvokeChanged();
            }
        }
        public string KodUslugi
        {
            get { return _kodUslugi; }
            set
            {
                _kodUslugi = value;
                Session?.InvokeChanged();
            }
        }
        #endregion

        #region Nie Serializowane

        public string[] GetListKodUslugi()
        {
            // Returns the codes of all goods of type service, in the order of the WgKodu index.
            var module = HandelModule.GetInstance(Session);
            return module.Towary.Towary.WgKodu
                .Where(t => t.Typ == Soneta.Towary.TypTowaru.Usługa)
                .Select(t => t.Kod)
                .ToArray();
        }
        #endregion

        public static ConfigAccount GetRefreshedByName(ConfigAccount configAccount)
        {
            if (configAccount.IsTest)
                return configAccount;
            // Reloads the stored list in a new session so values saved elsewhere are read afresh.
            // Returns the first active account with the same name, or null when none matches.
            var session = configAccount.Session.Login.CreateSession(true, false);
            return JsonTools.GetConfigAccountsFromEnovaJson(session)
                .Where(ca => ca.IsActive && ca.Name == configAccount.Name).FirstOrDefault();
        }

        public override string ToString()
        {
            return "Konto: " + this.Name;
        }
    }
}
