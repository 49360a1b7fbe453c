/*
 * Builds, once per process, the catalogue of ribbon commands that let a user add a chart study.
 * The static constructor calls one of four factory methods for every study type. Each call reads
 * localized label and tooltip text from resources, then registers the command in a full list and
 * in two lookups, one by short key and one by study type. Overlays, signals and indicators also go
 * into per-category lists sorted by label, while the primitive and popular-indicator lists are
 * filled by hand at the end of the constructor. Public properties expose these collections,
 * CreateStudy and GetID translate between keys and study types, and AddRecentCommand keeps a
 * bounded list of recently used commands.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SelreVel.ApplicationModel;
using SelreVel.Ribbon;
using SelreVel.Studies.Properties;
using SelreVel.Logging;
using System.Resources;
using System.Windows.Input;

namespace SelreVel.Studies
{	
	/// <summary>
	/// Every member is static, so the explicit static constructor runs before the first access to
	/// any field, property or method, and all callers share one set of commands and lists.
	/// </summary>
	public class StudyCommands
	{
		/// <summary>
		/// Logger for this class's type; the three category factories use it only to report a
		/// command whose label came out null.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		
		#region Fields
		//primitives
		public static RibbonCommand BarChart;
		public static RibbonCommand Candlesticks;
		public static RibbonCommand LineChart;
		public static RibbonCommand PointAndFigure;		
		public static RibbonCommand TicChart;		
				
		/// <summary>
		/// HeikinAshi, Renko, Kagi and LineBreak are built with the plain CommandFactory, so none
		/// of them enters a category list when created. The constructor later adds HeikinAshi alone
		/// to the primitives list, which leaves the other three reachable only through AllCommands,
		/// Commands and CommandsByType.
		/// </summary>
		public static RibbonCommand HeikinAshi;
		public static RibbonCommand Renko;
		public static RibbonCommand Kagi;
		public static RibbonCommand LineBreak;
		
		
		/// <summary>
		/// TimeAndSales is likewise registered in the full list and both lookups, under key TNS,
		/// but in no category list.
		/// </summary>
		public static RibbonCommand TimeAndSales;
		
		//overlays
		public static RibbonCommand AutoFibonacciRetracement;
		/// <summary>
		/// Overlay commands, beginning with AutoFibonacciRetracement above; each one is made by
		/// OverlayFactory, so it also lands in the overlay list sorted by label.
		/// </summary>
		public static RibbonCommand BollingerBands;
		public static RibbonCommand BomarBands;
		public static RibbonCommand Donchian;
		public static RibbonCommand HullMovingAverage;
		public static RibbonCommand IchimokuClouds;
		public static RibbonCommand KeltnerChannels;
		public static RibbonCommand Level;
		public static RibbonCommand LinearIntercept;
		public static RibbonCommand LinearRegression;
		public static RibbonCommand MovingAverage;
		public static RibbonCommand MovingAverageEnvelope;
		public static RibbonCommand MovingAverageCrossOver;
		public static RibbonCommand MovingAverageHeikinAshi;
		public static RibbonCommand Parabolic;
		public static RibbonCommand PivotPoints;
		public static RibbonCommand ProjectionBands;
		public static RibbonCommand RainbowBands;
		public static RibbonCommand SuperTrend;
		public static RibbonCommand TamChannels;
		public static RibbonCommand TamArms;
		public static RibbonCommand TimeSeriesForecast;
		public static RibbonCommand TironeLevels;
		public static RibbonCommand TripleMovingAverage;
		public static RibbonCommand VolatilitySystem;
		public static RibbonCommand VolumeProfile;
		public static RibbonCommand VolumeProfileRange;
		public static RibbonCommand WeightedClose;
		public static RibbonCommand XrayCandles;
		public static RibbonCommand ZigZag;
		

		//signals
		public static RibbonCommand MacdCross;
		/// <summary>
		/// Signal commands, beginning with MacdCross above; each one is made by SignalFactory and
		/// also lands in the signal list sorted by label.
		/// </summary>
		public static RibbonCommand MovingAverageCross;
		public static RibbonCommand PriceCross;		
		public static RibbonCommand MoneyFlowIndexSignal;
		public static RibbonCommand RelativeVolatilityIndexSignal;
		public static RibbonCommand WilliamsPercentRSignal;
		public static RibbonCommand IchimokuCloudsSignal;
		public static RibbonCommand RmiSignal;
		public static RibbonCommand GapSignal;
		public static RibbonCommand RsiAndMavCrossSignal;
		public static RibbonCommand FastStochasticSignal;
		public static RibbonCommand DirectionalIndicatorSignal;
		public static RibbonCommand LinearRegressionSignalr;
		public static RibbonCommand ParabolicSignal;
		public static RibbonCommand RsiOverlay;
		public static RibbonCommand StochasticCross;
		public static RibbonCommand CandleSignal;
		public static RibbonCommand IdeaTradeNodeSignal;
		public static RibbonCommand FisherTransformSignal;
		
		//indicators     
		public static RibbonCommand Acceleration;
		/// <summary>
		/// Indicator commands, beginning with Acceleration above; each one is made by
		/// IndicatorFactory and also lands in the indicator list sorted by label.
		/// </summary>
		public static RibbonCommand BuySellVolume;
		public static RibbonCommand AccumDistOscillator;
		public static RibbonCommand AccumulationDistribution;
		public static RibbonCommand AccumulationSwingIndex;
		public static RibbonCommand Aroon;
		public static RibbonCommand AroonOscillator;
		public static RibbonCommand AverageBalanceVolume;
		public static RibbonCommand AverageDirectionalIndex;
		public static RibbonCommand AverageDirectionalMovementRating;
		public static RibbonCommand AverageTrueRange;
		public static RibbonCommand BalanceOfMarketPower;
		public static RibbonCommand BearPower;
		public static RibbonCommand BollingerBandWidth;
		public static RibbonCommand BullPower;
		public static RibbonCommand ChaikinMoneyFlow;
		public static RibbonCommand ChaikinOscillator;
		public static RibbonCommand ChaikinVolatility;
		public static RibbonCommand ChandeMomentumOscillator;
		public static RibbonCommand CommodityChannelIndex;
		public static RibbonCommand CommodityChannelIndexAverage;
		public static RibbonCommand CommoditySelectionIndex;
		public static RibbonCommand CumulativeVolume;
		public static RibbonCommand CutlersRSI;
		public static RibbonCommand DetrendPriceOscillator;
		public static RibbonCommand DirectionalIndicator;
		public static RibbonCommand DirectionalOscillator;
		public static RibbonCommand DynamicMomentumIndex;
		public static RibbonCommand EaseOfMovement;
		public static RibbonCommand FisherTransform;
		public static RibbonCommand ForecastOscillator;
		public static RibbonCommand HerrickPayoffIndex;
		public static RibbonCommand HiLoOscillator;
		public static RibbonCommand HistoricalVolatility;
		public static RibbonCommand IntradayMomentumIndex;
		public static RibbonCommand KlingerVolumeOscillator;
		public static RibbonCommand LinearSlope;
		public static RibbonCommand Macd;
		public static RibbonCommand Macdc;
		public static RibbonCommand MacdOscillator;
		public static RibbonCommand MarketFacilitationIndex;
		public static RibbonCommand MassIndex;
		public static RibbonCommand Momentum;
		public static RibbonCommand MoneyFlowIndex;
		public static RibbonCommand MovingAverageMomentum;
		public static RibbonCommand MovingAverageOscillator;
		public static RibbonCommand NegativeVolumeIndex;
		public static RibbonCommand OnBalanceVolume;
		public static RibbonCommand RelativeStrengthCompare;
		/// <summary>
		/// The fundamental and fund-flow commands are ordinary indicators here; nothing in this
		/// class handles them differently from the others.
		/// </summary>
		public static RibbonCommand FundamentalPE;
		public static RibbonCommand FundamentalPBV;
		public static RibbonCommand FundamentalYLD;
		public static RibbonCommand FundamentalMCAP;
		public static RibbonCommand FundamentalNN;
		public static RibbonCommand FundamentalNNV;
		public static RibbonCommand GainersLosers;
		public static RibbonCommand FundFlowForeign;
		public static RibbonCommand FundFlowInstitution;
		public static RibbonCommand FundFlowProprietary;
		public static RibbonCommand FundFlowIndividual;
		public static RibbonCommand FundFlowForeignTFEX;
		public static RibbonCommand FundFlowInstitutionTFEX;
		public static RibbonCommand FundFlowIndividualTFEX;
		public static RibbonCommand SumPreviousVolume;
		public static RibbonCommand HighestLowest;
		public static RibbonCommand OpenInterest;
		public static RibbonCommand AdxAndDirectionalIndicator;
		public static RibbonCommand MacdAndMacdOscillator;
		public static RibbonCommand DirectionalMovementPositiveIndex;
		public static RibbonCommand DirectionalMovementNagativeIndex;
		public static RibbonCommand AdvancedDeclinedLine;
		public static RibbonCommand DX;
		public static RibbonCommand PercentB;
		public static RibbonCommand PercentR;
		public static RibbonCommand PolarizedFractalEfficiency;
		public static RibbonCommand PositiveVolumeIndex;
		public static RibbonCommand PriceRateOfChange;
		public static RibbonCommand PriceVolumeTrendIndex;
		public static RibbonCommand ProjectionOscillator;
		public static RibbonCommand QStick;
		public static RibbonCommand RainbowOscillator;
		public static RibbonCommand RandomWalkIndex;
		public static RibbonCommand RangeIndicator;
		public static RibbonCommand RelativeMomentumIndex;
		public static RibbonCommand RelativeStrengthIndex;
		public static RibbonCommand RelativeVolatilityIndex;
		public static RibbonCommand RelativeVolume;
		public static RibbonCommand RSquared;
		public static RibbonCommand Spread;
		public static RibbonCommand StandardError;
		public static RibbonCommand FastStochastic;
		public static RibbonCommand ModifiedStochastic;
		public static RibbonCommand StochasticMomentumIndex;
		public static RibbonCommand StochasticRsi;
		public static RibbonCommand SlowStochastic;
		public static RibbonCommand SwingIndex;
		public static RibbonCommand TamSigoM;
		public static RibbonCommand TradeVolumeIndex;
		public static RibbonCommand UlcerIndex;
		public static RibbonCommand UltimateOscillator;
		public static RibbonCommand VariableAccumDist;
		public static RibbonCommand VerticalHorizontalFilter;
		public static RibbonCommand Volume;
		public static RibbonCommand VolumeAccumOsc;
		public static RibbonCommand VolumeAndMovingAverage;
		public static RibbonCommand VolumeOscillator;
		public static RibbonCommand VolumeRateOfChange;
		public static RibbonCommand VolumeWeightedMovingAverage;

		/// <summary>
		/// Every command in creation order, one entry per factory call, whether or not it also
		/// belongs to a category list; AllCommands hands out this instance.
		/// </summary>
		private static Collection<RibbonCommand> commands = new Collection<RibbonCommand>();
		/// <summary>
		/// Indicators keyed by label title, so the list and its Values view stay sorted by label
		/// and not by creation order. A second command with an equal label makes Add throw.
		/// </summary>
		private static SortedList<string, RibbonCommand> indicators = new SortedList<string, RibbonCommand>();
		/// <summary>
		/// Overlays keyed by label title, with the same sorting and the same rule against duplicate
		/// labels as the indicator list.
		/// </summary>
		private static SortedList<string, RibbonCommand> overlays = new SortedList<string, RibbonCommand>();
		/// <summary>
		/// Signals keyed by label title, sorted and unique in the same way.
		/// </summary>
		private static SortedList<string, RibbonCommand> signals = new SortedList<string, RibbonCommand>();
		/// <summary>
		/// Chart-type commands keyed by label title; unlike the three lists above, this one is
		/// filled explicitly at the end of the static constructor.
		/// </summary>
		private static SortedList<string, RibbonCommand> primitives = new SortedList<string, RibbonCommand>();
		/// <summary>
		/// A hand-picked subset of the indicators, keyed by the same labels; those commands stay in
		/// the indicator list as well.
		/// </summary>
		private static SortedList<string, RibbonCommand> popularIndicators = new SortedList<string, RibbonCommand>();
		/// <summary>
		/// Recently used commands, oldest first; AddRecentCommand keeps it to at most ten entries.
		/// </summary>
		private static ObservableCollection<ICommand> recents = new ObservableCollection<ICommand>();
		/// <summary>
		/// Short key, such as "RSI" or "BB", to command. Keys are compared case-sensitively and
		/// must be unique, or Dictionary.Add throws during registration.
		/// </summary>
		private static Dictionary<string, RibbonCommand> lookupByID = new Dictionary<string, RibbonCommand>();
		/// <summary>
		/// Study type to command; each owner type may be registered once, and a lookup only matches
		/// the exact registered type.
		/// </summary>
		private static Dictionary<Type, RibbonCommand> lookupByType = new Dictionary<Type, RibbonCommand>();
		
		/// <summary>
		/// Runs after the static field initializers above, so the collections and the logger
		/// already exist when the factories add to them. All factory calls must finish before the
		/// primitives and popular-indicator lists are filled, because those Adds read LabelTitle
		/// from the created commands. Any Add that meets a duplicate key throws, which fails type
		/// initialization and makes the whole class unusable.
		/// </summary>
		static StudyCommands()
		{
			//primitives
			BarChart = CommandFactory("BarChart", typeof(Studies.BarStudy), "BAR");
			Candlesticks = CommandFactory("Candlesticks", typeof(Studies.CandleStudy), "CANDLE");
			LineChart = CommandFactory("LineChart", typeof(Studies.LineStudy), "LINE");			
			PointAndFigure = CommandFactory("PointAndFigure", typeof(Studies.PointAndFigureStudy), "P&F");			
			TicChart = CommandFactory("TicChart", typeof(Studies.TicStudy), "TIC");
						
			HeikinAshi = CommandFactory("HeikinAshi", typeof(Studies.HeikinAshiStudy), "HA");
			Renko = CommandFactory("Renko", typeof(Studies.RenkoStudy), "RENKO");
			Kagi = CommandFactory("Kagi", typeof(Studies.KagiStudy), "KAGI");
			LineBreak = CommandFactory("LineBreak", typeof(Studies.LineBreakStudy), "LINEBREAK");


			// Registered under key TNS, but added to no category list, here or below.
			TimeAndSales = CommandFactory("TimeAndSales", typeof(Studies.TimeAndSales), "TNS");
			
			//overlays
			AutoFibonacciRetracement = OverlayFactory("AutoFibonacciRetracement", typeof(Studies.AutoFibonacciRetracement), "FIB");
			// OverlayFactory works like CommandFactory and also files the command by label. For
			// example, this one gets key "BB", and its label is the resource string named
			// "BollingerBands", or "BollingerBands" itself if that string is missing.
			BollingerBands = OverlayFactory("BollingerBands", typeof(Studies.BollingerBands), "BB");
			BomarBands = OverlayFactory("BomarBands", typeof(Studies.BomarBands), "BOMAR");
			Donchian = OverlayFactory("Donchian", typeof(Studies.DonchianChannels), "DONCHIAN");
			HullMovingAverage = OverlayFactory("HullMovingAverage", typeof(Studies.HullMovingAverage), "HMA");
			IchimokuClouds = OverlayFactory("IchimokuClouds", typeof(Studies.IchimokuClouds), "ICH");
			KeltnerChannels = OverlayFactory("KeltnerChannels", typeof(Studies.KeltnerChannels), "KELTNER");
			Level = OverlayFactory("Level", typeof(Studies.Level), "LEVEL");
			LinearIntercept = OverlayFactory("LinearIntercept", typeof(Studies.LinearRegressionIntercept), "LI");
			LinearRegression = OverlayFactory("LinearRegression", typeof(Studies.LinearRegression), "LR");
			MovingAverage = OverlayFactory("MovingAverage", typeof(Studies.MovingAverage), "MAV");
			MovingAverageEnvelope = OverlayFactory("MovingAverageEnvelope", typeof(Studies.MovingAverageEnvelope), "ENV");
			MovingAverageCrossOver = OverlayFactory("MovingAverageCrossOver", typeof(Studies.MovingAverageCrossOver), "MAVCO");
			MovingAverageHeikinAshi = OverlayFactory("MovingAverageHeikinAshi", typeof(Studies.MovingAverageHeikinAshi), "MAVHA");
			Parabolic = OverlayFactory("Parabolic", typeof(Studies.Parabolic), "PARAB");
			PivotPoints = OverlayFactory("PivotPoints", typeof(Studies.PivotPoints), "PIVOT");
			ProjectionBands = OverlayFactory("ProjectionBands", typeof(Studies.ProjectionBands), "PJB");
			RainbowBands = OverlayFactory("RainbowBands", typeof(Studies.RainbowBands), "RBB");
			SuperTrend = OverlayFactory("SuperTrend", typeof(Studies.SuperTrend), "SUPERTREND");
			TamChannels = OverlayFactory("TamChannels", typeof(Studies.TimeAndMoneyChannels), "TAMCHAN");
			TamArms = OverlayFactory("TamArms", typeof(Studies.TimeAndMoneyArms), "TARM");
			TimeSeriesForecast = OverlayFactory("TimeSeriesForecast", typeof(Studies.TimeSeriesForecast), "TSF");
			TironeLevels = OverlayFactory("TironeLevels", typeof(Studies.TironeLevels), "TRL");
			TripleMovingAverage = OverlayFactory("TripleMovingAverage", typeof(Studies.TripleMovingAverage), "TMAV");
			VolatilitySystem = OverlayFactory("VolatilitySystem", typeof(Studies.VolatilitySystem), "VLS");
			VolumeProfile = OverlayFactory("VolumeProfile", typeof(Studies.VolumeProfile), "VP");
			VolumeProfileRange = OverlayFactory("VolumeProfileRange", typeof(Studies.VolumeProfileRange), "VPR");
			WeightedClose = OverlayFactory("WeightedClose", typeof(Studies.WeightedClose), "WCI");
			XrayCandles = OverlayFactory("XrayCandles", typeof(Studies.XrayCandles), "XRAY");
			ZigZag = OverlayFactory("ZigZag", typeof(Studies.ZigZag), "ZZ");
			
			//signals
			MacdCross = SignalFactory("MacdCross", typeof(Studies.MacdCross), "SIMACD");
			// From here to FisherTransformSignal, SignalFactory adds each command to the signal
			// list as well as to the lookups.
			MovingAverageCross = SignalFactory("MovingAverageCross", typeof(Studies.MovingAverageCross), "SIMAV");
			PriceCross = SignalFactory("PriceCross", typeof(Studies.PriceCross), "SIPMA");			
			MoneyFlowIndexSignal = SignalFactory("MoneyFlowIndexSignal", typeof(Studies.MoneyFlowIndexSignal), "SIMFI");
			RelativeVolatilityIndexSignal = SignalFactory("RelativeVolatilityIndexSignal", typeof(Studies.RelativeVolatilityIndexSignal), "SIRVI");
			WilliamsPercentRSignal = SignalFactory("WilliamsPercentRSignal", typeof(Studies.WilliamsPercentRSignal), "SIPCTR");
			IchimokuCloudsSignal = SignalFactory("IchimokuCloudsSignal", typeof(Studies.IchimokuCloudsSignal), "SIICHI");
			RmiSignal = SignalFactory("RmiSignal", typeof(Studies.RmiSignal), "SIRMI");
			GapSignal = SignalFactory("GapSignal", typeof(Studies.GapSignal), "SIGAP");
			// The name passed in is RsiAndMavSignal, not the field name, so this command's label
			// and tooltip resources are read under that name; its key is SIRSIMA.
			RsiAndMavCrossSignal = SignalFactory("RsiAndMavSignal", typeof(Studies.RsiAndMavSignal), "SIRSIMA");
			FastStochasticSignal = SignalFactory("FastStochasticSignal", typeof(Studies.FastStochasticSignal), "SIFSTO");
			DirectionalIndicatorSignal = SignalFactory("DirectionalIndicatorSignal", typeof(Studies.DirectionalIndicatorSignal), "SIDI");
			// Resources for this command are read under the name LinearRegressionSignal, while the
			// field keeps its own spelling; its key is SILR.
			LinearRegressionSignalr = SignalFactory("LinearRegressionSignal", typeof(Studies.LinearRegressionSignal), "SILR"); 
			ParabolicSignal = SignalFactory("ParabolicSignal", typeof(Studies.ParabolicSignal), "SIPARAB"); 
			RsiOverlay = SignalFactory("RsiOverlay", typeof(Studies.RsiOverlay), "SIRSI");
			StochasticCross = SignalFactory("StochasticCross", typeof(Studies.StochasticCross), "SISSTO");
			CandleSignal = SignalFactory("CandleSignal", typeof(Studies.CandleSignal), "SICP");
			IdeaTradeNodeSignal = SignalFactory("IdeaTradeNodeSignal", typeof(Studies.IdeaTradeNodeSignal), "SIIT");
			FisherTransformSignal = SignalFactory("FisherTransformSignal", typeof(Studies.FisherTransformSignal), "SIFI");

			//indicators
			Acceleration = IndicatorFactory("Acceleration", typeof(Studies.Acceleration), "ACCEL");
			// From here to VolumeWeightedMovingAverage, IndicatorFactory adds each command to the
			// indicator list as well as to the lookups.
			BuySellVolume = IndicatorFactory("BuySellVolume", typeof(Studies.BuySellVolume), "BSVOL");
			AccumDistOscillator = IndicatorFactory("AccumDistOscillator", typeof(Studies.AccumulationDistributionOscillator), "ADO");
			AccumulationDistribution = IndicatorFactory("AccumDistribution", typeof(Studies.AccumulationDistribution), "ACD");
			AccumulationSwingIndex = IndicatorFactory("AccumulationSwingIndex", typeof(Studies.AccumulationSwingIndex), "ASI");
			Aroon = IndicatorFactory("Aroon", typeof(Studies.Aroon), "AROON");
			AroonOscillator = IndicatorFactory("AroonOscillator", typeof(Studies.AroonOscillator), "AROONOSC");
			AverageBalanceVolume = IndicatorFactory("AverageBalanceVolume", typeof(Studies.AverageBalanceVolume), "ABV");
			AverageDirectionalIndex = IndicatorFactory("AverageDirectionalIndex", typeof(Studies.AverageDirectionalMovementIndex), "ADX");
			AverageDirectionalMovementRating = IndicatorFactory("AverageDirectionalMovementRating", typeof(Studies.AverageDirectionalMovementRating), "ADM");
			AverageTrueRange = IndicatorFactory("AverageTrueRange", typeof(Studies.AverageTrueRange), "ATR");
			BalanceOfMarketPower = IndicatorFactory("BalanceOfMarketPower", typeof(Studies.BalanceOfMarketPower), "BMP");
			BearPower = IndicatorFactory("BearPower", typeof(Studies.BearPower), "BEAR");	
			BollingerBandWidth = IndicatorFactory("BollingerBandWidth", typeof(Studies.BollingerBandWidth), "BBW");			
			BullPower = IndicatorFactory("BullPower", typeof(Studies.BullPower), "BULL");
			ChaikinMoneyFlow = IndicatorFactory("ChaikinMoneyFlow", typeof(Studies.ChaikinMoneyFlow), "CMF");
			ChaikinOscillator = IndicatorFactory("ChaikinOscillator", typeof(Studies.ChaikinOscillator), "CHO");
			ChaikinVolatility = IndicatorFactory("ChaikinVolatility", typeof(Studies.ChaikinVolatility), "CHV");
			ChandeMomentumOscillator = IndicatorFactory("ChandeMomentumOscillator", typeof(Studies.ChandeMomentumOscillator), "CMO");
			CommodityChannelIndex = IndicatorFactory("CommodityChannelIndex", typeof(Studies.CommodityChannelIndex), "CCI");
			CommodityChannelIndexAverage = IndicatorFactory("CommodityChannelIndexAverage", typeof(Studies.CommodityChannelIndexAverage), "CCIAVG");
			CommoditySelectionIndex = IndicatorFactory("CommoditySelectionIndex", typeof(Studies.CommoditySelectionIndex), "CSI");
			CumulativeVolume = IndicatorFactory("CumulativeVolume", typeof(Studies.CumulativeVolume), "CVL");	
			CutlersRSI = IndicatorFactory("CutlersRSI", typeof(Studies.CutlersRsi), "CRSI");
			DetrendPriceOscillator = IndicatorFactory("DetrendPriceOscillator", typeof(Studies.DetrendedPriceOscillator), "DPO");
			DirectionalIndicator = IndicatorFactory("DirectionalIndicator", typeof(Studies.DirectionalMovementIndex), "DI");
			DirectionalOscillator = IndicatorFactory("DirectionalOscillator", typeof(Studies.DirectionalMovementOscillator), "DIO");
			DynamicMomentumIndex = IndicatorFactory("DynamicMomentumIndex", typeof(Studies.DynamicMomentumIndex), "DM");
			EaseOfMovement = IndicatorFactory("EaseOfMovement", typeof(Studies.EaseOfMovement), "EOM");
			FisherTransform = IndicatorFactory("FisherTransform", typeof(Studies.FisherTransform), "FISHER");
			ForecastOscillator = IndicatorFactory("ForecastOscillator", typeof(Studies.ForecastOscillator), "FO");
			HerrickPayoffIndex = IndicatorFactory("HerrickPayoffIndex", typeof(Studies.HerrickPayoffIndex), "HPI");
			HiLoOscillator = IndicatorFactory("HiLoOscillator", typeof(Studies.HighLowOscillator), "HLO");
			HistoricalVolatility = IndicatorFactory("HistoricalVolatility", typeof(Studies.HistoricalVolatility), "HVOL");
			IntradayMomentumIndex = IndicatorFactory("IntradayMomentumIndex", typeof(Studies.IntradayMomentumIndex), "IMI");
			KlingerVolumeOscillator = IndicatorFactory("KlingerVolumeOscillator", typeof(Studies.KlingerVolumeOscillator), "KVO");
			LinearSlope = IndicatorFactory("LinearSlope", typeof(Studies.LinearRegressionSlope), "LSLOPE");
			Macd = IndicatorFactory("Macd", typeof(Studies.Macd), "MACD");
			Macdc = IndicatorFactory("Macdc", typeof(Studies.Macdc), "MACDC");
			MacdOscillator = IndicatorFactory("MacdOscillator", typeof(Studies.MacdOscillator), "MACDO");	
			MarketFacilitationIndex = IndicatorFactory("MarketFacilitationIndex", typeof(Studies.MarketFacilitationIndex), "MKTF");
			MassIndex = IndicatorFactory("MassIndex", typeof(Studies.MassIndex), "MI");
			Momentum = IndicatorFactory("Momentum", typeof(Studies.Momentum), "MOM");
			MoneyFlowIndex = IndicatorFactory("MoneyFlowIndex", typeof(Studies.MoneyFlowIndex), "MFI");
			MovingAverageMomentum = IndicatorFactory("MovingAverageMomentum", typeof(Studies.MovingAverageMomentum), "MAVMOM");
			MovingAverageOscillator = IndicatorFactory("MovingAverageOscillator", typeof(Studies.MovingAverageOscillator), "MAO");
			NegativeVolumeIndex = IndicatorFactory("NegativeVolumeIndex", typeof(Studies.NegativeVolumeIndex), "NVI");
			OnBalanceVolume = IndicatorFactory("OnBalanceVolume", typeof(Studies.OnBalanceVolume), "OBV");
			RelativeStrengthCompare = IndicatorFactory("RelativeStrengthCompare", typeof(Studies.RelativeStrengthCompare), "RS");
			FundamentalPE = IndicatorFactory("FundamentalPE", typeof(Studies.FundamentalPE), "PE");
			FundamentalPBV = IndicatorFactory("FundamentalPBV", typeof(Studies.FundamentalPBV), "PBV");
			FundamentalYLD = IndicatorFactory("FundamentalYLD", typeof(Studies.FundamentalYLD), "YLD");
			FundamentalMCAP = IndicatorFactory("FundamentalMCAP", typeof(Studies.FundamentalMCAP), "MCAP");
			FundamentalNN = IndicatorFactory("FundamentalNN", typeof(Studies.FundamentalNN), "NN");
			FundamentalNNV = IndicatorFactory("FundamentalNNV", typeof(Studies.FundamentalNNV), "NNV");
			GainersLosers = IndicatorFactory("GainersLosers", typeof(Studies.GainersLosers), "GL");
			FundFlowForeign = IndicatorFactory("FundFlowForeign", typeof(Studies.FundFlowForeign), "SETF");
			FundFlowInstitution = IndicatorFactory("FundFlowInstitution", typeof(Studies.FundFlowInstitution), "SETI");
			FundFlowProprietary = IndicatorFactory("FundFlowProprietary", typeof(Studies.FundFlowProprietary), "SETP");
			FundFlowIndividual = IndicatorFactory("FundFlowIndividual", typeof(Studies.FundFlowIndividual), "SETC");
			FundFlowForeignTFEX = IndicatorFactory("FundFlowForeignTFEX", typeof(Studies.FundFlowForeignTFEX), "S50F");
			FundFlowInstitutionTFEX = IndicatorFactory("FundFlowInstitutionTFEX", typeof(Studies.FundFlowInstitutionTFEX), "S50I");
			FundFlowIndividualTFEX = IndicatorFactory("FundFlowIndividualTFEX", typeof(Studies.FundFlowIndividualTFEX), "S50C");
			SumPreviousVolume = IndicatorFactory("SumPreviousVolume", typeof(Studies.SumPreviousVolume), "SUMPVOL");
			HighestLowest = IndicatorFactory("HighestLowest", typeof(Studies.HighestLowest), "HHLL");
			// Label resources for this command are read under the name ValueOpenInterest, its key
			// is OPINT, and its menu label comes from the OpenInterestStudy type name.
			OpenInterest = IndicatorFactory("ValueOpenInterest", typeof(Studies.OpenInterestStudy), "OPINT");
			AdxAndDirectionalIndicator = IndicatorFactory("AdxAndDirectionalIndicator", typeof(Studies.AdxAndDirectionalIndicator), "ADXDI");			
			MacdAndMacdOscillator = IndicatorFactory("MacdAndMacdOscillator", typeof(Studies.MacdAndMacdOscillator), "MACDNO");
			DirectionalMovementPositiveIndex = IndicatorFactory("DirectionalMovementPositiveIndex", typeof(Studies.DirectionalMovementPositiveIndex), "DIP");
			DirectionalMovementNagativeIndex = IndicatorFactory("DirectionalMovementNagativeIndex", typeof(Studies.DirectionalMovementNagativeIndex), "DIN");
			AdvancedDeclinedLine = IndicatorFactory("AdvancedDeclinedLine", typeof(Studies.AdvancedDeclinedLine), "ADL");
			DX = IndicatorFactory("DX", typeof(Studies.DX), "DX");
			PercentB = IndicatorFactory("PercentB", typeof(Studies.BollingerPercentB), "PCTB");			
			PercentR = IndicatorFactory("PercentR", typeof(Studies.WilliamsPercentRange), "PCTR");
			PolarizedFractalEfficiency = IndicatorFactory("PolarizedFractalEfficiency", typeof(Studies.PolarizedFractalEfficiency), "PFE");
			PositiveVolumeIndex = IndicatorFactory("PositiveVolumeIndex", typeof(Studies.PositiveVolumeIndex), "PVI");
			PriceRateOfChange = IndicatorFactory("PriceRateOfChange", typeof(Studies.PriceRateOfChange), "PRC");
			PriceVolumeTrendIndex = IndicatorFactory("PriceVolumeTrendIndex", typeof(Studies.PriceVolumeTrendIndex), "PVT");
			ProjectionOscillator = IndicatorFactory("ProjectionOscillator", typeof(Studies.ProjectionOscillator), "PRO");	
			QStick = IndicatorFactory("QStick", typeof(Studies.QStick), "QSTICK");	
			RainbowOscillator = IndicatorFactory("RainbowOscillator", typeof(Studies.RainbowOscillator), "RBO");
			RandomWalkIndex = IndicatorFactory("RandomWalkIndex", typeof(Studies.RandomWalkIndex), "RWI");
			RangeIndicator = IndicatorFactory("RangeIndicator", typeof(Studies.RangeIndicator), "RI");
			RelativeMomentumIndex = IndicatorFactory("RelativeMomentumIndex", typeof(Studies.RelativeMomentumIndex), "RMI");
			RelativeStrengthIndex = IndicatorFactory("RelativeStrengthIndex", typeof(Studies.RelativeStrengthIndex), "RSI");
			RelativeVolatilityIndex = IndicatorFactory("RelativeVolatilityIndex", typeof(Studies.RelativeVolatilityIndex), "RVI");			
			RelativeVolume = IndicatorFactory("RelativeVolume", typeof(Studies.RelativeVolume), "RVOL");
			RSquared = IndicatorFactory("RSquared", typeof(Studies.RSquared), "RSQ");
			Spread = IndicatorFactory("Spread", typeof(Studies.Spread), "SPRD");
			StandardError = IndicatorFactory("StandardError", typeof(Studies.StandardError), "STDERR");
			FastStochastic = IndicatorFactory("FastStochastic", typeof(Studies.FastStochastic), "FSTOCH");
			ModifiedStochastic = IndicatorFactory("ModifiedStochastic", typeof(Studies.ModifiedStochastic), "MSTOCH");
			StochasticMomentumIndex = IndicatorFactory("StochasticMomentumIndex", typeof(Studies.StochasticMomentumIndex), "SMI");
			StochasticRsi = IndicatorFactory("StochasticRsi", typeof(Studies.StochasticRsi), "SRSI");
			SlowStochastic = IndicatorFactory("SlowStochastic", typeof(Studies.SlowStochastic), "SSTOCH");			
			SwingIndex = IndicatorFactory("SwingIndex", typeof(Studies.SwingIndex), "SWI");
			TamSigoM = IndicatorFactory("TamSigoM", typeof(Studies.TimeAndMoneyVolatility), "TSM");
			TradeVolumeIndex = IndicatorFactory("TradeVolumeIndex", typeof(Studies.TradeVolumeIndex), "TVI");
			UlcerIndex = IndicatorFactory("UlcerIndex", typeof(Studies.UlcerIndex), "UI");
			UltimateOscillator = IndicatorFactory("UltimateOscillator", typeof(Studies.UltimateOscillator), "UO");
			VariableAccumDist = IndicatorFactory("VariableAccumDist", typeof(Studies.VariableAccumulationDistribution), "VAD");
			VerticalHorizontalFilter = IndicatorFactory("VerticalHorizontalFilter", typeof(Studies.VerticalHorizontalFilter), "VHF");
			Volume = IndicatorFactory("Volume", typeof(Studies.VolumeStudy), "VOLUME");
			VolumeAccumOsc = IndicatorFactory("VolumeAccumOsc", typeof(Studies.VolumeAccumulationOscillator), "VAO");
			VolumeAndMovingAverage = IndicatorFactory("VolumeAndMovingAverage", typeof(Studies.VolumeAndMovingAverage), "VOLMAV");
			VolumeOscillator = IndicatorFactory("VolumeOscillator", typeof(Studies.VolumeOscillator), "VO");
			VolumeRateOfChange = IndicatorFactory("VolumeRateOfChange", typeof(Studies.VolumeRateOfChange), "VROC");
			VolumeWeightedMovingAverage = IndicatorFactory("VolumeWeightedMovingAverage", typeof(Studies.VolumeWeightedMovingAverage), "VWMA");

			
			// The primitives list is keyed by label, so the order of these Adds does not affect
			// the order PrimitiveCommands returns.
			primitives.Add(BarChart.LabelTitle, BarChart);
			primitives.Add(Candlesticks.LabelTitle, Candlesticks);
			primitives.Add(HeikinAshi.LabelTitle, HeikinAshi);
			primitives.Add(LineChart.LabelTitle, LineChart);			
			primitives.Add(PointAndFigure.LabelTitle, PointAndFigure);
			primitives.Add(TicChart.LabelTitle, TicChart);

			//popular indicators
			popularIndicators.Add(Acceleration.LabelTitle, Acceleration);
			// Twenty indicators that already sit in the indicator list are filed a second time
			// here, under the same label keys, for PopularIndicatorCommands.
			popularIndicators.Add(AccumDistOscillator.LabelTitle, AccumDistOscillator);
			popularIndicators.Add(AverageBalanceVolume.LabelTitle, AverageBalanceVolume);
			popularIndicators.Add(AverageTrueRange.LabelTitle, AverageTrueRange);
			popularIndicators.Add(DirectionalOscillator.LabelTitle, DirectionalOscillator);
			popularIndicators.Add(HistoricalVolatility.LabelTitle, HistoricalVolatility);
			popularIndicators.Add(Volume.LabelTitle, Volume);
			popularIndicators.Add(OnBalanceVolume.LabelTitle, OnBalanceVolume);
			popularIndicators.Add(OpenInterest.LabelTitle, OpenInterest);
			popularIndicators.Add(MovingAverageMomentum.LabelTitle, MovingAverageMomentum);
			popularIndicators.Add(MovingAverageOscillator.LabelTitle, MovingAverageOscillator);
			popularIndicators.Add(RelativeStrengthIndex.LabelTitle, RelativeStrengthIndex);
			popularIndicators.Add(Macd.LabelTitle, Macd);
			popularIndicators.Add(MacdOscillator.LabelTitle, MacdOscillator);
			popularIndicators.Add(FastStochastic.LabelTitle, FastStochastic);
			popularIndicators.Add(ModifiedStochastic.LabelTitle, ModifiedStochastic);
			popularIndicators.Add(SlowStochastic.LabelTitle, SlowStochastic);
			popularIndicators.Add(VariableAccumDist.LabelTitle, VariableAccumDist);
			popularIndicators.Add(VolumeAccumOsc.LabelTitle, VolumeAccumOsc);
			popularIndicators.Add(PercentR.LabelTitle, PercentR);
		}

		/// <summary>
		/// Returns the internal collection itself, in creation order, including commands that are
		/// in no category list; anything a caller adds or removes through it changes this shared
		/// list.
		/// </summary>
		public static ICollection<RibbonCommand> AllCommands
		{
			get { return commands; }
		}

		/// <summary>
		/// SortedList.Values is a read-only IList view ordered by label, so callers cannot add
		/// through it; it reflects the list's current contents.
		/// </summary>
		public static IList<RibbonCommand> PrimitiveCommands
		{
			get { return primitives.Values; }
		}
		
		/// <summary>
		/// Overlay commands ordered by label, as a read-only view of the overlay list.
		/// </summary>
		public static IList<RibbonCommand> OverlayCommands
		{
			get { return overlays.Values; }
		}
		
		/// <summary>
		/// Signal commands ordered by label, as a read-only view of the signal list.
		/// </summary>
		public static IList<RibbonCommand> SignalCommands
		{
			get { return signals.Values; }
		}
		
		/// <summary>
		/// Indicator commands ordered by label, as a read-only view; this includes the popular
		/// ones.
		/// </summary>
		public static IList<RibbonCommand> IndicatorCommands
		{
			get { return indicators.Values; }
		}

		/// <summary>
		/// Returns the same ObservableCollection that AddRecentCommand changes, so anything bound
		/// to it receives its CollectionChanged notifications.
		/// </summary>
		public static ObservableCollection<ICommand> RecentCommands
		{
			get { return recents; }
		}
		
		/// <summary>
		/// The popular subset ordered by label, as a read-only view.
		/// </summary>
		public static IList<RibbonCommand> PopularIndicatorCommands
		{
			get { return popularIndicators.Values; }
		}

		/// <summary>
		/// The key dictionary itself, the same one CreateStudy searches, so entries changed through
		/// it affect that method.
		/// </summary>
		public static IDictionary<string, RibbonCommand> Commands
		{
			get { return lookupByID; }
		}
		
		/// <summary>
		/// The type dictionary itself, the same one GetID searches.
		/// </summary>
		public static IDictionary<Type, RibbonCommand> CommandsByType
		{
			get { return lookupByType; }
		}

		/// <summary>
		/// Appends a command not already present and trims the oldest one once there are more than
		/// ten. A command that is already in the list is neither added again nor moved to the end.
		/// </summary>
		public static void AddRecentCommand(ICommand command)
		{
			// Contains uses the command's equality, so re-running a recent command leaves the list
			// untouched.
			if(!recents.Contains(command))
			{
				recents.Add(command);
				// The cap is checked after each append. With ten entries, adding an eleventh makes
				// the count 11, and RemoveAt(0) drops the oldest, bringing it back to ten.
				if (recents.Count > 10)
				{
					recents.RemoveAt(0);					
				}
			}
		}
		
		/// <summary>
		/// Maps a short key to a study through its command's owner type, for example "RSI" to the
		/// default object that Defaults holds for RelativeStrengthIndex. It returns null when the
		/// key is unknown, including a case mismatch such as "rsi". A null id makes TryGetValue
		/// throw ArgumentNullException.
		/// </summary>
		public static Study CreateStudy(string id)
		{
			RibbonCommand command;
			if (lookupByID.TryGetValue(id, out command))
			{
				// The as cast yields null rather than throwing if the default for that type is not
				// a Study.
				return Defaults.Instance.GetDefault(command.OwnerType) as Study;
			}
			return null;
		}
		
		/// <summary>
		/// Inverse of the key lookup: returns the short key registered for the exact type, such as
		/// "MACD" for Studies.Macd. It returns null for an unregistered type, including a subclass
		/// of a registered one, and a null type makes TryGetValue throw.
		/// </summary>
		public static string GetID(Type type)
		{
			RibbonCommand command;
			if (lookupByType.TryGetValue(type, out command))
			{
				return command.ID;
			}
			return null;
		}
		#endregion
		
		#region Private
		/// <summary>
		/// Cache for AssemblyName, filled on its first read.
		/// </summary>
		private static string  _assemblyName;
		private const string ImagePath = "/Images/";
		
		/// <summary>
		/// Parses the executing assembly's full display name and keeps only the simple name,
		/// computing it once and reusing the cached value afterwards.
		/// </summary>
		private static string AssemblyName
		{
			get
			{
				if (_assemblyName == null)
				{
					_assemblyName = new System.Reflection.AssemblyName(
						Assembly.GetExecutingAssembly().FullName).Name;
				}
				
				return _assemblyName;
			}
		}

		/// <summary>
		/// Cache for ResourceMan; it stays null until the first GetString call, which happens
		/// during the first factory call.
		/// </summary>
		private static ResourceManager resourceMan;
		/// <summary>
		/// Creates the ResourceManager on first use, from the StudyCommands type, so it looks for
		/// resources named after this class in its own assembly.
		/// </summary>
		private static ResourceManager ResourceMan
		{
			get
			{
				if (Object.ReferenceEquals(resourceMan, null))
				{
					resourceMan = new ResourceManager(typeof(StudyCommands));
				}
				return resourceMan;
			}
		}

		/// <summary>
		/// Shorthand for commands whose lookup key equals their name.
		/// </summary>
		private static RibbonCommand CommandFactory(string name, Type ownerType)
		{
			return CommandFactory(name, ownerType, name);
		}


		/// <summary>
		/// Returns the named resource string, or null when the entry is missing or when any
		/// exception is thrown while reading it. Callers treat null as "no text" and choose their
		/// own fallback.
		/// </summary>
		private static string GetString(string name)
		{
			try
			{
				if (!Object.ReferenceEquals(ResourceMan, null))
				{
					return ResourceMan.GetString(name);
				}
			}
			catch(Exception)
			{
			}
			return null;
		}
		
		/// <summary>
		/// Builds one command and registers it everywhere except the category lists, which the
		/// three wrapper factories handle. Text resources follow the pattern name plus suffix, for
		/// example "Macd", "Macd_Description" and "Macd_ToolTipTitle".
		/// </summary>
		private static RibbonCommand CommandFactory(string name, Type ownerType, string key)
		{			
			var command = new RibbonCommand(name, ownerType, key);
			
			// Only the label falls back to the name, so it is never left empty by this method; for
			// example, "Macd" with no resource entry is labelled "Macd".
			command.LabelTitle = GetString(name) ?? name;
			// The description, tooltip and help texts have no fallback and stay null when their
			// resource entries are absent.
			command.LabelDescription = GetString(name + "_Description");
			command.ToolTipTitle = GetString(name + "_ToolTipTitle");
			command.ToolTipDescription = GetString(name + "_ToolTipDescription");
			command.ToolTipFooterTitle = GetString(name + "_ToolTipFooterTitle");
			command.ToolTipFooterDescription = GetString(name + "_ToolTipFooterDescription");
			command.HelpContext = GetString(name + "_HelpContext");
			
			string menutext = null;
			
			// Menu text comes from the project Resources class, keyed by the owner type's short
			// name, such as "RelativeStrengthIndex". This is a different resource source from the
			// one GetString reads.
			try 
			{
				menutext = Resources.ResourceManager.GetString(ownerType.Name);
			}			
			catch {}  
			 
			// Both a missing entry and a swallowed exception leave menutext null, so the type name
			// becomes the menu label.
			if (menutext == null)
			{
				menutext = ownerType.Name;
			}
			
			command.MenuLabel = menutext;
				
			// Registration happens in this order: full list, then key, then type. A duplicate key
			// or type throws from Dictionary.Add after the command has already been appended to
			// the full list.
			commands.Add(command);
			lookupByID.Add(key, command);
			lookupByType.Add(ownerType, command);
			
			return command;
		}


		/// <summary>
		/// Creates the command through CommandFactory and also files it in the indicator list under
		/// its label. If the label is null, it logs an error and keeps the command out of that
		/// list, but the command stays registered in the full list and both lookups.
		/// </summary>
		private static RibbonCommand IndicatorFactory(string name, Type ownerType, string key)
		{			
			var command = CommandFactory(name, ownerType, key);
			// The label is checked because it is the SortedList key, and SortedList.Add throws on
			// a null key.
			if (command.LabelTitle != null)
			{
				indicators.Add(command.LabelTitle, command);
			}
			else
			{
				log.Error("Missing label for " + name);
			}			
			return command;
		}
		
		/// <summary>
		/// Same steps as IndicatorFactory, but the command is filed in the overlay list.
		/// </summary>
		private static RibbonCommand OverlayFactory(string name, Type ownerType, string key)
		{			
			var command = CommandFactory(name, ownerType, key);
			if (command.LabelTitle != null)
			{
				overlays.Add(command.LabelTitle, command);
			}
			else
			{
				log.Error("Missing label for " + name);
			}
			return command;
		}
		
		/// <summary>
		/// Same steps as IndicatorFactory, but the command is filed in the signal list.
		/// </summary>
		private static RibbonCommand SignalFactory(string name, Type ownerType, string key)
		{			
			var command = CommandFactory(name, ownerType, key);
			if (command.LabelTitle != null)
			{
				signals.Add(command.LabelTitle, command);
			}
			else
			{
				log.Error("Missing label for " + name);
			}
			return command;
		}


		#endregion
   	}
}
