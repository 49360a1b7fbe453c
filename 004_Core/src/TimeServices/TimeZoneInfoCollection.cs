/*
 * Keeps a single table of AspenTimeZoneInfo entries indexed by Aspen zone number 0..100. The
 * private constructor fills zones 1..40 with built-in offsets and resource names, sets 41..100 to
 * UndefinedTimeZoneInfo and puts a placeholder in slot 0. Server text can then override entries.
 * Chunks are gathered under a sequence number by AppendTimeZoneTextInfo, and
 * CompleteTimeZoneTextInfo parses them into zone lines and SUMMER rule tables, attaches the rules,
 * and resets slot 0 to the zone matching the machine's local offset. The text buffer is static,
 * while the zone table belongs to the single instance.
 */
using SelreVel.Core.API.Main;
using SelreVel.Core.API.TimeServices;
using SelreVel.Logging;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;

namespace SelreVel.Core.TimeServices
{
    internal sealed class TimeZoneInfoCollection
    {

        #region Constants

    	/// <summary>
    	/// Subtracted from every bias parsed in CompleteTimeZoneTextInfo, so a received 540 becomes
    	/// an offset of -60 minutes and 600 becomes 0.
    	/// </summary>
    	internal const int SERVER_BIAS_OFFSET = 600;

		/// <summary>
		/// Last of built-in zones 1..27, whose offsets run from -600 to +780 minutes.
		/// </summary>
		internal const int MAX_STANDARD_ONLY_TIMEZONE = 27;

		/// <summary>
		/// Highest built-in zone number; the slots above it start as UndefinedTimeZoneInfo.
		/// </summary>
		internal const int MAX_PREDEFINED_TIMEZONE = 40;

		/// <summary>
		/// Highest zone number accepted by AddAspenTZInfo. The array has one extra slot so that
		/// each zone number, including 0, is its own index.
		/// </summary>
		internal const int MAX_POSSIBLE_TIMEZONE = 100;

		#endregion

		#region Fields

		/// <summary>
		/// Created eagerly as the type initialises, so the constructor and SetDefaultTimeZones run
		/// once.
		/// </summary>
		internal static readonly TimeZoneInfoCollection Instance = new TimeZoneInfoCollection();
		
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Collects text chunks between AppendTimeZoneTextInfo calls. Null means no build is in
		/// progress, and CompleteTimeZoneTextInfo resets it to null after a successful parse.
		/// </summary>
		private static StringBuilder tzTextInfo = null;

		#endregion

		#region Atributes

		private AspenTimeZoneInfo[] aspenTimeZoneSet;

		/// <summary>
		/// Sequence number of the build currently held in tzTextInfo; AppendTimeZoneTextInfo
		/// compares incoming chunks against it.
		/// </summary>
		private int buildSequenceNumber;

		#endregion

		#region Constructors

		/// <summary>
		/// Exceptions are logged rather than rethrown, so Instance exists even if the table is only
		/// partly filled.
		/// </summary>
		private TimeZoneInfoCollection()
		{

			try
			{
				// 101 slots, so zone numbers 0..100 index directly.
				this.aspenTimeZoneSet = new AspenTimeZoneInfo[MAX_POSSIBLE_TIMEZONE + 1];
				SetDefaultTimeZones();
			}
			catch (Exception e)
			{
				log.Error("Can't initialize timeZoneInfo:" + e, e);
			}
		}

		#endregion

		#region Setup Methods
		/// <summary>
		/// Reads key "TZ.&lt;n&gt;.StandardShortName" in the current UI culture and turns a missing
		/// entry into an empty string instead of null.
		/// </summary>
		private string StandardResourceName(int tzNumber, ResourceManager resourceMgr)
		{
			string shortStdName = resourceMgr.GetString("TZ." + tzNumber + ".StandardShortName", UberMgr.Instance.UICultureInfo);
			if (shortStdName == null)
			{
				return "";
			}
			return shortStdName;
		}
	
		/// <summary>
		/// Same lookup for key "TZ.&lt;n&gt;.DaylightShortName".
		/// </summary>
		private string DaylightResourceName(int tzNumber, ResourceManager resourceMgr)
		{
			string shortDaylightName = resourceMgr.GetString("TZ." + tzNumber + ".DaylightShortName", UberMgr.Instance.UICultureInfo);
			if (shortDaylightName == null)
			{
				return "";
			}

			return shortDaylightName;
		}

		/// <summary>
		/// Key "TZ.&lt;n&gt;.CityName". This lookup is also used for zones parsed from server text,
		/// which bring their own short names but take the city from resources.
		/// </summary>
		private string CityResourceName(int tzNumber, ResourceManager resourceMgr)
		{
			string city = resourceMgr.GetString("TZ." + tzNumber + ".CityName", UberMgr.Instance.UICultureInfo);
			if (city == null)
			{
				return "";
			}

			return city;
		}

		/// <summary>
		/// Offsets are in minutes; zone 15, for example, is 3*60+30 = 210. Every built-in zone has
		/// summer rule -1, which no parsed SUMMER id can equal, because those ids are digit
		/// strings.
		/// </summary>
		private void SetDefaultTimeZones()
		{
			ResourceManager resourceMgr = null;
			try
			{
				// The finally block releases this manager even when setup fails.
				resourceMgr = new ResourceManager(typeof(TimeZoneInfoCollection));

				// IMPORTANT: This set of CreateTimeZoneInfo() calls MUST
				// stay in sync with the set of predefined time zones in
				// server/pres/utils/bclass/timezone/atznames.[cir]. If
				// any number/index of any of the time zones are changed
				// here, then they MUST be changed there identically and vice versa 

				AddAspenTZInfo(1, -10 * 60, -1, StandardResourceName(1, resourceMgr), DaylightResourceName(1, resourceMgr), CityResourceName(1, resourceMgr));
				AddAspenTZInfo(2, -9 * 60, -1, StandardResourceName(2, resourceMgr), DaylightResourceName(2, resourceMgr), CityResourceName(2, resourceMgr));
				AddAspenTZInfo(3, -8 * 60, -1, StandardResourceName(3, resourceMgr), DaylightResourceName(3, resourceMgr), CityResourceName(3, resourceMgr));
				AddAspenTZInfo(4, -7 * 60, -1, StandardResourceName(4, resourceMgr), DaylightResourceName(4, resourceMgr), CityResourceName(4, resourceMgr));
				AddAspenTZInfo(5, -6 * 60, -1, StandardResourceName(5, resourceMgr), DaylightResourceName(5, resourceMgr), CityResourceName(5, resourceMgr));
				AddAspenTZInfo(6, -5 * 60, -1, StandardResourceName(6, resourceMgr), DaylightResourceName(6, resourceMgr), CityResourceName(6, resourceMgr));
				AddAspenTZInfo(7, -4 * 60, -1, StandardResourceName(7, resourceMgr), DaylightResourceName(7, resourceMgr), CityResourceName(7, resourceMgr));
				AddAspenTZInfo(8, -3 * 60, -1, StandardResourceName(8, resourceMgr), DaylightResourceName(8, resourceMgr), CityResourceName(8, resourceMgr));
				AddAspenTZInfo(9, -2 * 60, -1, StandardResourceName(9, resourceMgr), DaylightResourceName(9, resourceMgr), CityResourceName(9, resourceMgr));
				AddAspenTZInfo(10, -1 * 60, -1, StandardResourceName(10, resourceMgr), DaylightResourceName(10, resourceMgr), CityResourceName(10, resourceMgr));

				// 11 is A00 which was the default standard timezone
				AddAspenTZInfo(11, 0 * 60, -1, StandardResourceName(11, resourceMgr), DaylightResourceName(11, resourceMgr), CityResourceName(11, resourceMgr));

				AddAspenTZInfo(12, 1 * 60, -1, StandardResourceName(12, resourceMgr), DaylightResourceName(12, resourceMgr), CityResourceName(12, resourceMgr));
				AddAspenTZInfo(13, 2 * 60, -1, StandardResourceName(13, resourceMgr), DaylightResourceName(13, resourceMgr), CityResourceName(13, resourceMgr));
				AddAspenTZInfo(14, 3 * 60, -1, StandardResourceName(14, resourceMgr), DaylightResourceName(14, resourceMgr), CityResourceName(14, resourceMgr));
				AddAspenTZInfo(15, 3 * 60 + 30, -1, StandardResourceName(15, resourceMgr), DaylightResourceName(15, resourceMgr), CityResourceName(15, resourceMgr));
				AddAspenTZInfo(16, 4 * 60, -1, StandardResourceName(16, resourceMgr), DaylightResourceName(16, resourceMgr), CityResourceName(16, resourceMgr));
				AddAspenTZInfo(17, 5 * 60, -1, StandardResourceName(17, resourceMgr), DaylightResourceName(17, resourceMgr), CityResourceName(17, resourceMgr));
				AddAspenTZInfo(18, 5 * 60 + 30, -1, StandardResourceName(18, resourceMgr), DaylightResourceName(18, resourceMgr), CityResourceName(18, resourceMgr));
				AddAspenTZInfo(19, 6 * 60, -1, StandardResourceName(19, resourceMgr), DaylightResourceName(19, resourceMgr), CityResourceName(19, resourceMgr));
				AddAspenTZInfo(20, 7 * 60, -1, StandardResourceName(20, resourceMgr), DaylightResourceName(20, resourceMgr), CityResourceName(20, resourceMgr));
				AddAspenTZInfo(21, 8 * 60, -1, StandardResourceName(21, resourceMgr), DaylightResourceName(21, resourceMgr), CityResourceName(21, resourceMgr));
				AddAspenTZInfo(22, 9 * 60, -1, StandardResourceName(22, resourceMgr), DaylightResourceName(22, resourceMgr), CityResourceName(22, resourceMgr));
				AddAspenTZInfo(23, 9 * 60 + 30, -1, StandardResourceName(23, resourceMgr), DaylightResourceName(23, resourceMgr), CityResourceName(23, resourceMgr));
				AddAspenTZInfo(24, 10 * 60, -1, StandardResourceName(24, resourceMgr), DaylightResourceName(24, resourceMgr), CityResourceName(24, resourceMgr));
				AddAspenTZInfo(25, 11 * 60, -1, StandardResourceName(25, resourceMgr), DaylightResourceName(25, resourceMgr), CityResourceName(25, resourceMgr));
				AddAspenTZInfo(26, 12 * 60, -1, StandardResourceName(26, resourceMgr), DaylightResourceName(26, resourceMgr), CityResourceName(26, resourceMgr));
				AddAspenTZInfo(MAX_STANDARD_ONLY_TIMEZONE, 13 * 60, -1, StandardResourceName(MAX_STANDARD_ONLY_TIMEZONE, resourceMgr), DaylightResourceName(MAX_STANDARD_ONLY_TIMEZONE, resourceMgr), CityResourceName(MAX_STANDARD_ONLY_TIMEZONE, resourceMgr));

				AddAspenTZInfo(28, 0 * 60, -1, StandardResourceName(28, resourceMgr), DaylightResourceName(28, resourceMgr), CityResourceName(28, resourceMgr));

				AddAspenTZInfo(29, 0, -1, StandardResourceName(29, resourceMgr), DaylightResourceName(29, resourceMgr), CityResourceName(29, resourceMgr));

				AddAspenTZInfo(30, 0, -1, StandardResourceName(130, resourceMgr), DaylightResourceName(30, resourceMgr), CityResourceName(30, resourceMgr));
			
				AddAspenTZInfo(31, 0, -1, StandardResourceName(31, resourceMgr), DaylightResourceName(31, resourceMgr), CityResourceName(31, resourceMgr));
				AddAspenTZInfo(32, 0, -1, StandardResourceName(32, resourceMgr), DaylightResourceName(32, resourceMgr), CityResourceName(32, resourceMgr));
				AddAspenTZInfo(33, 0, -1, StandardResourceName(33, resourceMgr), DaylightResourceName(33, resourceMgr), CityResourceName(33, resourceMgr));
				AddAspenTZInfo(34, 0, -1, StandardResourceName(34, resourceMgr), DaylightResourceName(34, resourceMgr), CityResourceName(34, resourceMgr));
				AddAspenTZInfo(35, 0, -1, StandardResourceName(35, resourceMgr), DaylightResourceName(35, resourceMgr), CityResourceName(35, resourceMgr));
				AddAspenTZInfo(36, 0, -1, StandardResourceName(36, resourceMgr), DaylightResourceName(36, resourceMgr), CityResourceName(36, resourceMgr));
				AddAspenTZInfo(37, 0, -1, StandardResourceName(37, resourceMgr), DaylightResourceName(37, resourceMgr), CityResourceName(37, resourceMgr));
				AddAspenTZInfo(38, 0, -1, StandardResourceName(38, resourceMgr), DaylightResourceName(38, resourceMgr), CityResourceName(38, resourceMgr));
				AddAspenTZInfo(39, 0, -1, StandardResourceName(39, resourceMgr), DaylightResourceName(39, resourceMgr), CityResourceName(39, resourceMgr));

				AddAspenTZInfo(MAX_PREDEFINED_TIMEZONE, 0, -1, StandardResourceName(MAX_PREDEFINED_TIMEZONE, resourceMgr), DaylightResourceName(MAX_PREDEFINED_TIMEZONE, resourceMgr), CityResourceName(MAX_PREDEFINED_TIMEZONE, resourceMgr));

				// Slots 41..100 all get the shared UndefinedTimeZoneInfo, so in-range lookups past
				// the built-in set return that entry rather than null.
				for (int i = MAX_PREDEFINED_TIMEZONE + 1; i < this.aspenTimeZoneSet.Length; i++)
				{
					this.aspenTimeZoneSet[i] = AspenTimeZoneInfo.UndefinedTimeZoneInfo;
				}

				// Sets the zero element to "Z00".
				this.aspenTimeZoneSet[0] = new AspenTimeZoneInfo(0, -10 * 60, -1, "Z00", "Z00", ""); 

			}
			catch(Exception e)
			{
				// Logged only; any slot not reached before the exception stays null.
				log.Error(e, e);
			}
			finally
			{
				if (resourceMgr != null)
				{
					resourceMgr.ReleaseAllResources();
				}
			}
		}

		/// <summary>
		/// Scans from slot 1 upward and copies the first zone whose base offset and daylight
		/// support match the local machine into slot 0, renamed "Z00". For example, a local
		/// UTC+5:30 with no daylight saving gives 330, which matches zone 18 if that zone's
		/// ObservesDaylightTime is false.
		/// </summary>
		private void SetLocalTZArrayZero()
		{
			TimeZoneInfo localTimeZone = TimeZoneInfo.Local;
			// For negative offsets TimeSpan gives Hours and Minutes both negative, so -3:30 yields
			// -3*60 + -30 = -210.
			int localBaseUTCOffset = localTimeZone.BaseUtcOffset.Hours * 60 + localTimeZone.BaseUtcOffset.Minutes;

			for (int i = 1; i < this.aspenTimeZoneSet.Length; i++)
			{
				AspenTimeZoneInfo info = this.aspenTimeZoneSet[i];
				if (localBaseUTCOffset == info.BaseUtcOffset && localTimeZone.SupportsDaylightSavingTime == info.ObservesDaylightTime)
				{
					this.aspenTimeZoneSet[0] = new AspenTimeZoneInfo(info.AspenTimeZone, info.BaseUtcOffset, info.SummerRule, "Z00", "Z00", "");
					this.aspenTimeZoneSet[0].SummerTime = info.SummerTime;
					log.Info("Setting default time zone to " + this.aspenTimeZoneSet[0]);
					return;
				}
			}

			log.Info("Default time zone not found, setting to " + this.aspenTimeZoneSet[0]);
			// If no zone matches, slot 0 falls back to offset 0 with no summer rule.
			this.aspenTimeZoneSet[0] = new AspenTimeZoneInfo(0, 0, -1, "Z00", "Z00", "");
		}
		
		/// <summary>
		/// A higher sequence number, or no build in progress, discards earlier chunks and starts a
		/// fresh buffer. The same number appends, and a lower number is rejected with false.
		/// Example: chunks 5, 5, 6 leave only the 6 chunk, and a later 5 returns false.
		/// </summary>
		internal bool AppendTimeZoneTextInfo(int sequenceNumber, string timeZoneTextInfo)
		{
			if (tzTextInfo == null || sequenceNumber > buildSequenceNumber)
			{
				buildSequenceNumber = sequenceNumber;
				tzTextInfo = new StringBuilder();
			}
			else if (sequenceNumber < buildSequenceNumber)
			{
				return false;
			}

			tzTextInfo.Append(timeZoneTextInfo);
			return true;
		}

		/// <summary>
		/// Expects at least one AppendTimeZoneTextInfo call since the last completion. If
		/// tzTextInfo is null, ToString throws, the outer catch logs it, and nothing is applied.
		/// </summary>
		internal void CompleteTimeZoneTextInfo()
		{
			ResourceManager resourceMgr = null;
			try
			{
				resourceMgr = new ResourceManager(typeof(TimeZoneInfoCollection)); 

				// Short zone line: "atz bias stdName", with names of at most four non-space
				// characters. The bias is unsigned digits, which is why SERVER_BIAS_OFFSET is
				// subtracted.
				Regex regexCreateTZInfo = new Regex(@"\s*(?<atz>\d+)\s+(?<bias>\d+)\s+(?<stdName>\S{1,4})");
				// Long zone line, adding a summer rule id and a daylight name. It is tested before
				// the short form because the short pattern also matches the start of a long line.
				Regex regexCreateTZInfo2 = new Regex(@"\s*(?<atz>\d+)\s+(?<bias>\d+)\s+(?<stdName>\S{1,4})\s+(?<srule>\d+)\s+(?<dstName>\S{1,4})");
				// A "SUMMER n" header starts the table for rule n. The date lines that follow
				// belong to n until a zone line clears isSummerTimeTable.
				Regex regexIsSummerTimeZoneDefintion = new Regex(@"\s*SUMMER\s*(?<defNum>\d+)");
				// Range line in the form "M/D/Y H:M M/D/Y H:M", giving start then end.
				Regex regexSetSummerTimeRange = new Regex(@"\s*(?<month1>\d+)\s*/\s*(?<day1>\d+)\s*/\s*(?<year1>\d+)\s*(?<hour1>\d+)\s*:\s*(?<min1>\d+)\s*(?<month2>\d+)\s*/\s*(?<day2>\d+)\s*/\s*(?<year2>\d+)\s*(?<hour2>\d+)\s*:\s*(?<min2>\d+)");

				string[] lines;
				string content = tzTextInfo.ToString();

				bool isSummerTimeTable = false;
				// Aspen summer time rule id
				int currentSummerTD = -1;	
				IDictionary<int, AspenSummerTime> summerTimes = new Dictionary<int, AspenSummerTime>();

				// Splits on CRLF only.
				lines = Regex.Split(content, "\r\n");
				foreach (string l in lines)
				{
					string line = l.Trim();
					// Everything from the first '*' on is ignored as a comment.
					int commentInd = l.IndexOf("*");
					if (commentInd >= 0)
					{
						line = l.Substring(0, commentInd).Trim();
					}
					if (line.Length == 0)
					{
						continue;
					}

					if (regexIsSummerTimeZoneDefintion.IsMatch(line))
					{
						isSummerTimeTable = true;
						currentSummerTD = int.Parse(regexIsSummerTimeZoneDefintion.Match(line).Groups["defNum"].ToString());
						continue;
					}

					if (isSummerTimeTable && regexSetSummerTimeRange.IsMatch(line))
					{
						Match m = regexSetSummerTimeRange.Match(line);
						// start date
						int month1 = int.Parse(m.Groups["month1"].ToString());
						int day1 = int.Parse(m.Groups["day1"].ToString());
						int year1 = int.Parse(m.Groups["year1"].ToString());
						int hour1 = int.Parse(m.Groups["hour1"].ToString());
						int min1 = int.Parse(m.Groups["min1"].ToString());

						if (year1 < 1900)
						{

							//Convert two digit year into a four year number. Values 49 and below
							//are mapped to 2000 and above, other values below 1900 get 1900 added.

							if (year1 < 50)
							{
								year1 += 2000;
							}
							else
							{
								year1 += 1900;
							}
						}
						// An invalid date makes the DateTime constructor throw. The outer catch
						// then ends the whole parse: no rules are attached, slot 0 is not reset
						// and the buffer is kept.
						DateTime date1 = new DateTime(year1, month1, day1, hour1, min1, 0);

						// end date
						int month2 = int.Parse(m.Groups["month2"].ToString());
						int day2 = int.Parse(m.Groups["day2"].ToString());
						int year2 = int.Parse(m.Groups["year2"].ToString());
						int hour2 = int.Parse(m.Groups["hour2"].ToString());
						int min2 = int.Parse(m.Groups["min2"].ToString());
						if (year2 < 1900)
						{
							//Convert two digit year into a four year number. Values 49 and below
							//are mapped to 2000 and above, other values below 1900 get 1900 added.

							if (year2 < 50)
							{
								year2 += 2000;
							}
							else
							{
								year2 += 1900;
							}
						}
						DateTime date2 = new DateTime(year2, month2, day2, hour2, min2, 0);
						// The shift is 60 for a forward range. If the end comes before the start,
						// the dates are swapped and -60 is used. Only the first range of each rule
						// sets this sign, because later ranges reuse the existing AspenSummerTime.
						int diff = 60;
						if (date2.Ticks < date1.Ticks)
						{
							DateTime t = date2;
							date2 = date1;
							date1 = t;
							diff = -diff;
						}

						AspenSummerTime st = null;
						if (!summerTimes.TryGetValue(currentSummerTD, out st))
						{
							st = new AspenSummerTime(currentSummerTD, diff);
							summerTimes.Add(currentSummerTD, st);
						}

						// Each range line adds one date range to the rule that is currently open.
						st.addDateRange(date1, date2);
					}
					else if (regexCreateTZInfo2.IsMatch(line))
					{
						isSummerTimeTable = false;
						Match m = regexCreateTZInfo2.Match(line);
						int bias = int.Parse(m.Groups["bias"].ToString());
						// Example: a received bias of 660 becomes +60 minutes.
						bias = bias - TimeZoneInfoCollection.SERVER_BIAS_OFFSET;
						int atz = int.Parse(m.Groups["atz"].ToString());
						int srule = int.Parse(m.Groups["srule"].ToString());
						string stdName = m.Groups["stdName"].ToString();
						string dstName = m.Groups["dstName"].ToString();

						// Names from the text replace the built-in ones. AddAspenTZInfo ignores
						// numbers above 100.
						this.AddAspenTZInfo(atz, bias, srule, stdName, dstName, CityResourceName(atz, resourceMgr));
						continue;
					}
					else if (regexCreateTZInfo.IsMatch(line))
					{
						isSummerTimeTable = false;
						Match m = regexCreateTZInfo.Match(line);
						int bias = int.Parse(m.Groups["bias"].ToString());
						bias = bias - TimeZoneInfoCollection.SERVER_BIAS_OFFSET;
						int atz = int.Parse(m.Groups["atz"].ToString());
						string stdName = m.Groups["stdName"].ToString();
						this.AddAspenTZInfo(atz, bias, -1, stdName, null, CityResourceName(atz, resourceMgr));
						continue;
					}
				}

				// Attaches each parsed rule to every table entry whose SummerRule equals the
				// rule's id, built-in entries included.
				foreach (KeyValuePair<int, AspenSummerTime> pair in summerTimes)
				{
					int id = pair.Key;
					AspenSummerTime st = pair.Value;
					for (int j = 0; j < TimeZoneInfoCollection.MAX_POSSIBLE_TIMEZONE; j++)
					{
						if (this.aspenTimeZoneSet[j] != null && this.aspenTimeZoneSet[j].SummerRule == id)
						{
							this.aspenTimeZoneSet[j].SummerTime = st;
						}
					}
				}

				// Runs after rules are attached, so slot 0 copies the matched zone's SummerTime as
				// well.
				SetLocalTZArrayZero();

				// Cleared so that the next AppendTimeZoneTextInfo starts a new build whatever its
				// sequence number.
				tzTextInfo = null;
			}
			catch (Exception e)
			{
				log.Error(e, e);
			}
		}

		private void AddAspenTZInfo(int aspenTimeZone, int baseUTCOffset, int summerRule, string stdName, string dstName, string cityName)
		{
			// Numbers above MAX_POSSIBLE_TIMEZONE are dropped. A later call for the same number
			// replaces the earlier entry, which is how server lines override built-in zones.
			if (aspenTimeZone <= MAX_POSSIBLE_TIMEZONE)
			{
				AspenTimeZoneInfo ati = new AspenTimeZoneInfo(aspenTimeZone, baseUTCOffset, summerRule, stdName, dstName, cityName);
				this.aspenTimeZoneSet[aspenTimeZone] = ati;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Finds the aspen time zone by abbreviated name. Note than on different OS, standard names and 
		/// daylight names may be different for a specified city. However, time zone name specified is a
		/// good way to identify an Aspen time zone.
		/// 
		/// </summary>
		/// <returns>first Aspen Time Zone that abbreviated name matches name specified.  
		/// Will return null if no match is found.</returns>
		public AspenTimeZoneInfo FindTimeZoneByName(string timeZoneName)
		{
			// Compares the upper-cased name against DstName, StdName and Name of each entry in
			// index order and returns the first match. Slot 0 is checked first, so "z00" returns
			// slot 0.
			if (timeZoneName == null || timeZoneName == "")
			{
				return null;
			}
			timeZoneName = timeZoneName.ToUpper();
			foreach (AspenTimeZoneInfo ati in this.aspenTimeZoneSet)
			{
				if (ati.DstName.ToUpper().Equals(timeZoneName) || ati.StdName.ToUpper().Equals(timeZoneName) || ati.Name.ToUpper().Equals(timeZoneName))
				{
					return ati;
				}
			}
			return null;
		}

		//Gets the time zone based on time zone number.
		//If the number is not in legal range, it returns the zero element.

		public AspenTimeZoneInfo GetAspenTimeZone(int timeZoneNumber)
		{
			// Numbers outside 0..NumAspenTimeZones-1, such as -1 or 101, fall back to slot 0, the
			// local default once CompleteTimeZoneTextInfo has run.
			if (timeZoneNumber < 0 || timeZoneNumber >= this.NumAspenTimeZones)
			{
				timeZoneNumber = 0;
			}
			if (this.aspenTimeZoneSet == null)
			{
				return null;
			}
			return this.aspenTimeZoneSet[timeZoneNumber];
		}

		#endregion

		#region Properties

		/// <summary>
		/// 101 once the table is allocated; GetAspenTimeZone uses it as its upper bound.
		/// </summary>
		public int NumAspenTimeZones
		{
			get
			{
				if (this.aspenTimeZoneSet == null)
				{
					return 0;
				}

				return this.aspenTimeZoneSet.Length;
			}
		}


		#endregion

		#region ToString

		override public string ToString()
		{

			// Prints a count header, then one line per slot, slot 0 included.
			StringBuilder sb = new StringBuilder("AspenTimeZones count=" + this.aspenTimeZoneSet.Length + "\n");
			foreach (AspenTimeZoneInfo ati in this.aspenTimeZoneSet)
			{
				sb.Append(ati + "\n");
			}

			return sb.ToString();
		}

		#endregion
    }
}
