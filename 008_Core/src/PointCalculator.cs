/*
 * Holds four replaceable functions that convert between chart pixels and price or time; each
 * public method just calls the current delegate. Until a setter is used, price and pixel map
 * one-to-one, any pixel gives the current clock time, and every time maps to pixel 0.
 */
using System;

namespace SelreVel.TrendLines
{
	public class PointCalculator
	{
		/// <summary>
		/// Setters only, so a delegate can be replaced but not read back; assigning null makes the
		/// matching method throw NullReferenceException.
		/// </summary>
		public Func <double, double> PixelToPriceDelegate { set => pixelToPrice = value; }

		public Func <double, DateTime> PixelToTimeDelegate { set => pixelToTime = value; }

		public Func <double, double> PriceToPixelDelegate { set => priceToPixel = value; }

		public Func<DateTime, double> TimeToPixelDelegate { set => timeToPixel = value; }

		public double PixelToPrice(double pixel)
		{
			return pixelToPrice(pixel);
		}

		public DateTime PixelToTime(double pixel)
		{
			return pixelToTime(pixel);
		}

		public double PriceToPixel(double price)
		{
			return priceToPixel(price);
		}

		public double TimeToPixel(DateTime time)
		{
			return timeToPixel(time);
		}

		private static double PixelToPriceFunction(double pixel)
		{
			return pixel;
		}

		private static DateTime PixelToTimeFunction(double pixel)
		{
			return DateTime.Now;
		}

		private static double PriceToPixelFunction(double price)
		{
			return price;
		}

		private static double TimeToPixelFunction(DateTime time)
		{
			return 0;
		}

		/// <summary>
		/// These field initializers bind the static defaults, so a new instance can be used before
		/// any delegate is set.
		/// </summary>
		private Func<double, double> pixelToPrice = PixelToPriceFunction;

		private Func<double, DateTime> pixelToTime = PixelToTimeFunction;

		private Func<double, double> priceToPixel = PriceToPixelFunction;

		private Func<DateTime, double> timeToPixel = TimeToPixelFunction;
	}
}
