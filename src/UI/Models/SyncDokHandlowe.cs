/*
 * Imports invoices fetched from a remote API into enova365 as sales documents, and sends PDFs of
 * selected sales documents back to that API. ImportInvoices fetches the list, and importDocuments
 * passes each invoice to importDocument. importDocument finds or creates the document and fills
 * header, buyer data, description and positions in one transaction, then sets payment method and
 * state in two further sessions. Documents are tied to their remote invoice and account through
 * features named in ConfigEnova, and that link drives both the update lookup and the export
 * filter. Each failure for a single invoice or document is logged and counted, and the loop goes
 * on.
 */
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Magazyny;
using Soneta.Tools;
using Soneta.Towary;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace enova365.TorbeLor.UI.Models
{
    /// <summary>
    /// Stateless static helpers; the import and export entry points read their settings from a
    /// ConfigEnova built on the session they work with.
    /// </summary>
    public static class SyncDokHandlowe
    {
        /// <summary>
        /// Builds the counters for one import run with Total preset to the fetched count and the
        /// other keys at zero, so a later ++ on any key finds an entry.
        /// </summary>
        private static Dictionary<SyncCounters, int> GetNewCountersDictionary(int totalCount)
        {
            return new Dictionary<SyncCounters, int>()
            {
                { SyncCounters.Total, totalCount },
                { SyncCounters.Added, 0 },
                { SyncCounters.Updated, 0 },
                { SyncCounters.Skipped, 0 },
                { SyncCounters.Errors, 0 },
            };
        }

        /// <summary>
        /// Formats the import summary; for example Total 5, Added 2, Updated 1, Skipped 1, Errors 1
        /// gives the message line followed by Pobrano: 5. Dodano: 2. Zaktualizowano: 1. Pominięto:
        /// 1. Błędy: 1.
        /// </summary>
        private static string GetCountersMsg(string msg, Dictionary<SyncCounters, int> counters)
        {
            return $"SolnoZa: {msg}\r\nPobrano: {counters[SyncCounters.Total]}. Dodano: {counters[SyncCounters.Added]}. Zaktualizowano: {counters[SyncCounters.Updated]}. Pominięto: {counters[SyncCounters.Skipped]}. Błędy: {counters[SyncCounters.Errors]}.";
        }


        #region Import Invoices

        /// <summary>
        /// With isOnlyNew the list request carries the status=new query, otherwise an empty query.
        /// The counters message box is returned whatever happened to single invoices.
        /// </summary>
        public static MessageBoxInformation ImportInvoices(ConfigAccount configAccount, bool isOnlyNew)
        {
            // The account is reloaded by name so the import works on its current settings and
            // session, and the configuration is read from that same session.
            var refreshedAccount = ConfigAccount.GetRefreshedByName(configAccount);
            var config = new ConfigEnova(refreshedAccount.Session);

            TraceInfo.WriteProgress("Pobieranie faktur z SolnoZa...");

            // Only invoices whose runUser has wantInvoice set are kept; the rest are not counted
            // at all, so Total reflects the filtered list.
            var invoices = ApiRequestSender.InvoiceGetList(refreshedAccount, isOnlyNew ? "status=new" : "").Where(i => i.runUser.wantInvoice).ToList();

            importDocuments(refreshedAccount, config, invoices, out var counters);

            return Tools.GetMbox("Synchronizacja SolnoZa...", GetCountersMsg("Zakończono import faktur.", counters));
        }


        private static void importDocuments(ConfigAccount configAccount, ConfigEnova config, List<ResponseInvoice> invoices, out Dictionary<SyncCounters, int> counters)
        {
            int index = 1;
            counters = GetNewCountersDictionary(invoices.Count);

            foreach (var invoice in invoices)
            {
                try
                {
                    // Progress is index over count, e.g. the third of four invoices sets 0.75;
                    // inside the loop the list is not empty, so there is no division by zero.
                    TraceInfo.SetProgressBar(new Percent((decimal)index / invoices.Count));
                    TraceInfo.WriteProgress($"Importowanie dokumentu - '{invoice.id}' ({index}/{invoices.Count})...");

                    // An invoice without an id could not be matched against the id feature, so it
                    // is rejected here and reaches the Errors counter through the catch.
                    if (string.IsNullOrEmpty(invoice.id))
                        throw new Exception("Pobrana faktura nie posiada identyfikatora.");

                    importDocument(configAccount, config, invoice, ref counters);
                }
                catch (Exception ex)
                {
                    // Any exception from one invoice, such as a missing definition, warehouse or
                    // customer, is logged with the invoice id and the loop moves on to the next
                    // invoice.
                    counters[SyncCounters.Errors]++;

                    string errorMsg = Tools.GetErrors(ex, true);
                    string bufError = $"Błąd dokumentu ID: '{invoice.id}' => '{errorMsg}'.";
                    Tools.SaveEnovaLog(bufError);
                }

                index++;
            }
        }

        /// <summary>
        /// Imports one invoice in its own session so a failure discards only this document. Added
        /// or Updated is counted right after the document is saved, before payment method and state
        /// are set in separate sessions; an exception in those later steps is then also counted as
        /// an error by the caller while the document stays saved.
        /// </summary>
        private static void importDocument(ConfigAccount configAccount, ConfigEnova config, ResponseInvoice invoice, ref Dictionary<SyncCounters, int> counters)
        {
            DokumentHandlowy faktura = null;
            bool isUpdate = false;

            using (var session = configAccount.Session.Login.CreateSession(false, false))
            {
                var handelModule = HandelModule.GetInstance(session);

                // Null means a matching document exists but is no longer in the buffer state, so
                // nothing is written and the invoice counts as skipped.
                faktura = getOrCreateFaktura(configAccount, config, invoice, handelModule, out isUpdate);
                if (faktura == null)
                {
                    counters[SyncCounters.Skipped]++;
                    return;
                }

                // Header data must come before positions, because for a new document
                // setFakturaBaseData adds it to the table and gives it its definition and
                // warehouse.
                using (var transaction = session.Logout(true))
                {
                    setFakturaBaseData(configAccount, config, faktura, invoice, handelModule, isUpdate);
                    setDokumentDaneKontrahenta(faktura.DaneKontrahenta, invoice);
                    setDokumentOpis(faktura, invoice, isUpdate);
                    setPositions(configAccount, config, isUpdate, invoice, handelModule, faktura);
                    transaction.Commit();
                }
                // Commit ends the edit and Save writes the session; the payment and state steps
                // open fresh sessions and load the document by ID, so it has to be saved first.
                session.Save();
            }

            if (isUpdate)
                counters[SyncCounters.Updated]++;
            else
                counters[SyncCounters.Added]++;

            setDokumentSposobZaplaty(configAccount, config, faktura);
            setDokumentStan(configAccount, config, faktura);
        }

        /// <summary>
        /// Looks up a sales document whose account GUID and invoice id features equal this account
        /// and invoice. A found buffer document is returned for update, a found approved one is
        /// logged and null is returned, and with no match a new DokumentHandlowy not yet added to
        /// any table is returned with isUpdate false.
        /// </summary>
        private static DokumentHandlowy getOrCreateFaktura(ConfigAccount configAccount, ConfigEnova config, ResponseInvoice invoice, HandelModule hm, out bool isUpdate)
        {
            isUpdate = false;

            var condition = new FieldCondition.Equal("Kategoria", KategoriaHandlowa.Sprzedaż) & new FieldCondition.Equal("Features." + config.FeatureAccountGuid, configAccount.Guid) & new FieldCondition.Equal("Features." + config.FeatureInvoiceId, invoice.id);
            var dokument = hm.DokHandlowe.NumerWgNumeruDokumentu[condition].FirstOrDefault();

            if (dokument != null && dokument.Stan != StanDokumentuHandlowego.Bufor)
            {
                Tools.SaveEnovaLog("Nie można aktualizować zatwierdzonego dokumentu: '" + dokument.Numer.NumerPelny + "'.");
                return null;
            }

            isUpdate = dokument != null;
            return dokument ?? new DokumentHandlowy();
        }

        /// <summary>
        /// For a new document AddRow runs first so the row belongs to the table before definition,
        /// warehouse and customer are assigned; the features and dates below are rewritten on every
        /// import.
        /// </summary>
        private static void setFakturaBaseData(ConfigAccount configAccount, ConfigEnova config, DokumentHandlowy dokument, ResponseInvoice invoice, HandelModule hm, bool isUpdate)
        {
            var crmModule = CRMModule.GetInstance(hm.Session);

            // This block runs only for a new document. Definition, warehouse and customer are
            // fixed at creation, and an update never changes them.
            if (!isUpdate)
            {
                hm.DokHandlowe.AddRow(dokument);

                // Company invoices use the NIP definition symbol and private ones the plain
                // symbol; a symbol with no definition throws, and the invoice counts as an error.
                string symbol = invoice.isCompany ? config.FakturaSymbolNip : config.FakturaSymbol;
                var definicja = hm.DefDokHandlowych.WgSymbolu[symbol];
                dokument.Definicja = definicja ?? throw new Exception("Nieznaleziona definicja dokumentu: '" + symbol + "'.");

                var magazyn = hm.Magazyny.Magazyny.WgNazwa[config.FakturaMagazyn];
                dokument.Magazyn = magazyn ?? throw new Exception("Nieznaleziony magazyn: '" + config.FakturaMagazyn + "'.");

                var kontrahent = getKontrahent(config, crmModule, dokument, invoice);
                if (kontrahent == null)
                    throw new Exception($"Nieznaleziony kontrahent: NIP: '{invoice.nip}', Nazwa: {invoice.companyName}.");

                dokument.Kontrahent = kontrahent;
                // The same customer is used as both Kontrahent and Odbiorca.
                dokument.Odbiorca = kontrahent;
            }

            // These features are what getOrCreateFaktura searches on, so a later import of the
            // same invoice id for the same account finds this document.
            dokument.Features[config.FeatureAccountGuid] = configAccount.Guid;
            dokument.Features[config.FeatureInvoiceId] = invoice.id;
            dokument.Features[config.FeatureInvoiceOrderId] = invoice.order.id;
            dokument.Features[config.FeatureInvoiceRunUserId] = invoice.runUser.id;

            // Both document dates come from the order creation date.
            dokument.Data = invoice.order.dateCreateD;
            dokument.DataOperacji = invoice.order.dateCreateD;
        }

        /// <summary>
        /// Copies the buyer's printed data from the invoice only for private persons; company
        /// documents keep the data taken from the customer. An empty name, country or phone leaves
        /// the existing value, while the address is parsed from invoiceAddress each time.
        /// </summary>
        private static void setDokumentDaneKontrahenta(DaneKontrahenta daneKontrahenta, ResponseInvoice invoice)
        {
            if (invoice.isCompany)
                return;

            if (!string.IsNullOrEmpty(invoice.companyName))
                daneKontrahenta.Nazwa = invoice.companyName;

            if (!string.IsNullOrEmpty(invoice.runUser.country))
                daneKontrahenta.Adres.KodKraju = invoice.runUser.country;

            if (!string.IsNullOrEmpty(invoice.runUser.phone))
                daneKontrahenta.Adres.Telefon = invoice.runUser.phone;

            daneKontrahenta.Adres.Parse(invoice.runUser.invoiceAddress);
        }

        /// <summary>
        /// Overwrites the description on every import with the runUser id prefix, so manual edits
        /// to it do not survive an update.
        /// </summary>
        private static void setDokumentOpis(DokumentHandlowy dokument, ResponseInvoice invoice, bool isUpdate)
        {
            dokument.Opis = (MemoText)("ID zgłoszenia: " + invoice.runUser.id);
        }

        /// <summary>
        /// Writes the service line first, then one line per ordered product. On update the
        /// document's first position is treated as the service line and overwritten in place; on a
        /// new document a fresh service line is added.
        /// </summary>
        private static void setPositions(ConfigAccount configAccount, ConfigEnova config, bool isUpdateDokument, ResponseInvoice invoice, HandelModule hm, DokumentHandlowy faktura)
        {
            // The service product comes from the account's service code, not from the invoice.
            var towarUslugi = hm.Towary.Towary.WgKodu[configAccount.KodUslugi];
            var pozycjaUslugi = isUpdateDokument ? faktura.Pozycje.FirstOrDefault() : null;
            storePozycja(config, pozycjaUslugi, faktura, towarUslugi, hm, null, invoice, isUpdateDokument);

            foreach (var position in invoice.order.runUserProducts)
            {
                var condition = new FieldCondition.Equal("Features." + config.FeatureInvoiceOrderPositionId, position.id);
                // Product lines are matched to this document's existing positions by the
                // order-position id feature. A product with no match is added as a new position,
                // and existing positions with no matching product stay as they are.
                var pozycja = isUpdateDokument ? hm.PozycjeDokHan.WgDokument[faktura][condition].FirstOrDefault() : null;
                // Products are matched by exact name with the first match taken; with no match the
                // product with the configured KodBrakuTowaru code is used.
                var towar = hm.Towary.Towary.WgNazwy[position.product.name].FirstOrDefault() ?? hm.Towary.Towary.WgKodu[config.KodBrakuTowaru];

                // A position is updated only when the document is an update and a position with
                // this order-position id was found; otherwise a new one is added.
                storePozycja(config, pozycja, faktura, towar, hm, position, invoice, isUpdateDokument && pozycja != null);
            }
        }

        /// <summary>
        /// Ensures the document has a payment and gives it the configured payment method, in a
        /// separate session that loads the document by ID.
        /// </summary>
        private static void setDokumentSposobZaplaty(ConfigAccount configAccount, ConfigEnova config, DokumentHandlowy faktura)
        {
            using (var session = configAccount.Session.Login.CreateSession(false, false))
            {
                var handelModule = HandelModule.GetInstance(session);
                var kasaModule = KasaModule.GetInstance(session);
                var dokument = handelModule.DokHandlowe[faktura.ID];

                using (var transaction = session.Logout(true))
                {
                    var naleznosc = new Naleznosc(dokument);
                    // With no payment yet, a Naleznosc is added with BruttoCy taken from the
                    // document object of the import session, then the payment list is read again.
                    var platnosc = dokument.Platnosci.Cast<Platnosc>().FirstOrDefault();
                    if (platnosc == null)
                    {
                        kasaModule.Platnosci.AddRow(naleznosc);
                        naleznosc.Kwota = faktura.BruttoCy;
                        platnosc = dokument.Platnosci.Cast<Platnosc>().FirstOrDefault();
                    }

                    // A zero amount gets no payment method, and the method returns without Commit
                    // or Save.
                    if (platnosc.Kwota.Value == 0m)
                    {
                        Tools.SaveEnovaLog($"Faktura '{faktura}' ma zerową wartość. Niemożliwe jest utworzenie płatności i przypisanie sposobu zapłaty.");
                        return;
                    }

                    // The payment method is looked up by the configured name.
                    platnosc.SposobZaplaty = kasaModule.SposobyZaplaty.WgNazwy[config.NazwaSposobuZaplaty];
                    transaction.Commit();
                }
                session.Save();
            }
        }

        /// <summary>
        /// Sets the configured state in a fresh session; importDocument calls it after the payment
        /// step.
        /// </summary>
        private static void setDokumentStan(ConfigAccount configAccount, ConfigEnova config, DokumentHandlowy dokument)
        {
            using (var session = configAccount.Session.Login.CreateSession(false, false))
            {
                var handelModule = HandelModule.GetInstance(session);
                var dokumentSession = handelModule.DokHandlowe[dokument.ID];

                using (var transaction = session.Logout(true))
                {
                    dokumentSession.Stan = config.FakturaStan;
                    transaction.Commit();
                }
                session.Save();
            }
        }

        /// <summary>
        /// Adds or updates one line. A null position means the service line: quantity 1 in the
        /// product's unit and runPrice of the order's runUser as price. For a product line quantity
        /// and price come from the product entry, and a missing amount or price becomes 0 through
        /// GetValueOrDefault. The price is set in PLN.
        /// </summary>
        private static void storePozycja(ConfigEnova config, PozycjaDokHandlowego pozycja, DokumentHandlowy dokument, Towar towar, HandelModule hm, ResponseInvoiceOrderProduct position, ResponseInvoice invoice, bool isUpdatePosition)
        {
            // A new line gets its product only here; an updated line keeps the product it already
            // has.
            if (!isUpdatePosition)
            {
                pozycja = new PozycjaDokHandlowego(dokument);
                hm.PozycjeDokHan.AddRow(pozycja);
                pozycja.Towar = towar;
            }

            pozycja.Ilosc = new Quantity(position == null ? 1d : position.amount.GetValueOrDefault(), towar.Jednostka.Kod);
            pozycja.Cena = (DoubleCy)new Currency(position == null ? invoice.order.runUser.runPrice.GetValueOrDefault() : position.price.GetValueOrDefault(), "PLN");

            if (position != null)
            {
                // The order-position id is stored so the next import can match this line in
                // setPositions.
                pozycja.Features[config.FeatureInvoiceOrderPositionId] = position.id;

                // When the KodBrakuTowaru product was used, the full name keeps the remote product
                // name and id so the line can still be identified.
                if (pozycja.Towar.Kod == config.KodBrakuTowaru)
                    pozycja.PełnaNazwa = $"Nazwa: {position.product.name}\r\nID produktu: {position.product.id}";
            }
        }

        /// <summary>
        /// Private persons all go to one customer: the one with the configured code, or
        /// Kontrahenci.Incydentalny when no code is set. Companies are matched by normalized NIP;
        /// none found creates a new customer, several found takes the first and logs a warning with
        /// its code.
        /// </summary>
        private static Kontrahent getKontrahent(ConfigEnova config, CRMModule cm, DokumentHandlowy dokument, ResponseInvoice invoice)
        {
            Kontrahent kontrahent = null;
            bool isPerson = !invoice.isCompany;

            if (isPerson)
            {
                if (string.IsNullOrEmpty(config.DomyslnyKontrahentKod))
                    kontrahent = cm.Kontrahenci.Incydentalny;
                else
                    kontrahent = cm.Kontrahenci.WgKodu[config.DomyslnyKontrahentKod];
            }
            else
            {
                string customerNip = Tools.ClearNip(invoice.nip);
                // This scans every customer and compares NIPs after ClearNip on both sides, so
                // formatting differences in stored NIPs do not block a match.
                var kontrahenci = cm.Kontrahenci.WgKodu.Cast<Kontrahent>().Where(k => Tools.ClearNip(k.NIP) == customerNip).ToList();

                if (kontrahenci.Count == 0)
                {
                    kontrahent = storeKontrahent(config, cm, dokument, invoice);
                }
                else
                {
                    kontrahent = kontrahenci.FirstOrDefault();
                    if (kontrahenci.Count() > 1 && !isPerson)
                        Tools.SaveEnovaLog($"Uwaga! W systemie enova365 istnieje więcej niż 1 kontrahent o numerze NIP: '{customerNip}'. Dla dokumentu o ID '{invoice.id}'. Wybrano kontrahenta '{kontrahent.Kod}'.");
                }
            }

            return kontrahent;
        }

        /// <summary>
        /// Creates a company customer in the document's session, filling name and address from the
        /// GusBirSoapClient lookup by NIP, or from the invoice when that lookup throws.
        /// </summary>
        private static Kontrahent storeKontrahent(ConfigEnova config, CRMModule cm, DokumentHandlowy dokument, ResponseInvoice invoice)
        {
            var kontrahent = new Kontrahent();
            cm.Kontrahenci.AddRow(kontrahent);
            kontrahent.NIP = Tools.ClearNip(invoice.nip);

            var podmiot = new GusBirPodmiot();
            bool isGusError = false;
            try
            {
                podmiot = GusBirSoapClient.GetPodmiotByNip(kontrahent.NIP);
            }
            catch (Exception ex)
            {
                isGusError = true;
                // The lookup error is written to the document's GUS error feature instead of
                // failing the import.
                dokument.Features[config.FeatureInvoiceGusError] = Tools.GetExceptionErrorsStr(ex);
            }

            // Country, phone and e-mail come from the invoice in both cases; the branch below
            // fills name and address.
            if (!string.IsNullOrEmpty(invoice.runUser.country))
                kontrahent.Adres.KodKraju = invoice.runUser.country;

            if (!string.IsNullOrEmpty(invoice.runUser.phone))
                kontrahent.Adres.Telefon = invoice.runUser.phone;

            if (!string.IsNullOrEmpty(invoice.runUser.invoiceSendEmail))
                kontrahent.EMAIL = invoice.runUser.invoiceSendEmail;

            if (isGusError)
            {
                // Without a company name the placeholder carries the invoice id, e.g. id 123 gives
                // BEZ_NAZWY_FV_123.
                kontrahent.Nazwa = string.IsNullOrEmpty(invoice.companyName) ? "BEZ_NAZWY_FV_" + invoice.id : invoice.companyName;
                kontrahent.Adres.Parse(invoice.runUser.invoiceAddress);
            }
            else
            {
                // Empty GUS fields leave their address part unset; the Wojewodztwo text is
                // converted by ParseToWojewodztwa.
                kontrahent.Nazwa = string.IsNullOrEmpty(podmiot.Nazwa) ? "BEZ_NAZWY_GUS_FV_" + invoice.id : podmiot.Nazwa;

                if (!string.IsNullOrEmpty(podmiot.Gmina))
                    kontrahent.Adres.Gmina = podmiot.Gmina;

                if (!string.IsNullOrEmpty(podmiot.Powiat))
                    kontrahent.Adres.Powiat = podmiot.Powiat;

                if (!string.IsNullOrEmpty(podmiot.Regon))
                    kontrahent.REGON = podmiot.Regon;

                if (!string.IsNullOrEmpty(podmiot.Wojewodztwo))
                    kontrahent.Adres.Wojewodztwo = Tools.ParseToWojewodztwa(podmiot.Wojewodztwo);

                if (!string.IsNullOrEmpty(podmiot.Miejscowosc))
                    kontrahent.Adres.Miejscowosc = podmiot.Miejscowosc;

                if (!string.IsNullOrEmpty(podmiot.Ulica))
                    kontrahent.Adres.Ulica = podmiot.Ulica;

                if (!string.IsNullOrEmpty(podmiot.NrNieruchomosci))
                    kontrahent.Adres.NrDomu = podmiot.NrNieruchomosci;

                if (!string.IsNullOrEmpty(podmiot.NrLokalu))
                    kontrahent.Adres.NrLokalu = podmiot.NrLokalu;

                if (!string.IsNullOrEmpty(podmiot.KodPocztowy))
                    kontrahent.Adres.KodPocztowyS = podmiot.KodPocztowy;

                if (!string.IsNullOrEmpty(podmiot.MiejscowoscPoczty))
                    kontrahent.Adres.Poczta = podmiot.MiejscowoscPoczty;
            }

            return kontrahent;
        }


        #endregion
        #region Export PDF dokumentow

        /// <summary>
        /// Exports PDFs for the documents selected in the UI; a null or empty selection returns a
        /// warning without reading anything.
        /// </summary>
        public static MessageBoxInformation ExportPdfDokumentow(DokumentHandlowy[] zaznaczoneDokumenty)
        {
            if (zaznaczoneDokumenty == null || zaznaczoneDokumenty.Count() == 0)
            {
                return Tools.GetMbox("Synchronizacja SolnoZa...", "SolnoZa: Nie zaznaczono żadnych dokumentów do eksportu.", MessageBoxInformationType.Warning);
            }

            // The first selected document's session supplies configuration and module for the
            // whole selection.
            var config = new ConfigEnova(zaznaczoneDokumenty.FirstOrDefault().Session);
            TraceInfo.WriteProgress("Eksportowanie PDF faktur do SolnoZa...");

            var zaznaczonedokIDS = zaznaczoneDokumenty.Select(d => d.ID.ToString()).ToArray();

            var handelModule = HandelModule.GetInstance(zaznaczoneDokumenty.FirstOrDefault().Session);

            // Keeps only selected sales documents that have an invoice id feature and no export
            // flag yet, so documents without a remote invoice or already exported are skipped.
            var dokumentyToPrint = handelModule.DokHandlowe.NumerWgNumeruDokumentu[new FieldCondition.Equal("Kategoria", KategoriaHandlowa.Sprzedaż) & new FieldCondition.Null($"Features.{config.FeatureInvoiceId}", false) & new FieldCondition.Null($"Features.{config.FeatureInvoiceIsExported}", true) & new FieldCondition.In("ID", zaznaczonedokIDS)].ToList();

            int totalCount = dokumentyToPrint.Count();
            exportPdfDokumentow(config, dokumentyToPrint, out int countErrors);

            // For example 10 selected, 7 passing the filter and 2 failing gives Wyeksportowano 5,
            // Pominięto 3, Błędy 2.
            return Tools.GetMbox("Synchronizacja SolnoZa...", $"SolnoZa: Zakończono eksport PDF faktur.\r\nZaznaczono: {zaznaczonedokIDS.Length}. Wyeksportowano: {totalCount - countErrors}. Pominięto: {zaznaczonedokIDS.Length - totalCount}. Błędy: {countErrors}.");
        }


        /// <summary>
        /// The export flag is set in a separate session only after the send returns, so a failed
        /// send leaves the document eligible for the next export.
        /// </summary>
        private static void exportPdfDokumentow(ConfigEnova config, List<DokumentHandlowy> dokumenty, out int errorsCount)
        {
            int i = 1;
            errorsCount = 0;
            // With nothing to export, the accounts are not read at all.
            if (dokumenty.Count == 0)
                return;

            // Only active accounts are considered, so a document from an inactive account fails in
            // getDokumentConfigAccount and is counted as an error.
            var configAccounts = JsonTools.GetConfigAccountsFromEnovaJson(dokumenty.FirstOrDefault().Session).Where(ca => ca.IsActive).ToList();
            foreach (var dokument in dokumenty)
            {
                try
                {
                    TraceInfo.SetProgressBar(new Percent((decimal)i / dokumenty.Count));
                    TraceInfo.WriteProgress($"Eksportowanie PDF faktury - '{dokument}' ({i}/{dokumenty.Count})...");
                    // Weryfikacja konta dokumentu
                    var configAccount = getDokumentConfigAccount(dokument, config, configAccounts);
                    // Dane exportu
                    var bodyExportPdf = BodyInvoiceExportPdf.GetByDokument(config, dokument);
                    // Id Solnoza dokumentu
                    var solnozaInvoiceId = dokument.Features.GetString(config.FeatureInvoiceId);
                    // Wysłanie PDF
                    ApiRequestSender.InvoiceExportPdf(configAccount, solnozaInvoiceId, bodyExportPdf);

                    using (var session = dokument.Session.Login.CreateSession(false, false))
                    {
                        var handelModule = HandelModule.GetInstance(session);
                        var dokumentSession = handelModule.DokHandlowe[dokument.ID];

                        using (var transaction = session.Logout(true))
                        {
                            dokumentSession.Features[config.FeatureInvoiceIsExported] = true;
                            transaction.Commit();
                        }
                        session.Save();
                    }
                }
                catch (Exception ex)
                {
                    errorsCount++;

                    string errorMsg = Tools.GetErrors(ex, true);
                    string bufError = $"Błąd dokument: '{dokument}' => '{errorMsg}'.";
                    Tools.SaveEnovaLog(bufError);
                }

                i++;
            }
        }

        /// <summary>
        /// A missing account GUID feature, or a GUID not among the given accounts, throws an
        /// ExceptionWithoutStack, which the caller logs and counts as an error.
        /// </summary>
        private static ConfigAccount getDokumentConfigAccount(DokumentHandlowy dokument, ConfigEnova config, List<ConfigAccount> configAccountsJson)
        {
            var dokumentAccountGuid = dokument.Features.GetString(config.FeatureAccountGuid);

            if (string.IsNullOrEmpty(dokumentAccountGuid))
                throw new ExceptionWithoutStack($"Dokument '{dokument}' nie ma przypisanego GUIDa konta SolnoZa na cesze '{config.FeatureAccountGuid}'. Pominięto.");

            var configAccount = configAccountsJson.Where(ca => ca.Guid == dokumentAccountGuid).FirstOrDefault();
            if (configAccount == null)
                throw new ExceptionWithoutStack($"Nie znaleziono konta SolnoZa o GUIDzie '{dokumentAccountGuid}' z dokumentu '{dokument}'. Pominięto.");

            return configAccount;
        }


        #endregion
    }
}
