/*
 * Turns the XML reply of a GUS BIR entity search into a flat record of registry data.
 * GetByXmlDocument reads the /root/dane element and throws ExceptionWithoutStack when it carries
 * an ErrorCode. Otherwise it copies each child element's text into the string property of the same
 * name.
 */
using System.Xml;

namespace enova365.TorbeLor.UI.Models
{
    public class GusBirPodmiot
    {
        public string Regon { get; set; }
        public string Nip { get; set; }
        public string StatusNip { get; set; }
        public string Nazwa { get; set; }
        public string Wojewodztwo { get; set; }
        public string Powiat { get; set; }
        public string Gmina { get; set; }
        public string Miejscowosc { get; set; }
        public string KodPocztowy { get; set; }
        public string Ulica { get; set; }
        public string NrNieruchomosci { get; set; }
        public string NrLokalu { get; set; }
        public string Typ { get; set; }
        public string SilosID { get; set; }
        public string DataZakonczeniaDzialalnosci { get; set; }
        public string MiejscowoscPoczty { get; set; }

        public static GusBirPodmiot GetByXmlDocument(XmlDocument xmlDoc)
        {
            // Only the first dane element is used, even when the search returns several entities.
            var dane = xmlDoc.SelectSingleNode("/root/dane");
            var errorCode = Tools.GetNodeText(dane, "ErrorCode");
            var errorMessagePl = Tools.GetNodeText(dane, "ErrorMessagePl");
            var nip = Tools.GetNodeText(dane, "Nip");
            // The ErrorCode, the Polish message and the queried NIP are all read from the same
            // dane element and go into the exception text.
            if (!string.IsNullOrEmpty(errorCode))
            {
                throw new ExceptionWithoutStack($"Wystąpił błąd podczas pobierania kontrahenta z GUS BIR o NIPie '{nip}': Kod '{errorCode}', '{errorMessagePl}'");
            }
            // Values are kept as raw text; no field is parsed, including the closing date.
            return new GusBirPodmiot
            {
                Regon = Tools.GetNodeText(dane, "Regon"),
                Nip = nip,
                StatusNip = Tools.GetNodeText(dane, "StatusNip"),
                Nazwa = Tools.GetNodeText(dane, "Nazwa"),
                Wojewodztwo = Tools.GetNodeText(dane, "Wojewodztwo"),
                Powiat = Tools.GetNodeText(dane, "Powiat"),
                Gmina = Tools.GetNodeText(dane, "Gmina"),
                Miejscowosc = Tools.GetNodeText(dane, "Miejscowosc"),
                KodPocztowy = Tools.GetNodeText(dane, "KodPocztowy"),
                Ulica = Tools.GetNodeText(dane, "Ulica"),
                NrNieruchomosci = Tools.GetNodeText(dane, "NrNieruchomosci"),
                NrLokalu = Tools.GetNodeText(dane, "NrLokalu"),
                Typ = Tools.GetNodeText(dane, "Typ"),
                SilosID = Tools.GetNodeText(dane, "SilosID"),
                DataZakonczeniaDzialalnosci = Tools.GetNodeText(dane, "DataZakonczeniaDzialalnosci"),
                MiejscowoscPoczty = Tools.GetNodeText(dane, "MiejscowoscPoczty")
            };
        }
    }
}
