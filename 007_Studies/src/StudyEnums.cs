namespace SelreVel.Studies
{
	/// <summary>
	/// The bar series a study reads (StudyCache.GetDataSeries). 0 is the default: the first study of the chart.
	/// </summary>
	public enum DataSeries
	{
		/// <summary>
		/// Members after this take consecutive values, so inserting or reordering a member shifts
		/// the value of every later one.
		/// </summary>
		FirstStudy = 0,
		Open,
		High,
		Low,
		Close,
		Volume,
		OpenInterest,
		MidPoint,
		Average,
		TrueHigh,
		TrueLow,
		TrueRange,
		OnBalanceVolume,
		BuyVolume,
		SellVolume,
		ATOVolume,
		PointAndFigureDirection,
		DotTick,
		AverageTick
	}

	/// <summary>
	/// The kinds of moving average MovingAverage.CalculateMovingAverage computes; the short names are the chart's aliases.
	/// </summary>
	public enum MovingAverageType
	{
		Simple = 0,
		Modified,
		Exponential,
		Weighted,
		HamWeight,
		NoLagExponential,
		DoubleExponential,
		TripleExponential,
		Adaptive,
		LeastSquares,
		Triangular,
		WildersSmoothing,
		/// <summary>
		/// These aliases share values with the full names, so Enum.ToString or Enum.GetName on such
		/// a value may return either name.
		/// </summary>
		NoLag = NoLagExponential,
		Double = DoubleExponential,
		Triple = TripleExponential,
		Wilder = WildersSmoothing
	}

	/// <summary>
	/// How a study line is drawn.
	/// </summary>
	public enum PlotType
	{
		Line = 0,
		Histogram,
		Dots,
		Bars,
		Candlesticks,
		CloudLine,
		Stack,
		Labels,
		Tic,
		PointAndFigure,
		Kagi,
		Renko,
		LineBreak,
		NotDrawn
	}

	/// <summary>
	/// How the points of a line are joined.
	/// </summary>
	public enum LineType
	{
		Normal = 0,
		Connected,
		StairStep
	}

	public enum BearBullPowerType
	{
		ElderRay = 0,
		Livshin,
		Gimelfarb
	}

	public enum TironeMethod
	{
		Midpoint = 0,
		Mean,
		MidpointAndMean
	}

	/// <summary>
	/// Where a pivot-point day starts.
	/// </summary>
	public enum PivotType
	{
		Exchange = 0,
		Midnight,
		TradeDay,
		NoSunday,
		Settle
	}

	public enum SentimentFlag
	{
		Undefined = 0,
		Bullish,
		Bearish,
		Neutral
	}

	public enum FeatureLevel
	{
		Basic = 0,
		Advanced
	}

	public enum LinearRegressionMethod
	{
		Linear = 0,
		Log,
		Quadratic,
		Continuous
	}

	public enum HistoricalVolatilityMethod
	{
		NaturalLog = 0,
		Percent
	}
}

namespace SelreVel.Studies
{
	/// <summary>
	/// Where a line's value must stand against a horizontal line (the zero line) for a signal to count.
	/// </summary>
	public enum HorizontalLineComparer
	{
		/// <summary>
		/// NA is the default, so a comparer field that is never set reads as NA.
		/// </summary>
		NA = 0,
		Above,
		Below
	}

	/// <summary>
	/// Which way the Trade Volume Index adds a bar's volume: up while prices tick up, down while they tick down.
	/// </summary>
	public enum TradeVolumeDirection
	{
		Accumulate = 0,
		Distribute
	}
}
