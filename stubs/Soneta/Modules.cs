// Plain stand-in for the enova365 host (Soneta.Magazyny, Soneta.Towary, Soneta.CRM, Soneta.Kasa):
// warehouses, goods, customers and payments, only the members the add-on uses.
using Soneta.Business;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Types;
using System.Linq;

namespace Soneta.Magazyny
{
    public class Magazyn : Row
    {
        public string Nazwa { get; set; }
    }

    public class MagazynyModule(Session session)
    {
        public MagazynTable Magazyny => new MagazynTable(session);
    }

    public class MagazynTable(Session session) : Table<Magazyn>(session)
    {
        public Key<Magazyn> WgNazwa => Key(m => m.Nazwa);
    }
}

namespace Soneta.Towary
{
    public enum TypTowaru { Towar, Usługa }

    public class Jednostka
    {
        public string Kod { get; set; } = "szt";
    }

    public class Towar : Row
    {
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        public TypTowaru Typ { get; set; }
        public Jednostka Jednostka { get; set; } = new Jednostka();
    }

    public class TowaryModule(Session session)
    {
        public TowarTable Towary => new TowarTable(session);
    }

    public class TowarTable(Session session) : Table<Towar>(session)
    {
        public Key<Towar> WgKodu => Key(t => t.Kod);

        /// <summary>All goods of a name; none gives an empty list.</summary>
        public ILookup<string, Towar> WgNazwy => this.ToLookup(t => t.Nazwa);
    }
}

namespace Soneta.CRM
{
    public class Kontrahent : Row
    {
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        public string NIP { get; set; }
        public string REGON { get; set; }
        public string EMAIL { get; set; }
        public Adres Adres { get; set; } = new Adres();
    }

    public class CRMModule
    {
        private readonly Session session;

        private CRMModule(Session session)
        {
            this.session = session;
        }

        public static CRMModule GetInstance(Session session) => new CRMModule(session);

        public KontrahentTable Kontrahenci => new KontrahentTable(session);
    }

    public class KontrahentTable(Session session) : Table<Kontrahent>(session)
    {
        /// <summary>The code of the incidental customer, whom every company database holds.</summary>
        public const string KodIncydentalny = "INCYDENTALNY";

        public Key<Kontrahent> WgKodu => Key(k => k.Kod);
        public Kontrahent Incydentalny => WgKodu[KodIncydentalny];
    }
}

namespace Soneta.Kasa
{
    public class SposobZaplaty : Row
    {
        public string Nazwa { get; set; }
    }

    public class Platnosc : Row
    {
        public DokumentHandlowy Dokument { get; protected init; }
        public Currency Kwota { get; set; }
        public SposobZaplaty SposobZaplaty { get; set; }
    }

    public class Naleznosc : Platnosc
    {
        public Naleznosc(DokumentHandlowy dokument)
        {
            Dokument = dokument;
        }
    }

    public class KasaModule
    {
        private readonly Session session;

        private KasaModule(Session session)
        {
            this.session = session;
        }

        public static KasaModule GetInstance(Session session) => new KasaModule(session);

        public PlatnoscTable Platnosci => new PlatnoscTable(session);
        public SposobZaplatyTable SposobyZaplaty => new SposobZaplatyTable(session);
    }

    public class PlatnoscTable(Session session) : Table<Platnosc>(session);

    public class SposobZaplatyTable(Session session) : Table<SposobZaplaty>(session)
    {
        public Key<SposobZaplaty> WgNazwy => Key(s => s.Nazwa);
    }
}
