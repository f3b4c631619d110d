/*
 * Backs the add-in's configuration page. Each settings property reads or writes one attribute
 * under the PRIDAREX/SolnoZa node of the configuration tree, named by the prefix plus the property
 * name. The matching GetList methods fill the field's choices from the database. The account grid
 * keeps its working List<ConfigAccount> in the page context: InitContext loads it from stored
 * JSON, the New and Delete actions edit it, and OnCommitting checks names for duplicates, runs the
 * licence check and saves the list back as JSON.
 */
using System.Collections.Generic;
using System.Linq;
using enova365.TorbeLor.UI.Models;
using Soneta.Config;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Types;
using Soneta.Business.Db;
using Soneta.Handel;
using System;
using Soneta.Kasa;
using Soneta.CRM;
using Soneta.Towary;
using System.Reflection;
using System.Diagnostics;

namespace enova365.TorbeLor.UI._config
{
    public class _configTorbeLor : ContextBase, ICommittable
    {
        public _configTorbeLor(Context cx) :
            base(cx)
        {
        }

        /// <summary>
        /// Prepended to every attribute name, so FakturaSymbol is stored as
        /// "TorvavexSolnoza.FakturaSymbol".
        /// </summary>
        public static string prefix = "TorvavexSolnoza.";

        public object OnCommitted(Context cx)
        {
            return null;
        }

        /// <summary>
        /// Validation runs first and throws on a duplicate name, so in that case the JSON save
        /// below is never reached.
        /// </summary>
        public object OnCommitting(Context cx)
        {
            if (IsAccountsValidationEnable)// W przypadku gdyby coś nie pykło
            {
                validateModel();
            }

            // If the page context holds no account list, this returns null, the licence check
            // is skipped and the stored accounts are kept.
            _licence.LicenceChecker.Check(Context, ConfigAccountsSectionCx(Context));
            if (ConfigAccountsSectionCx(Context) != null)
                JsonTools.SaveConfigAccountsJsonToEnova(Session, ConfigAccountsSectionCx(Context));

            return null;
        }

        /// <summary>
        /// Finds the first name shared by two or more accounts; names A, B, A give "A". A null list
        /// makes the whole ?. chain yield null, so nothing is thrown.
        /// </summary>
        private void validateModel()
        {
            string result = string.Empty;
            List<ConfigAccount> configAccounts = ConfigAccountsSectionCx(Context);

            string firstDuplicateName = configAccounts
                ?.GroupBy(ca => ca.Name)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .FirstOrDefault();

            if (firstDuplicateName != null)
            {
                result += $"Istnieje już konto o nazwie '{firstDuplicateName}'.\r\n";
            }

            // Removes the trailing "\r\n", so a single duplicate message ends without a line
            // break.
            result = result.Length > 0 ? result.Substring(0, result.Length - 2) : result;
            if (!string.IsNullOrEmpty(result))
            {
                throw (new Exception(result));
            }
        }

        public string Version
        {
            get
            {
                string versionNumber = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
                return $"v. {versionNumber}";
            }
        }

        /// <summary>
        /// Defaults to true when no attribute is stored, so the duplicate-name check is on until it
        /// is switched off.
        /// </summary>
        public bool IsAccountsValidationEnable
        {
            get { return GetValue(prefix + "IsAccountsValidationEnable", true); }
            set { SetValue(prefix + "IsAccountsValidationEnable", value, AttributeType.Boolean); }
        }

        #region Accounts
        /// <summary>
        /// Built once per page instance on first access, so the grid handlers are attached only
        /// once.
        /// </summary>
        private ViewInfo cacheViewInfoConfigAccounts = null;
        public ViewInfo ConfigAccountsViewInfo
        {
            get { return this.CreateViewInfoConfigAccounts(); }
        }

        private ViewInfo CreateViewInfoConfigAccounts()
        {
            if (this.cacheViewInfoConfigAccounts == null)
            {
                this.cacheViewInfoConfigAccounts = new ViewInfo();
                this.cacheViewInfoConfigAccounts.InitContext += new ContextEventHandler(this.ViewInfoConfigAccounts_InitContext);
                this.cacheViewInfoConfigAccounts.CreateView += new CreateViewEventHandler(this.ViewInfoConfigAccounts_CreateView);
                this.cacheViewInfoConfigAccounts.Action += new EventHandler<ActionEventArgs>(this.ViewInfoConfigAccounts_Action);
                // Declares ConfigAccount, labelled Konto, as the row type the grid can add.
                this.cacheViewInfoConfigAccounts.NewRows = new NewRowAttribute[] { new NewRowAttribute("Konto", typeof(ConfigAccount)) };
            }
            return this.cacheViewInfoConfigAccounts;
        }

        private void ViewInfoConfigAccounts_InitContext(object sender, ContextEventArgs args)
        {
            // Loads from stored JSON only when the context has no list yet, so edits already held
            // in the context are not replaced by a reload.
            if (ConfigAccountsSectionCx(args.Context) is null)
            {
                args.Context.Set(createListConfigAccounts(args.Context.Session));
            }
        }

        private void ViewInfoConfigAccounts_CreateView(object sender, CreateViewEventArgs args)
        {
            List<ConfigAccount> configAccounts = ConfigAccountsSectionCx(args.Context);
            // The grid receives an array copy, rebuilt from the context list each time the view is
            // created.
            args.DataSource = configAccounts.ToArray();
        }

        private void ViewInfoConfigAccounts_Action(object sender, ActionEventArgs args)
        {
            List<ConfigAccount> configAccounts = ConfigAccountsSectionCx(args.Context);

            switch (args.Action)
            {
                // Delete removes the focused account from the context's list and sets that same
                // list back into the context.
                case ActionEventArgs.Actions.Delete:
                    configAccounts.Remove((ConfigAccount)args.FocusedData);
                    args.Context.Set(configAccounts);
                    break;
                case ActionEventArgs.Actions.New:
                    // New appends a fresh account to the list object already held in the context,
                    // without calling Set, and focuses it so the new row is the one being edited.
                    ConfigAccount newConfigAccount = new ConfigAccount(args.Context.Session);
                    configAccounts.Add(newConfigAccount);
                    args.FocusedData = newConfigAccount;
                    break;
                default:
                    break;
            }

            return;
        }

        /// <summary>
        /// The list is keyed by its type, List&lt;ConfigAccount&gt;, and the method returns null
        /// when the context holds none. OnCommitting then skips both the licence check and the
        /// save.
        /// </summary>
        public List<ConfigAccount> ConfigAccountsSectionCx(Context cx)
        {
            if (cx.Contains(typeof(List<ConfigAccount>)))
                return (List<ConfigAccount>)cx[typeof(List<ConfigAccount>)];

            return null;
        }

        private List<ConfigAccount> createListConfigAccounts(Session session)
        {
            return JsonTools.GetConfigAccountsFromEnovaJson(session);
        }
        #endregion Accounts

        public string FakturaSymbol
        {
            get { return GetValue(prefix + "FakturaSymbol", string.Empty); }
            set { SetValue(prefix + "FakturaSymbol", value, AttributeType.String); }
        }
        /// <summary>
        /// The symbol and the NIP-symbol fields offer the same choices: sale document definition
        /// symbols in ascending order.
        /// </summary>
        public string[] GetListFakturaSymbol()
        {
            return getListSymbole();
        }

        public string FakturaSymbolNip
        {
            get { return GetValue(prefix + "FakturaSymbolNip", string.Empty); }
            set { SetValue(prefix + "FakturaSymbolNip", value, AttributeType.String); }
        }
        public string[] GetListFakturaSymbolNip()
        {
            return getListSymbole();
        }

        public string FakturaMagazyn
        {
            get { return GetValue(prefix + "FakturaMagazyn", string.Empty); }
            set { SetValue(prefix + "FakturaMagazyn", value, AttributeType.String); }
        }
        public string[] GetListFakturaMagazyn()
        {
            var handel = HandelModule.GetInstance(Session); // Pobiera handel.
            // Warehouse names, in the order of the WgNazwa index.
            return handel.Magazyny.Magazyny.WgNazwa.Select(m => m.Nazwa).ToArray();
        }

        public string DomyslnyKontrahentKod
        {
            get { return GetValue(prefix + "DomyslnyKontrahentKod", string.Empty); }
            set { SetValue(prefix + "DomyslnyKontrahentKod", value, AttributeType.String); }
        }
        public string[] GetListDomyslnyKontrahentKod()
        {
            var crm = CRMModule.GetInstance(Session);
            return crm.Kontrahenci.WgKodu.Select(t => t.Kod).ToArray();
        }

        public string NazwaSposobuZaplaty
        {
            get { return GetValue<string>(prefix + "NazwaSposobuZaplaty", string.Empty); }
            set { SetValue(prefix + "NazwaSposobuZaplaty", value, AttributeType.String); }
        }
        public string[] GetListNazwaSposobuZaplaty()
        {
            var kasa = KasaModule.GetInstance(Session);
            return kasa.SposobyZaplaty.WgNazwy.Select(sz => sz.Nazwa).ToArray();
        }

        public StanDokumentuHandlowego FakturaStan
        {
            // Stored as its int value. GetValue casts it back to the enum and falls back to Bufor
            // when nothing is stored.
            get { return GetValue<StanDokumentuHandlowego>(prefix + "FakturaStan", StanDokumentuHandlowego.Bufor); }
            set { SetValue<int>(prefix + "FakturaStan", (int)value, AttributeType.Integer); }
        }

        public string FeatureAccountGuid
        {
            get { return GetValue(prefix + "FeatureAccountGuid", string.Empty); }
            set { SetValue(prefix + "FeatureAccountGuid", value, AttributeType.String); }
        }
        public string[] GetListFeatureAccountGuid()
        {
            return getListFeaturesDokHandlowe();
        }

        public string FeatureInvoiceId
        {
            get { return GetValue(prefix + "FeatureInvoiceId", string.Empty); }
            set { SetValue(prefix + "FeatureInvoiceId", value, AttributeType.String); }
        }
        public string[] GetListFeatureInvoiceId()
        {
            return getListFeaturesDokHandlowe();
        }

        public string FeatureInvoiceOrderId
        {
            get { return GetValue(prefix + "FeatureInvoiceOrderId", string.Empty); }
            set { SetValue(prefix + "FeatureInvoiceOrderId", value, AttributeType.String); }
        }
        public string[] GetListFeatureInvoiceOrderId()
        {
            return getListFeaturesDokHandlowe();
        }

        public string FeatureInvoiceRunUserId
        {
            get { return GetValue(prefix + "FeatureInvoiceRunUserId", string.Empty); }
            set { SetValue(prefix + "FeatureInvoiceRunUserId", value, AttributeType.String); }
        }
        public string[] GetListFeatureInvoiceRunUserId()
        {
            return getListFeaturesDokHandlowe();
        }

        public string FeatureInvoiceOrderPositionId
        {
            get { return GetValue(prefix + "FeatureInvoiceOrderPositionId", string.Empty); }
            set { SetValue(prefix + "FeatureInvoiceOrderPositionId", value, AttributeType.String); }
        }
        public string[] GetListFeatureInvoiceOrderPositionId()
        {
            // Lists Text features defined on document positions, not on the documents themselves.
            return getListFeaturesPozycjeDokHan();
        }

        public string FeatureInvoiceIsExported
        {
            get { return GetValue(prefix + "FeatureInvoiceIsExported", string.Empty); }
            set { SetValue(prefix + "FeatureInvoiceIsExported", value, AttributeType.String); }
        }
        public string[] GetListFeatureInvoiceIsExported()
        {
            // Offers Boolean feature definitions only; every other feature field lists Text
            // definitions.
            return getListFeaturesDokHandlowe(FeatureTypeNumber.Boolean);
        }

        public string FeatureInvoiceGusError
        {
            get { return GetValue(prefix + "FeatureInvoiceGusError", string.Empty); }
            set { SetValue(prefix + "FeatureInvoiceGusError", value, AttributeType.String); }
        }
        public string[] GetListFeatureInvoiceGusError()
        {
            return getListFeaturesDokHandlowe();
        }

        public string KodBrakuTowaru
        {
            get { return GetValue(prefix + "KodBrakuTowaru", string.Empty); }
            set { SetValue(prefix + "KodBrakuTowaru", value, AttributeType.String); }
        }
        public string[] GetListKodBrakuTowaru()
        {
            var handel = HandelModule.GetInstance(Session); // Pobiera handel.
            // Only goods whose Typ is Usługa are offered.
            return handel.Towary.Towary.WgKodu.Where(t => t.Typ == TypTowaru.Usługa).Select(t => t.Kod).ToArray();
        }

        public ConfigPdfType PdfMechanizmRaportowania
        {
            get { return GetValue<ConfigPdfType>(prefix + "PdfMechanizmRaportowania", ConfigPdfType.ASPX); }
            set { SetValue<int>(prefix + "PdfMechanizmRaportowania", (int)value, AttributeType.Integer); }
        }
        public string PdfPath
        {
            get { return GetValue(prefix + "PdfPath", string.Empty); }
            set { SetValue(prefix + "PdfPath", value, AttributeType.String); }
        }
        public bool IsVisiblePdfPath()
        {
            return true;
        }
        public bool PdfParamOryginal
        {
            get { return GetValue(prefix + "PdfParamOryginal", true); }
            set { SetValue(prefix + "PdfParamOryginal", value, AttributeType.Boolean); }
        }
        public bool PdfParamDuplikat
        {
            get { return GetValue(prefix + "PdfParamDuplikat", false); }
            set { SetValue(prefix + "PdfParamDuplikat", value, AttributeType.Boolean); }
        }

        public int PdfParamKopie
        {
            get { return GetValue(prefix + "PdfParamKopie", 0); }
            set { SetValue(prefix + "PdfParamKopie", value, AttributeType.Integer); }
        }

        /// <summary>
        /// These two flags switch the label shown for PdfPath according to the chosen reporting
        /// mechanism. With the default ASPX, only the first one is true.
        /// </summary>
        public bool IsVisiblePdfPathAspxLabel { get => PdfMechanizmRaportowania == ConfigPdfType.ASPX; }
        public bool IsVisiblePdfPathRepxLabel { get => PdfMechanizmRaportowania == ConfigPdfType.REPX; }


        private string[] getListSymbole()
        {
            var handel = HandelModule.GetInstance(Session); // Pobiera handel.
            return handel.DefDokHandlowych.WgKategorii.Where(ddh => ddh.Kategoria == KategoriaHandlowa.Sprzedaż).OrderBy(ddh => ddh.Symbol).Select(ddh => ddh.Symbol).ToArray();
        }
        private string[] getListFeaturesDokHandlowe(FeatureTypeNumber typeNumber = FeatureTypeNumber.Text) 
        { 
            var handel = HandelModule.GetInstance(Session); // Pobiera handel.
            // Definitions are filtered by value type and sorted by name, so each dropdown shows
            // only features whose type fits the setting.
            return handel.DokHandlowe.FeatureDefinitions.Cast<FeatureDefinition>().Where(fd => fd.TypeNumber == typeNumber).OrderBy(fd => fd.Name).Select(fd => fd.Name).ToArray();
        }
        private string[] getListFeaturesPozycjeDokHan(FeatureTypeNumber typeNumber = FeatureTypeNumber.Text) 
        { 
            var handel = HandelModule.GetInstance(Session); // Pobiera handel.
            return handel.PozycjeDokHan.FeatureDefinitions.Cast<FeatureDefinition>().Where(fd => fd.TypeNumber == typeNumber).OrderBy(fd => fd.Name).Select(fd => fd.Name).ToArray();
        }

        /// <summary>
        /// Instance shortcuts that pass this page's Session to the static helpers below.
        /// </summary>
        private void SetValue<T>(string name, T value, AttributeType type) => SetValue(Session, name, value, type);
        private T GetValue<T>(String name, T def) => GetValue<T>(Session, name, def);

        public static void SetValue<T>(Session session, string name, T value, AttributeType type)
        {
            // Each write opens its own transaction from session.Logout(true) and commits it with
            // CommitUI before returning, separately from the page's OnCommitting.
            using (ITransaction t = session.Logout(true))
            {
                CfgManager cfgMgr = new CfgManager(session);
                // On first write the PRIDAREX node and its SolnoZa record node are created if
                // missing; later writes reuse them.
                CfgNode erpNode = cfgMgr.Root.FindSubNode("PRIDAREX", false) ?? cfgMgr.Root.AddNode("PRIDAREX", CfgNodeType.Normal);
                CfgNode myNode = erpNode.FindSubNode("SolnoZa", false) ?? erpNode.AddNode("SolnoZa", CfgNodeType.Record);
                CfgAttribute myAttribute = myNode.FindAttribute(name, false);
                // A new attribute takes its type from the argument. An existing attribute only has
                // its value replaced and keeps the type it was created with.
                if (myAttribute == null)
                    myNode.AddAttribute(name, type, value);
                else
                    myAttribute.Value = value;
                t.CommitUI();
            }
        }

       
        /// <summary>
        /// Returns def when the node, the child node, the attribute or its value is missing, so
        /// FakturaSymbol reads as an empty string before its first save. Otherwise the stored
        /// object is cast straight to T, so it must already be of that type.
        /// </summary>
        public static T GetValue<T>(Session session, string name, T def)
        {
            CfgManager cfgMgr = new CfgManager(session);

            CfgNode erpNode = cfgMgr.Root.FindSubNode("PRIDAREX", false);
            if (erpNode == null) return def;

            CfgNode myNode = erpNode.FindSubNode("SolnoZa", false);
            if (myNode == null) return def;

            CfgAttribute myAttribute = myNode.FindAttribute(name, false);
            if (myAttribute == null) return def;

            if (myAttribute.Value == null) return def;
            return (T)myAttribute.Value;
        }
    }
}
