/*
 * Builds a fixed registry of currency objects during static initialization, one for each ID
 * declared below plus an unknown entry. Each public static field calls CurrencyFactory, which
 * stores the new instance in a shared dictionary keyed by ID. The display names stay null until
 * BuildLocalizedDescriptors fills them from resources, so it has to run before names are read,
 * searched or printed. Lookups use the dictionary by ID or scan it for a full name. Equality,
 * hashing and ordering all rest on the enum's integer value alone.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelreVel.Logging;
using System.Reflection;
using SelreVel.Core.API.Main;

namespace SelreVel.Core.API.Currencies
{
    /// <summary>
    /// Sealed with a private constructor, so instances only come from CurrencyFactory and each ID
    /// normally maps to one shared object.
    /// </summary>
    public sealed class Currency : IComparable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Registry of the instances built by CurrencyFactory. It is declared above the currency
        /// fields because static initializers run in textual order: placed below them, it would
        /// still be null when the first factory call runs, and the type initializer would fail. The
        /// log field above must come before the currency fields for the same reason.
        /// </summary>
        private static IDictionary<CurrencyID, Currency> allCurrencies = new Dictionary<CurrencyID, Currency>();

        /// <summary>
        /// Members take their values from their position, so DOLLAR is 0 and YEN is 1. IntVal,
        /// GetHashCode and CompareTo all depend on these numbers, and inserting a member anywhere
        /// but just before CurrencyCount shifts every later value. CurrencyCount is last, so its
        /// value equals the number of members declared ahead of it.
        /// </summary>
        public enum CurrencyID
        {
            DOLLAR, YEN,DMARK,SFRANC,BPOUND,FFRANC,CDOLLAR,ADOLLAR,ECU,
            ASCHILLING,BREAL,BFRANC,DGUILDER,DKRONE,FMARKKA,GRDRACHMA,
            HKDOLLAR,IPUNT,ISRAEL,LIRA,MEXPESO,NKRONE,NZDOLLAR,PORTESC,
            RRUBLE,SINGAPORE,SKRONE,PESETA,THAI_BAHT,ICEKRONA,RINGGIT,
            MALTLIRA,SARAND,TURKLIRA,CYUAN,KWON,ADINAR,APESO,BARDOLLAR,
            BDINAR,KYAT,BERDOLLAR,BAHDOLLAR,TAKA,PULA,BELDOLLAR,CAFRANC,
            CPOUND,COPESO,CHPESO,KORONA,BIRR,KROON,EPOUND,SUCRE,FAFRANC,
            FDOLLAR,FPFRANC,GDOLLAR,FORINT,RUPIAH,IRUPEE,JDINAR,JDOLLAR,
            KDINAR,KSHILLING,CIDOLLAR,LEONE,LPOUND,MDIRHAM,MFRANC,MKWACHA,
            MRUPEE,AGUILDER,NAIRA,ORIAL,KINA,NEWSOL,PRUPEE,PPESO,ZLOTY,
            QRIAL,RIYAL,SIDOLLAR,SLRUPEE,FRAND,TOLLAR,SRUPEE,LILANGENI,
            NTDOLLAR,TSHILLING,TTDOLLAR,TDINAR,UDIRHAM,USHILLING,BOLIVAR,
            VATU,ECDOLLAR,ZDOLLAR,ZKWACHA,EURO,LEK,BROUBLE,LEV,KUNA,
            TENGE,SOM,LAT,LITAS,DENAR,MLEU,RLEU,KORUNA,TOLAR,HRYVNIA,SUM,YDINAR,
            ANKWANZA,BUFRANC,DFRANC,DALASI,CEDI,GRFRANC,LOTI,LDOLLAR,OUGUIYA,
            METICAL,NDOLLAR,SSHILLING,SDINAR,ZAIRE,RIEL,NRUPEE,DONG,IRIYAL,
            IDINAR,LDINAR,SPOUND,CurrencyCount, 
        }

        /// <summary>
        /// Each field is created and registered as the class initializes, in the order written.
        /// Because the registry is keyed by ID, a second field with an existing ID would replace
        /// the dictionary entry while the earlier field kept its own instance.
        /// </summary>
        public static Currency DollarCurrency = CurrencyFactory(CurrencyID.DOLLAR);
        public static Currency YenCurrency = CurrencyFactory(CurrencyID.YEN);
        public static Currency DMarkCurrency = CurrencyFactory(CurrencyID.DMARK);
        public static Currency SFrancCurrency = CurrencyFactory(CurrencyID.SFRANC);
        public static Currency BPoundCurrency = CurrencyFactory(CurrencyID.BPOUND);
        public static Currency FFrancCurrency = CurrencyFactory(CurrencyID.FFRANC);
        public static Currency CDollarCurrency = CurrencyFactory(CurrencyID.CDOLLAR);
        public static Currency ADollarCurrency = CurrencyFactory(CurrencyID.ADOLLAR);
        public static Currency ECUCurrency = CurrencyFactory(CurrencyID.ECU);
        public static Currency ASchillingCurrency = CurrencyFactory(CurrencyID.ASCHILLING);
        public static Currency BRealCurrency = CurrencyFactory(CurrencyID.BREAL);
        public static Currency BFrancCurrency = CurrencyFactory(CurrencyID.BFRANC);
        public static Currency DGuilderCurrency = CurrencyFactory(CurrencyID.DGUILDER);
        public static Currency DKroneCurrency = CurrencyFactory(CurrencyID.DKRONE);
        public static Currency FMarkkaCurrency = CurrencyFactory(CurrencyID.FMARKKA);
        public static Currency GrDrachmaCurrency = CurrencyFactory(CurrencyID.GRDRACHMA);
        public static Currency HKDollarCurrency = CurrencyFactory(CurrencyID.HKDOLLAR);
        public static Currency IPuntCurrency = CurrencyFactory(CurrencyID.IPUNT);
        public static Currency IsrealCurrency = CurrencyFactory(CurrencyID.ISRAEL);
        public static Currency LiraCurrency = CurrencyFactory(CurrencyID.LIRA);
        public static Currency MexPesoCurrency = CurrencyFactory(CurrencyID.MEXPESO);
        public static Currency NKroneCurrency = CurrencyFactory(CurrencyID.NKRONE);
        public static Currency NZDollarCurrency = CurrencyFactory(CurrencyID.NZDOLLAR);
        public static Currency PortEscCurrency = CurrencyFactory(CurrencyID.PORTESC);
        public static Currency RRubleCurrency = CurrencyFactory(CurrencyID.RRUBLE);
        public static Currency SingaporeCurrency = CurrencyFactory(CurrencyID.SINGAPORE);
        public static Currency SKroneCurrency = CurrencyFactory(CurrencyID.SKRONE);
        public static Currency PesataCurrency = CurrencyFactory(CurrencyID.PESETA);
        public static Currency Thai_BahtCurrency = CurrencyFactory(CurrencyID.THAI_BAHT);
        public static Currency IceKronaCurrency = CurrencyFactory(CurrencyID.ICEKRONA);
        public static Currency RinggitCurrency = CurrencyFactory(CurrencyID.RINGGIT);
        public static Currency MaltLiraCurrency = CurrencyFactory(CurrencyID.MALTLIRA);
        public static Currency SARandCurrency = CurrencyFactory(CurrencyID.SARAND);
        public static Currency TurkLiraCurrency = CurrencyFactory(CurrencyID.TURKLIRA);
        public static Currency CYuanCurrency = CurrencyFactory(CurrencyID.CYUAN);
        public static Currency KWonCurrency = CurrencyFactory(CurrencyID.KWON);
        public static Currency ADinarCurrency = CurrencyFactory(CurrencyID.ADINAR);
        public static Currency APesoCurrency = CurrencyFactory(CurrencyID.APESO);
        public static Currency BarDollarCurrency = CurrencyFactory(CurrencyID.BARDOLLAR);
        public static Currency BDinarCurrency = CurrencyFactory(CurrencyID.BDINAR);
        public static Currency KyatCurrency = CurrencyFactory(CurrencyID.KYAT);
        public static Currency BerDollarCurrency = CurrencyFactory(CurrencyID.BERDOLLAR);
        public static Currency BahDollarCurrency = CurrencyFactory(CurrencyID.BAHDOLLAR);
        public static Currency TakaCurrency = CurrencyFactory(CurrencyID.TAKA);
        public static Currency PulaCurrency = CurrencyFactory(CurrencyID.PULA);
        public static Currency BelDollarCurrency = CurrencyFactory(CurrencyID.BELDOLLAR);
        public static Currency CAFrancCurrency = CurrencyFactory(CurrencyID.CAFRANC);
        public static Currency CPoundCurrency = CurrencyFactory(CurrencyID.CPOUND);
        public static Currency CoPesoCurrency = CurrencyFactory(CurrencyID.COPESO);
        public static Currency ChPesoCurrency = CurrencyFactory(CurrencyID.CHPESO);
        public static Currency KoronaCurrency = CurrencyFactory(CurrencyID.KORONA);
        public static Currency BirrCurrency = CurrencyFactory(CurrencyID.BIRR);
        public static Currency KroonCurrency = CurrencyFactory(CurrencyID.KROON);
        public static Currency EPoundCurrency = CurrencyFactory(CurrencyID.EPOUND);
        public static Currency SucreCurrency = CurrencyFactory(CurrencyID.SUCRE);
        public static Currency FaFrancCurrency = CurrencyFactory(CurrencyID.FAFRANC);
        public static Currency FDollarCurrency = CurrencyFactory(CurrencyID.FDOLLAR);
        public static Currency FPFrancCurrency = CurrencyFactory(CurrencyID.FPFRANC);
        public static Currency GDollarCurrency = CurrencyFactory(CurrencyID.GDOLLAR);
        public static Currency ForintCurrency = CurrencyFactory(CurrencyID.FORINT);
        public static Currency RupiahCurrency = CurrencyFactory(CurrencyID.RUPIAH);
        public static Currency IRupeeCurrency = CurrencyFactory(CurrencyID.IRUPEE);
        public static Currency JDinarCurrency = CurrencyFactory(CurrencyID.JDINAR);
        public static Currency JDollarCurrency = CurrencyFactory(CurrencyID.JDOLLAR);
        public static Currency KDinarCurrency = CurrencyFactory(CurrencyID.KDINAR);
        public static Currency KShillingCurrency = CurrencyFactory(CurrencyID.KSHILLING);
        public static Currency CIDollarCurrency = CurrencyFactory(CurrencyID.CIDOLLAR);
        public static Currency LeoneCurrency = CurrencyFactory(CurrencyID.LEONE);
        public static Currency LPoundCurrency = CurrencyFactory(CurrencyID.LPOUND);
        public static Currency MDirhamCurrency = CurrencyFactory(CurrencyID.MDIRHAM);
        public static Currency MFrancCurrency = CurrencyFactory(CurrencyID.MFRANC);
        public static Currency MKwachaCurrency = CurrencyFactory(CurrencyID.MKWACHA);
        public static Currency MRupeeCurrency = CurrencyFactory(CurrencyID.MRUPEE);
        public static Currency AGuilderCurrency = CurrencyFactory(CurrencyID.AGUILDER);
        public static Currency NairaCurrency = CurrencyFactory(CurrencyID.NAIRA);
        public static Currency ORialCurrency = CurrencyFactory(CurrencyID.ORIAL);
        public static Currency KinaCurrency = CurrencyFactory(CurrencyID.KINA);
        public static Currency NewSolCurrency = CurrencyFactory(CurrencyID.NEWSOL);
        public static Currency PRupeeCurrency = CurrencyFactory(CurrencyID.PRUPEE);
        public static Currency PPesoCurrency = CurrencyFactory(CurrencyID.PPESO);
        public static Currency ZlotyCurrency = CurrencyFactory(CurrencyID.ZLOTY);
        public static Currency QRialCurrency = CurrencyFactory(CurrencyID.QRIAL);
        public static Currency RiyalCurrency = CurrencyFactory(CurrencyID.RIYAL);
        public static Currency SIDollarCurrency = CurrencyFactory(CurrencyID.SIDOLLAR);
        public static Currency SLRupeeCurrency = CurrencyFactory(CurrencyID.SLRUPEE);
        public static Currency FRandCurrency = CurrencyFactory(CurrencyID.FRAND);
        public static Currency TollarCurrency = CurrencyFactory(CurrencyID.TOLLAR);
        public static Currency SRupeeCurrency = CurrencyFactory(CurrencyID.SRUPEE);
        public static Currency LilangeniCurrency = CurrencyFactory(CurrencyID.LILANGENI);
        public static Currency NTDollarCurrency = CurrencyFactory(CurrencyID.NTDOLLAR);
        public static Currency TShillingCurrency = CurrencyFactory(CurrencyID.TSHILLING);
        public static Currency TTDollarCurrency = CurrencyFactory(CurrencyID.TTDOLLAR);
        public static Currency TdinarCurrency = CurrencyFactory(CurrencyID.TDINAR);
        public static Currency UDIrhamCurrency = CurrencyFactory(CurrencyID.UDIRHAM);
        public static Currency UShillingCurrency = CurrencyFactory(CurrencyID.USHILLING);
        public static Currency BolivarCurrency = CurrencyFactory(CurrencyID.BOLIVAR);
        public static Currency VatuCurrency = CurrencyFactory(CurrencyID.VATU);
        public static Currency ECDollarCurrency = CurrencyFactory(CurrencyID.ECDOLLAR);
        public static Currency ZDollarCurrency = CurrencyFactory(CurrencyID.ZDOLLAR);
        public static Currency ZKwachaCurrency = CurrencyFactory(CurrencyID.ZKWACHA);
        public static Currency EuroCurrency = CurrencyFactory(CurrencyID.EURO);
        public static Currency LekCurrency = CurrencyFactory(CurrencyID.LEK);
        public static Currency BRoubleCurrency = CurrencyFactory(CurrencyID.BROUBLE);
        public static Currency LevCurrency = CurrencyFactory(CurrencyID.LEV);
        public static Currency KunaCurrency = CurrencyFactory(CurrencyID.KUNA);
        public static Currency TengeCurrency = CurrencyFactory(CurrencyID.TENGE);
        public static Currency SomCurrency = CurrencyFactory(CurrencyID.SOM);
        public static Currency LatCurrency = CurrencyFactory(CurrencyID.LAT);
        public static Currency LitasCurrency = CurrencyFactory(CurrencyID.LITAS);
        public static Currency DenarCurrency = CurrencyFactory(CurrencyID.DENAR);
        public static Currency MLeuCurrency = CurrencyFactory(CurrencyID.MLEU);
        public static Currency RLeuCurrency = CurrencyFactory(CurrencyID.RLEU);
        public static Currency KorunaCurrency = CurrencyFactory(CurrencyID.KORUNA);
        public static Currency TolarCurrency = CurrencyFactory(CurrencyID.TOLAR);
        public static Currency HryvniaCurrency = CurrencyFactory(CurrencyID.HRYVNIA);
        public static Currency SumCurrency = CurrencyFactory(CurrencyID.SUM);
        public static Currency YDinarCurrency = CurrencyFactory(CurrencyID.YDINAR);
        public static Currency AnKwanzaCurrency = CurrencyFactory(CurrencyID.ANKWANZA);
        public static Currency BuFrancCurrency = CurrencyFactory(CurrencyID.BUFRANC);
        public static Currency DFrancCurrency = CurrencyFactory(CurrencyID.DFRANC);
        public static Currency DalasiCurrency = CurrencyFactory(CurrencyID.DALASI);
        public static Currency CediCurrency = CurrencyFactory(CurrencyID.CEDI);
        public static Currency GRFrancCurrency = CurrencyFactory(CurrencyID.GRFRANC);
        public static Currency LotiCurrency = CurrencyFactory(CurrencyID.LOTI);
        public static Currency LDollarCurrency = CurrencyFactory(CurrencyID.LDOLLAR);
        public static Currency OuguiyaCurrency = CurrencyFactory(CurrencyID.OUGUIYA);
        public static Currency MeticalCurrency = CurrencyFactory(CurrencyID.METICAL);
        public static Currency NDollarCurrency = CurrencyFactory(CurrencyID.NDOLLAR);
        public static Currency SShillingCurrency = CurrencyFactory(CurrencyID.SSHILLING);
        public static Currency SDinarCurrency = CurrencyFactory(CurrencyID.SDINAR);
        public static Currency ZaireCurrency= CurrencyFactory(CurrencyID.ZAIRE);
        public static Currency RielCurrency = CurrencyFactory(CurrencyID.RIEL);
        public static Currency NRupeeCurrency= CurrencyFactory(CurrencyID.NRUPEE);
        public static Currency DongCurrency= CurrencyFactory(CurrencyID.DONG);
        public static Currency IRiyalCurrency = CurrencyFactory(CurrencyID.IRIYAL);
        public static Currency IDinarCurrency= CurrencyFactory(CurrencyID.IDINAR);
        public static Currency LDinarCurrency= CurrencyFactory(CurrencyID.LDINAR);
        public static Currency SpoundCurrency = CurrencyFactory(CurrencyID.SPOUND);
        /// <summary>
        /// Uses CurrencyCount as its ID, so it is registered like any other currency and appears in
        /// AllCurrencies.
        /// </summary>
        public static Currency UnknownCurrency = CurrencyFactory(CurrencyID.CurrencyCount);
        
        /// <summary>
        /// Creates the instance, registers it under its ID, and logs an error if the ID was already
        /// taken.
        /// </summary>
        private static Currency CurrencyFactory(CurrencyID id)
        {
            Currency curr = new Currency(id);
	        // Dictionary.Add throws on an existing key, so the old entry is removed first; the
	        // newest instance wins, and the error log is the only trace of the clash.
	        if (allCurrencies.ContainsKey(id)) {
		        allCurrencies.Remove(id);
		        log.Error("Duplicate currency ID found: " + id);
	        }
	        allCurrencies.Add(curr.id, curr);
	        return curr;
        }

        /// <summary>
        /// Fills the three name fields of each registered currency from resources whose keys start
        /// with the invariant name, such as "DOLLAR.FullName", "DOLLAR.ShortName" and
        /// "DOLLAR.RTShortName", using the UI culture held by UberMgr. A missing full name falls
        /// back to the invariant name, so FullName is never null after this runs; missing short
        /// names become empty strings. It should run before the first ToString call on a currency,
        /// since ToString keeps its first result.
        /// </summary>
        internal static void BuildLocalizedDescriptors()
        {
	        // ResourceManager(Type) looks up resources named after the type's full name in its
	        // assembly. This instance is local to the call and is released at the end, once each
	        // string has been copied into a field.
	        global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager(typeof(Currency));
	        foreach (KeyValuePair<CurrencyID, Currency> pair in allCurrencies)
	        {
		        Currency currency = pair.Value;
		        string defValue = currency.InvariantName;
		        // GetString returns null when the key is not found for this culture or its
		        // fallbacks, and the null checks turn that into the defaults.
		        string localStr = resourceManager.GetString(currency.InvariantName + ".FullName", UberMgr.Instance.UICultureInfo);
		        currency.fullName = ((localStr == null) ? defValue : localStr);
		        localStr = resourceManager.GetString(currency.InvariantName + ".ShortName", UberMgr.Instance.UICultureInfo);
		        currency.shortName = ((localStr == null) ? "" : localStr);
		        localStr = resourceManager.GetString(currency.InvariantName + ".RTShortName", UberMgr.Instance.UICultureInfo);
		        currency.rtShortName = ((localStr == null) ? "" : localStr);
	        }
	        resourceManager.ReleaseAllResources();
        }

        /// <summary>
        /// The enum position, e.g. 1 for YEN, which is also the hash code and the basis of
        /// CompareTo.
        /// </summary>
        public int IntVal
        {
            get { return  (int) id; }
        }

        public CurrencyID ID
        {
            get { return  id; }
        }

        public string RTShortName
        {
            get { return  rtShortName; }
        }

        public string FullName
        {
            get { return  fullName; }
        }

        public string ShortName
        {
            get { return  shortName; }
        }

        /// <summary>
        /// The enum member name, e.g. "DOLLAR". It does not depend on culture and is the prefix of
        /// each resource key read in BuildLocalizedDescriptors.
        /// </summary>
        public string InvariantName
        {
            get { return id.ToString(); }
        }

        /// <summary>
        /// These three stay null until BuildLocalizedDescriptors runs.
        /// </summary>
        private string fullName;
        private string shortName;
        private string rtShortName;
        private CurrencyID id;
        /// <summary>
        /// Cache for ToString, built on the first call and never cleared, so names set later do not
        /// show up in it.
        /// </summary>
        private string toStringString;


	    private Currency(CurrencyID id)
        {
            this.id = id;
        }

        /// <summary>
        /// Returns the dictionary's own value collection, not a copy, and it includes
        /// UnknownCurrency. The dictionary does not promise enum order, so sort with CompareTo when
        /// that order matters.
        /// </summary>
        public static ICollection<Currency> AllCurrencies()
        {
            return allCurrencies.Values;
        }

        /// <summary>
        /// Any ID without an entry, such as an int cast to CurrencyID outside the declared members,
        /// yields UnknownCurrency rather than null.
        /// </summary>
        public static Currency FindCurrencyByID(CurrencyID id)
        {
            Currency retVal;
            return (allCurrencies.TryGetValue(id, out retVal)) ? retVal : UnknownCurrency;
        }

        /// <summary>
        /// Linear scan comparing the localized full name with ordinal, case-sensitive string
        /// equality, so a match depends on the culture used when the names were built. Returns null
        /// when nothing matches. Before the names are built every fullName is null, so a null
        /// argument matches the first currency enumerated.
        /// </summary>
        public static Currency FindCurrencyByFullName(string name)
        {
            foreach (KeyValuePair<CurrencyID, Currency> pair in allCurrencies)
            {
                Currency currency = pair.Value;
                if (currency.fullName == name)
                {
                    return currency;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds "ID: FullName" plus the optional ", short:" and ", rtShort:" parts. For example,
        /// a YEN whose resources were missing prints "YEN: YEN": FullName fell back to the
        /// invariant name and the empty short names are skipped.
        /// </summary>
        public override string ToString()
        {
            if (toStringString == null)
            {
                StringBuilder sb = new StringBuilder(id.ToString());
                sb.Append(": " + FullName);
                // Empty strings, the default for missing short names, are left out just like null
                // ones.
                if (ShortName != null && ShortName.Length > 0)
                {
                    sb.Append(", short:" + ShortName);
                }
                if (RTShortName != null && RTShortName.Length > 0)
                {
                    sb.Append(", rtShort:" + RTShortName);
                }
                toStringString = sb.ToString();
            }
            return toStringString;
        }

        /// <summary>
        /// Equality is by ID alone, so two instances with the same ID compare equal, including a
        /// duplicate that was replaced in the registry. A null or non-Currency argument gives
        /// false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            Currency right = obj as Currency;
            return right != null && right.ID == ID;
        }

        /// <summary>
        /// Uses the enum value directly, matching Equals so that equal currencies hash alike.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return (int) ID;
        }

        /// <summary>
        /// Orders by enum position, not by name: YEN (1) against DOLLAR (0) gives 1. A null or
        /// non-Currency argument gives -1. The subtraction cannot overflow, because every
        /// instance's ID is a declared member between 0 and CurrencyCount.
        /// </summary>
        public int CompareTo(object obj)
        {
            Currency right = obj as Currency;
            if (right == null)
            {
                return -1;
            }
            return ((int)id) - ((int)right.id);
        }
    }
}
