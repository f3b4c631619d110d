/*
 * Looks up a company by NIP in the GUS BIR registry through its SOAP service. GetPodmiotByNip
 * normalizes the NIP, builds a client and logs in to obtain a session id. It sends the search with
 * that id as an HTTP header and hands the returned XML to GusBirPodmiot. Each lookup logs in anew,
 * and every call blocks on its task.
 */
using System;
using System.ServiceModel;
using System.Xml;

namespace enova365.TorbeLor.UI.Models
{
    public static class GusBirSoapClient
    {
        private static GusBir.UslugaBIRzewnPublClient getClient()
        {
            // Endpoint : https://wyszukiwarkaregon.stat.gov.pl/wsBIR/UslugaBIRzewnPubl.svc
            var binding = new WSHttpBinding();
            binding.Name = "GusBirBinding";
            // The reply size cap is raised to int.MaxValue; security is HTTPS transport only, with
            // no client credentials.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.Security.Mode = SecurityMode.Transport;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            binding.MessageEncoding = WSMessageEncoding.Mtom;
            // The GUS_BIR_URL environment variable overrides the endpoint when it is set.
            var url = Environment.GetEnvironmentVariable("GUS_BIR_URL") ?? @"https://wyszukiwarkaregon.stat.gov.pl/wsBIR/UslugaBIRzewnPubl.svc";
            var endpoint = new EndpointAddress(url);
            return new GusBir.UslugaBIRzewnPublClient(binding, endpoint);
        }

        private static string getSid(GusBir.UslugaBIRzewnPublClient client)
        {
            var response = client.ZalogujAsync("YOUR_GUS_BIR_API_KEY").Result;
            return response.ZalogujResult;
        }

        private static XmlDocument getXmlDocument(string xml)
        {
            var xmlDoc = new XmlDocument();
            var xmlForLoad = xml.Replace("xml:stylesheet", "xmlstylesheet");
            // With no resolver, external DTDs and entities referenced in the reply are not
            // fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlForLoad);
            return xmlDoc;
        }

        public static GusBirPodmiot GetPodmiotByNip(string nip)
        {
            nip = Tools.ClearNip(nip);
            var client = getClient();
            var sid = getSid(client);

            string xml;
            // The scope makes OperationContext.Current available. The sid header set on it applies
            // to the search call made inside the scope.
            using (new OperationContextScope(client.InnerChannel))
            {
                var httpRequestProperty = new System.ServiceModel.Channels.HttpRequestMessageProperty();
                httpRequestProperty.Headers.Add("sid", sid);
                OperationContext.Current.OutgoingMessageProperties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name] = httpRequestProperty;

                var response = client.DaneSzukajPodmiotyAsync(new GusBir.ParametryWyszukiwania
                {
                    Nip = nip
                }).Result;
                xml = response.DaneSzukajPodmiotyResult;
            }

            return GusBirPodmiot.GetByXmlDocument(getXmlDocument(xml));
        }
    }
}
