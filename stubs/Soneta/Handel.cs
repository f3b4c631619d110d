// Plain stand-in for the enova365 host (Soneta.Handel): sales documents and their positions, only
// the members the add-on uses.
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Kasa;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Soneta.Handel
{
    public enum KategoriaHandlowa { Sprzedaż = 1, Zakup = 2 }

    public enum StanDokumentuHandlowego { Bufor = 0, Zatwierdzony = 1, Anulowany = 2 }

    public class HandelModule
    {
        private HandelModule(Session session)
        {
            Session = session;
        }

        public static HandelModule GetInstance(Session session) => new HandelModule(session);

        public Session Session { get; }
        public DokHandlowe DokHandlowe => new DokHandlowe(Session);
        public DefDokHandlowych DefDokHandlowych => new DefDokHandlowych(Session);
        public PozycjeDokHan PozycjeDokHan => new PozycjeDokHan(Session);
        public MagazynyModule Magazyny => new MagazynyModule(Session);
        public TowaryModule Towary => new TowaryModule(Session);
    }

    public class DokHandlowe(Session session) : Table<DokumentHandlowy>(session)
    {
        public Key<DokumentHandlowy> NumerWgNumeruDokumentu => Key(d => d.Numer.NumerPelny);
        public List<FeatureDefinition> FeatureDefinitions => Session.Login.Database.FeatureDefinitions(typeof(DokumentHandlowy));
    }

    public class DefDokHandlowych(Session session) : Table<DefDokHandlowego>(session)
    {
        public Key<DefDokHandlowego> WgSymbolu => Key(d => d.Symbol);
        public Key<DefDokHandlowego> WgKategorii => Key(d => d.Kategoria.ToString());
    }

    public class PozycjeDokHan(Session session) : Table<PozycjaDokHandlowego>(session)
    {
        public Key<PozycjaDokHandlowego> WgDokument => Key(p => p.Dokument.ID.ToString("D10"));
        public List<FeatureDefinition> FeatureDefinitions => Session.Login.Database.FeatureDefinitions(typeof(PozycjaDokHandlowego));
    }

    public class DefDokHandlowego : Row
    {
        public string Symbol { get; set; }
        public KategoriaHandlowa Kategoria { get; set; }
        internal int LastNumber { get; set; }
    }

    public class NumerDokumentu(string numerPelny)
    {
        public string NumerPelny { get; } = numerPelny;
    }

    public class DaneKontrahenta
    {
        public string Nazwa { get; set; }
        public Adres Adres { get; set; } = new Adres();
    }

    public class DokumentHandlowy : Row
    {
        private DefDokHandlowego definicja;
        private Kontrahent kontrahent;
        private int numer;

        /// <summary>Setting the definition gives the document the next number of that definition.</summary>
        public DefDokHandlowego Definicja
        {
            get => definicja;
            set
            {
                definicja = value;
                numer = ++value.LastNumber;
            }
        }

        public KategoriaHandlowa Kategoria => Definicja?.Kategoria ?? default;
        public Magazyn Magazyn { get; set; }

        /// <summary>Setting the customer copies its name and address onto the document.</summary>
        public Kontrahent Kontrahent
        {
            get => kontrahent;
            set
            {
                kontrahent = value;
                DaneKontrahenta = new DaneKontrahenta { Nazwa = value.Nazwa, Adres = value.Adres.Copy() };
            }
        }

        public Kontrahent Odbiorca { get; set; }
        public DaneKontrahenta DaneKontrahenta { get; private set; } = new DaneKontrahenta();
        public Date Data { get; set; }
        public Date DataOperacji { get; set; }
        public MemoText Opis { get; set; }
        public StanDokumentuHandlowego Stan { get; set; } = StanDokumentuHandlowego.Bufor;
        public NumerDokumentu Numer => new NumerDokumentu($"{Definicja?.Symbol}/{numer}/{(Data.Equals(Date.Empty) ? DateTime.Today.Year : Data.Year)}");

        public IEnumerable<PozycjaDokHandlowego> Pozycje => Session.Login.Database.Rows.OfType<PozycjaDokHandlowego>().Where(p => p.Dokument == this).ToList();
        public IEnumerable<Platnosc> Platnosci => Session.Login.Database.Rows.OfType<Platnosc>().Where(p => p.Dokument == this).ToList();

        public Currency BruttoCy => new Currency(Pozycje.Sum(p => Math.Round((decimal)(p.Cena.Value * p.Ilosc.Value), 2)), "PLN");

        public override string ToString() => Numer.NumerPelny;
    }

    public class PozycjaDokHandlowego(DokumentHandlowy dokument) : Row
    {
        private Towar towar;

        public DokumentHandlowy Dokument { get; } = dokument;

        public Towar Towar
        {
            get => towar;
            set
            {
                towar = value;
                PełnaNazwa = value.Nazwa;
            }
        }

        public Quantity Ilosc { get; set; }
        public DoubleCy Cena { get; set; }
        public string PełnaNazwa { get; set; }
    }

    public class ParametryWydrukuDokumentu(Context context) : ContextBase(context)
    {
        public bool Oryginał { get; set; }
        public bool Duplikat { get; set; }
        public int IloscKopii { get; set; }
    }
}

namespace Soneta.Handel.Reports
{
    public class SprzedazSnippet
    {
        public class MyParametryWydruku(Context context) : ContextBase(context)
        {
            public bool Duplikat { get; set; }
            public bool Rabat { get; set; }
            public bool WgCen { get; set; }
        }
    }
}
