/*
 * Decodes the FeatureBits word of a validate response into typed entitlements: a video count,
 * option, market-profile and Kase levels, and on/off features. Both constructors first call
 * resetFeatures, so any feature whose bit is absent keeps its "none" or false value. The setters
 * are private and called only from the constructors, so an instance does not change after it is
 * built. Where two bits compete, the code picks one: option level 2 over 1, helix over plus over
 * basic market profile, and corporate over personal Kase. Market profile bits count only when
 * OPT_MP is also set.
 */
using System.ComponentModel;
using SelreVel.Core.API.Util;
namespace SelreVel.Core.API.ServerConnection
{
    [TypeConverter(typeof(LocalizableTypeConverter))]
	public class FeatureEntitlements
	{
		// ***************** Feature Bits ***********************
		const uint OPT_VIDCNT     = 0x00000007;
		/// <summary>
		/// OPT_VIDCNT above is a three-bit field holding a count from 0 to 7; this and each later
		/// mask is a single bit tested for nonzero.
		/// </summary>
		const uint OPT_OPT_2      = 0x00000008;
		const uint OPT_INTRADAY   = 0x00000010;
		const uint OPT_DAILY      = 0x00000020;
		const uint OPT_TICK       = 0x00000040;
		const uint OPT_MP         = 0x00000080;
		const uint OPT_OPT_1      = 0x00000100;
		const uint OPT_MESA       = 0x00000200;
		// --------- OPT2 bits
		const uint OPT2_DEMARK_SEQ = 0x00000400;
		const uint OPT2_DEMARK_TDLINE  = 0x00000800;
		const uint OPT2_DEMARK_OTHER = 0x00001000;
		const uint OPT2_EDIT_DATA       = 0x00002000;
		const uint OPT2_KASE_CORP = 0x00004000;
		const uint OPT2_KASE_IND = 0x00008000;
		const uint OPT2_MP_PLUS = 0x00010000;
		const uint OPT2_MP_HELIX = 0x00020000;
		// ******************************************************
        public enum OptionsLevel
        {
			/// <summary>
			/// The first member of each enum is the default that resetFeatures applies.
			/// </summary>
			OPTIONS_NONE, OPTIONS_LEVEL_1, OPTIONS_LEVEL_2		
        }
        public enum MarketProfileLevel
        {
			MARKET_PROFILE_NONE, MARKET_PROFILE_BASIC, MARKET_PROFILE_PLUS, MARKET_PROFILE_HELIX
        }
		public enum KaseLevel
		{
			KASE_NONE, KASE_CORPORATE, KASE_PERSONAL
		}

        //constructors 
		internal FeatureEntitlements()	{
			// All features off or none; ConnectionInfo uses this before any validate response
			// arrives.
			resetFeatures();
		}
		internal FeatureEntitlements(Msg.asapServerResp.ValidateResponse message)
		{
			// Defaults are set first because the level branches below only assign when a bit is
			// present.
			resetFeatures();
			uint fb = message.FeatureBits;

			// Example: fb = 0x00030185 gives count 5 from the low bits, OPT_OPT_1 (0x100) without
			// 0x8 gives level 1, and OPT_MP (0x80) with the helix bit (0x20000) gives
			// MARKET_PROFILE_HELIX, even though the plus bit is set too.
			setExtraVideoCount((int) (fb & OPT_VIDCNT));
			// If both option bits are set, level 2 wins because it is tested first.
			if ((fb & OPT_OPT_2) != 0)
				setOptionLevel(OptionsLevel.OPTIONS_LEVEL_2);
			else if ((fb & OPT_OPT_1) != 0)
				setOptionLevel(OptionsLevel.OPTIONS_LEVEL_1);
			setIntraday((fb & OPT_INTRADAY) != 0);
			setDaily((fb & OPT_DAILY) != 0);
			setTick((fb & OPT_TICK) != 0);
			// Without OPT_MP, the plus and helix bits are ignored and the level stays
			// MARKET_PROFILE_NONE.
			if ((fb & OPT_MP) != 0)
			{
				if ((fb & OPT2_MP_HELIX) != 0)
					setMarketProfile(MarketProfileLevel.MARKET_PROFILE_HELIX);
				else if ((fb & OPT2_MP_PLUS) != 0)
					setMarketProfile(MarketProfileLevel.MARKET_PROFILE_PLUS);
				else
					setMarketProfile(MarketProfileLevel.MARKET_PROFILE_BASIC);
			}
			setMesa((fb & OPT_MESA) != 0);
			setDemarkSeq((fb & OPT2_DEMARK_SEQ) != 0);
			setDemarkTDLine((fb & OPT2_DEMARK_TDLINE) != 0);
			setDemarkOther((fb & OPT2_DEMARK_OTHER) != 0);
			setEditData((fb & OPT2_EDIT_DATA) != 0);
			// If both Kase bits are set, corporate wins; if neither is set, KASE_NONE remains from
			// the reset.
			if ((fb & OPT2_KASE_CORP) != 0)
				setKase(KaseLevel.KASE_CORPORATE);
			else if ((fb & OPT2_KASE_IND) != 0)
				setKase(KaseLevel.KASE_PERSONAL);
		}
		private void resetFeatures()
		{
			setExtraVideoCount(0);
			setOptionLevel(OptionsLevel.OPTIONS_NONE);
			setIntraday(false);
			setDaily(false);
			setTick(false);
			setMarketProfile(MarketProfileLevel.MARKET_PROFILE_NONE);
			setMesa(false);
			setDemarkSeq(false);
			setDemarkTDLine(false);
			setDemarkOther(false);
			setEditData(false);
			setKase(KaseLevel.KASE_NONE);
		}
        //Properties 
		[LocalizableCategory("Feature Entitlements", typeof(FeatureEntitlements))]
		[LocalizableDescription("ExtraVideoCount.Description", typeof(FeatureEntitlements))]
		[ReadOnly(true)]
		public int ExtraVideoCount
		{
			get { return extraVideoCount; }
		}

		/// <summary>
		/// Like every setter below, this is private and reached only from the constructors; new
		/// entitlements need a new instance, passed to ConnectionInfo.SetFeatureEntitlements.
		/// </summary>
		private void setExtraVideoCount(int value)
		{
			extraVideoCount = value;
		}

		[LocalizableCategory("Feature Entitlements", typeof(FeatureEntitlements))]
		[LocalizableDescription("OptionLevel.Description", typeof(FeatureEntitlements))]
		[ReadOnly(true)]
		public OptionsLevel OptionLevel
		{
			get { return optionLevel; }
		}

		private void setOptionLevel(OptionsLevel value)
		{
			optionLevel = value;
		}

		[LocalizableCategory("Feature Entitlements", typeof(FeatureEntitlements))]
		[LocalizableDescription("Chart.Description", typeof(FeatureEntitlements))]
		[ReadOnly(true)]
		public bool Chart
		{
			// Derived rather than stored: true if any of intraday, daily or tick is set. For
			// example, fb with only OPT_TICK (0x40) gives Chart true.
			get { return intraday || daily || tick; }
		}

		[LocalizableCategory("Feature Entitlements", typeof(FeatureEntitlements))]
		[LocalizableDescription("Intraday.Description", typeof(FeatureEntitlements))]
		[ReadOnly(true)]
		public bool Intraday
		{
			get { return intraday; }
		}

		private void setIntraday(bool value)
		{
			intraday = value;
		}

		[LocalizableCategory("Feature Entitlements", typeof(FeatureEntitlements))]
		[LocalizableDescription("Daily.Description", typeof(FeatureEntitlements))]
		[ReadOnly(true)]
		public bool Daily
		{
			get { return daily; }
		}

		private void setDaily(bool value)
		{
			daily = value;
		}

		[LocalizableCategory("Feature Entitlements", typeof(FeatureEntitlements))]
		[LocalizableDescription("Tick.Description", typeof(FeatureEntitlements))]
		[ReadOnly(true)]
		public bool Tick
		{
			get { return tick; }
		}

		private void setTick(bool value)
		{
			tick = value;
		}

		[LocalizableCategory("Feature Entitlements", typeof(FeatureEntitlements))]
		[LocalizableDescription("MarketProfile.Description", typeof(FeatureEntitlements))]
		public MarketProfileLevel MarketProfile
		{
			get { return marketProfile; }
		}

		private void setMarketProfile(MarketProfileLevel value)
		{
			marketProfile = value;
		}

		[LocalizableCategory("Feature Entitlements", typeof(FeatureEntitlements))]
		[LocalizableDescription("Mesa.Description", typeof(FeatureEntitlements))]
		[ReadOnly(true)]
		public bool Mesa
		{
			get { return mesa; }
		}

		private void setMesa(bool value)
		{
			mesa = value;
		}
        [LocalizableCategory("Feature Entitlements", typeof(FeatureEntitlements))]
        [LocalizableDescription("DemarkSeq.Description", typeof(FeatureEntitlements))]
        [ReadOnly(true)]
        public bool DemarkSeq
        {
            get { return demarkSeq; }
        }
        private void setDemarkSeq(bool value)
        {
            demarkSeq = value;
        }
        [LocalizableCategory("Feature Entitlements", typeof(FeatureEntitlements))]
        [LocalizableDescription("DemarkTDLine.Description", typeof(FeatureEntitlements))]
        [ReadOnly(true)]
        public bool DemarkTDLine
        {
            get { return demarkTDLine; }
        }
        private void setDemarkTDLine(bool value)
        {
            demarkTDLine = value;
        }
        [LocalizableCategory("Feature Entitlements", typeof(FeatureEntitlements))]
        [LocalizableDescription("DemarkOther.Description", typeof(FeatureEntitlements))]
        [ReadOnly(true)]
        public bool DemarkOther
        {
            get { return demarkOther; }
        }
        private void setDemarkOther(bool value)
        {
            demarkOther = value;
        }

        [LocalizableCategory("Feature Entitlements", typeof(FeatureEntitlements))]
        [LocalizableDescription("EditData.Description", typeof(FeatureEntitlements))]
        [ReadOnly(true)]
        public bool EditData
        {
            get { return editData; }
        }

        private void setEditData(bool value)
        {
            editData = value;
        }

        [LocalizableCategory("Feature Entitlements", typeof(FeatureEntitlements))]
        [LocalizableDescription("Kase.Description", typeof(FeatureEntitlements))]
        [ReadOnly(true)]
        public KaseLevel Kase
        {
            get { return kase; }
        }

        private void setKase(KaseLevel value)
        {
			kase = value;
        }

        public override string ToString()
		{
			return "";
		}

        //implementation
        private int extraVideoCount;
        /// <summary>
        /// Backing fields, written only through the private setters during construction.
        /// </summary>
        private OptionsLevel optionLevel;
        private bool intraday;
        private bool daily;
        private bool tick;
        private MarketProfileLevel marketProfile;
        private bool mesa;
        private bool demarkSeq;
        private bool demarkTDLine;
        private bool demarkOther;
        private bool editData;
        private KaseLevel kase;
	}
}
