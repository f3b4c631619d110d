// Plain stand-in for the enova365 host (Soneta.Core): an address and the voivodeships.
using System.Text.RegularExpressions;

namespace Soneta.Core
{
    public enum Wojewodztwa
    {
        nieokreślone, dolnośląskie, kujawsko_pomorskie, lubelskie, lubuskie, łódzkie, małopolskie, mazowieckie, opolskie,
        podkarpackie, podlaskie, pomorskie, śląskie, świętokrzyskie, warmińsko_mazurskie, wielkopolskie, zachodniopomorskie
    }

    public class Adres
    {
        public string KodKraju { get; set; }
        public string Telefon { get; set; }
        public string Gmina { get; set; }
        public string Powiat { get; set; }
        public Wojewodztwa Wojewodztwo { get; set; }
        public string Miejscowosc { get; set; }
        public string Ulica { get; set; }
        public string NrDomu { get; set; }
        public string NrLokalu { get; set; }
        public string KodPocztowyS { get; set; }
        public string Poczta { get; set; }

        /// <summary>
        /// Reads text such as "ul. Długa 5/3, 00-001 Warszawa"; other text goes whole into Ulica.
        /// </summary>
        public void Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var match = Regex.Match(text, @"^\s*(?:ul\.\s*)?(?<ulica>.*?)\s+(?<dom>\d+\w*)(?:/(?<lokal>\w+))?\s*,\s*(?<kod>\d{2}-\d{3})\s+(?<miejscowosc>.+?)\s*$");
            if (!match.Success)
            {
                Ulica = text.Trim();
                return;
            }
            Ulica = match.Groups["ulica"].Value;
            NrDomu = match.Groups["dom"].Value;
            NrLokalu = match.Groups["lokal"].Value;
            KodPocztowyS = match.Groups["kod"].Value;
            Miejscowosc = Poczta = match.Groups["miejscowosc"].Value;
        }

        internal Adres Copy() => (Adres)MemberwiseClone();
    }
}
