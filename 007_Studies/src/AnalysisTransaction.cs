/*
 * Holds one trade's entry and exit and formats its dates, prices and results for display. NaN
 * prices are ignored when set, and profit/loss, percent and status are computed on each read from
 * the current entry and exit prices. Date strings depend on BarWidth, which the caller assigns;
 * when it is null a general date-time format is used.
 */
using System;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.TSC;

namespace SelreVel.Studies
{
	public class AnalysisTransaction
	{
		public BarWidthVal BarWidth;
		
		int _trade;
		DateTime _entryDate;
		double _entryPrice;
		DateTime _exitDate;
		double _exitPrice;

		/// <summary>
		/// Public field used by every price and result string; with it 1234.5 formats as 1,234.50,
		/// using the current culture's separators.
		/// </summary>
		public string TransactionInfoDecimalFormat = "#,###,##0.00";

		public int Trade
		{
			get { return _trade; }

			set
			{
				if (value != _trade)
				{
					_trade = value;
				}
			}
		}

		public DateTime EntryDate
		{
			get { return _entryDate; }
			
			set
			{
				if (value != _entryDate)
				{
					_entryDate = value;
				}
			}
		}

		public string EntryDateString
		{
			get { return GetBarDateTimeString(EntryDate, BarWidth); }
		}

		public double EntryPrice
		{
			get { return _entryPrice; }
			
			set
			{
				// A NaN price is dropped, so the property keeps its previous value (0 if never
				// set).
				if (!Double.IsNaN(value))
					_entryPrice = value;
			}
		}

		public string EntryPriceString
		{
			get { return EntryPrice.ToString(TransactionInfoDecimalFormat); }
		}

		public DateTime ExitDate
		{
			get { return _exitDate; }
			
			set
			{
				if (value != _exitDate)
				{
					_exitDate = value;
				}
			}
		}

		public string ExitDateString
		{
			get { return GetBarDateTimeString(ExitDate, BarWidth); }
		}

		public double ExitPrice
		{
			get { return _exitPrice; }
			set
			{
				if (!Double.IsNaN(value))
					_exitPrice = value;
			}
		}

		public string ExitPriceString
		{
			get { return ExitPrice.ToString(TransactionInfoDecimalFormat); }
		}

		/// <summary>
		/// Non-daily widths are stored in UTC and shifted to the display time zone first; daily
		/// widths are formatted as stored. Custom widths pick the date-only or date-time form by
		/// isDaily.
		/// </summary>
		public static string GetBarDateTimeString(DateTime dt, BarWidthVal bw)
		{
			string result = null;

			if (bw == null)
				return dt.ToString("g");

			if (!bw.isDaily)
				dt = AspenTimeZoneInfo.ConvertFromUTCToDisplay(dt);

			switch (bw.WidthType)
			{
				case BarWidthVal.BarWidthType.BarIntraday:
					result = dt.ToString("g");
					break;
				case BarWidthVal.BarWidthType.BarDay:
				case BarWidthVal.BarWidthType.BarWeek:
					result = dt.ToString("d");
					break;
				case BarWidthVal.BarWidthType.BarMonth:
				case BarWidthVal.BarWidthType.BarQuarter:
					result = dt.ToString("M/yy");
					break;
				case BarWidthVal.BarWidthType.BarYear:
					result = dt.ToString("yy");
					break;
				case BarWidthVal.BarWidthType.BarMin:
				case BarWidthVal.BarWidthType.BarHour:
					result = dt.ToString("g");
					break;
				case BarWidthVal.BarWidthType.BarCustom:
					if (bw.isDaily)
						result = dt.ToString("d");
					else
						result = dt.ToString("g");
					break;
				default:
					result = dt.ToString("g");
					break;
			}

			return result;
		}

		public string ProfitLossString
		{
			get { return ProfitLoss.ToString(TransactionInfoDecimalFormat); }
		}

		public double ProfitLoss
		{
			get { return ExitPrice - EntryPrice; }
		}

		public string PctProfitLossString
		{
			get { return PctProfitLoss.ToString(TransactionInfoDecimalFormat); }
		}

		public double PctProfitLoss
		{
			// Example: entry 50 and exit 55 give 5 / 50 * 100 = 10; an entry price of 0 yields an
			// infinite or NaN result under double division.
			get { return (ExitPrice - EntryPrice) / EntryPrice * 100; }
		}

		public string Status
		{
			get
			{
				// Equal prices return an empty string rather than a third label.
				if (ExitPrice - EntryPrice > 0)
					return "Profit";
				else if (ExitPrice - EntryPrice < 0)
					return "Loss";
				else return "";
			}
		}
	}
}
