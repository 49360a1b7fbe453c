/*
 * Creates each chart ribbon command once, as a static field, and registers it in a shared
 * dictionary under a short string key, so a command can be found by text as well as through its
 * field. A key is either the command name itself or a separate short code such as "DELLAYER" or
 * "5". Registration happens while the static fields initialize, in the order they are written,
 * when the class is first used. The Commands property then exposes that same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Reflection;

using SelreVel.Windows;
using SelreVel.Ribbon;

namespace SelreVel.Charts
{
	public class ChartCommands
	{
		/// <summary>
		/// Returns the live registration dictionary, not a copy, so anything added or removed
		/// through it affects every later lookup.
		/// </summary>
		public static IDictionary<string, ICommand> Commands 
		{
			get 
			{
				return lookupByID;
			}
		}

		/// <summary>
		/// Must stay declared above the command fields: static initializers run in textual order,
		/// and each command field calls CommandFactory, which adds to this dictionary.
		/// </summary>
		private static Dictionary<string,ICommand> lookupByID = new Dictionary<string,ICommand>();
		
		private static string _assemblyName;
		/// <summary>
		/// Reads the executing assembly's display name, parses it with AssemblyName and caches only
		/// the simple name, the part before the version and culture details.
		/// </summary>
		private static string AssemblyName
		{
			get
			{
				if(_assemblyName == null)
				{
					var fullName = Assembly.GetExecutingAssembly().FullName;
					_assemblyName = new AssemblyName(fullName).Name;
				}
				return _assemblyName;
			}
		}
	
		#region Images
		private const string ImagePath = @"/Images/";
		#endregion

		#region Resources
		private static System.Resources.ResourceManager resourceMan;
		/// <summary>
		/// Created on first read for the ChartCommands type; the object cast makes the null test a
		/// plain reference comparison.
		/// </summary>
		private static System.Resources.ResourceManager ResourceManager 
		{
			get
			{
				if((object)resourceMan == null)
				{
					resourceMan = new System.Resources.ResourceManager(typeof(ChartCommands));
				}
				return resourceMan;
			}
		}
		#endregion

		#region Chart Commands
		/// <summary>
		/// Single-argument form: the command name doubles as its lookup key.
		/// </summary>
		private static RibbonCommand CommandFactory(string name)
		{
			return CommandFactory(name, name);
		}

		/// <summary>
		/// Two-argument form: registers the command under a key that differs from its name, with
		/// ChartCommands as the owner type.
		/// </summary>
		private static RibbonCommand CommandFactory(string name, string key)
		{
			return CommandFactory(name, typeof(ChartCommands), key);
		}
		
		private static RibbonCommand CommandFactory(string name, Type ownerType, string key)
		{
			var cmd = new RibbonCommand(name, ownerType);
			// Dictionary.Add throws on a repeated key, so two commands sharing a key would fail
			// the type's static initialization; each key here must be unique.
			lookupByID.Add(key, cmd);
			return cmd;
		}
		
		/// <summary>
		/// Each field below is built and registered as the class initializes; AddLayer, given no
		/// key, is found under "AddLayer".
		/// </summary>
		public static RibbonCommand AddLayer         = CommandFactory("AddLayer");
		public static RibbonCommand RemoveLayer      = CommandFactory("RemoveLayer",      "DELLAYER");
		public static RibbonCommand TransparentLayers= CommandFactory("TransparentLayers","TRANSP");
		public static RibbonCommand SyncLayers       = CommandFactory("SyncLayers");
		public static RibbonCommand SyncBarPitch     = CommandFactory("SyncBarPitch",     "LOCKBP");
		public static RibbonCommand SyncBarWidth     = CommandFactory("SyncBarWidth",     "LOCKTF");
		public static RibbonCommand SyncTimeScale    = CommandFactory("SyncTimeScale",    "LOCKDATES");
		public static RibbonCommand SyncPriceScale   = CommandFactory("SyncPriceScale",   "LOCKPRICE");
		public static RibbonCommand SyncStudies      = CommandFactory("SyncStudies",      "LOCKSTUDY");
		public static RibbonCommand SyncSymbols      = CommandFactory("SyncSymbols");
		public static RibbonCommand Seasonal         = CommandFactory("Seasonal");
		public static RibbonCommand AddPanel         = CommandFactory("AddPanel",         "SPLIT");
		public static RibbonCommand RemovePanel      = CommandFactory("RemovePanel",      "DELSPLIT");
		public static RibbonCommand MoveUp           = CommandFactory("MoveUp");
		public static RibbonCommand MoveDown         = CommandFactory("MoveDown");
		public static RibbonCommand ChartType        = CommandFactory("ChartType");
		public static RibbonCommand AddStudy         = CommandFactory("AddStudy");
		public static RibbonCommand AddIndicator     = CommandFactory("AddIndicator");
		/// <summary>
		/// The field name and the registered name differ here, so a text lookup must use
		/// "AddIndicatorPanelThai", not the field name.
		/// </summary>
		public static RibbonCommand AddIndicatorPanel= CommandFactory("AddIndicatorPanelThai");
		public static RibbonCommand AddOverlay       = CommandFactory("AddOverlay");
		/// <summary>
		/// Likewise registered and looked up as "AddExpertAdvisor", not "AddSignal".
		/// </summary>
		public static RibbonCommand AddSignal        = CommandFactory("AddExpertAdvisor");
		public static RibbonCommand RemoveStudy      = CommandFactory("RemoveStudy",      "DELSTUDY");
		public static RibbonCommand RemoveStudies    = CommandFactory("RemoveStudies",    "DELSTUDIES");
		public static RibbonCommand RemoveIndicators = CommandFactory("RemoveIndicators");
		public static RibbonCommand RemoveOverlays   = CommandFactory("RemoveOverlays");
		public static RibbonCommand ReplaceStudy     = CommandFactory("ReplaceStudy");
		public static RibbonCommand EditStudy        = CommandFactory("EditStudy",        "PARAM");
		public static RibbonCommand BarWidth         = CommandFactory("BarWidth");
		/// <summary>
		/// The minute commands are keyed by their bare counts, so the text "15" finds
		/// FifteenMinute.
		/// </summary>
		public static RibbonCommand ZeroMinute       = CommandFactory("ZeroMinute",       "0");
		public static RibbonCommand OneMinute        = CommandFactory("OneMinute",        "1");
		public static RibbonCommand FiveMinute       = CommandFactory("FiveMinute",       "5");
		public static RibbonCommand TenMinute        = CommandFactory("TenMinute",        "10");
		public static RibbonCommand FifteenMinute    = CommandFactory("FifteenMinute",    "15");
		public static RibbonCommand TwentyMinute     = CommandFactory("TwentyMinute",     "20");
		public static RibbonCommand ThirtyMinute     = CommandFactory("ThirtyMinute",     "30");
		public static RibbonCommand SixtyMinute      = CommandFactory("SixtyMinute",      "60");
		public static RibbonCommand Day              = CommandFactory("Day");
		public static RibbonCommand Week             = CommandFactory("Week");
		public static RibbonCommand Month            = CommandFactory("Month");
		public static RibbonCommand Quarter          = CommandFactory("Quarter");
		public static RibbonCommand Year             = CommandFactory("Year");
		public static RibbonCommand Linear           = CommandFactory("Linear");
		public static RibbonCommand Log              = CommandFactory("Log");
		public static RibbonCommand Percent          = CommandFactory("Percent");
		public static RibbonCommand ExpandPrice      = CommandFactory("ExpandPrice",      "EXPAND");
		public static RibbonCommand CompressPrice    = CommandFactory("CompressPrice",    "COMPRESS");
		/// <summary>
		/// ShiftUp and ShiftDown take the PGUP and PGDN codes, while PixelUp and PixelDown take
		/// PIXUP and PIXDN; all four stay distinct keys.
		/// </summary>
		public static RibbonCommand ShiftUp          = CommandFactory("ShiftUp",          "PGUP");
		public static RibbonCommand ShiftDown        = CommandFactory("ShiftDown",        "PGDN");
		public static RibbonCommand PixelUp          = CommandFactory("PixelUp",          "PIXUP");
		public static RibbonCommand PixelDown        = CommandFactory("PixelDown",        "PIXDN");
		public static RibbonCommand AutoScalePrice   = CommandFactory("AutoScalePrice");
		public static RibbonCommand Macro            = CommandFactory("Macro");
		public static RibbonCommand Micro            = CommandFactory("Micro");
		/// <summary>
		/// The time-axis commands use keys separate from the price-axis ones: ZOOM and UNZOOM here
		/// against EXPAND and COMPRESS above.
		/// </summary>
		public static RibbonCommand ExpandTime       = CommandFactory("ExpandTime",       "ZOOM");
		public static RibbonCommand CompressTime     = CommandFactory("CompressTime",     "UNZOOM");
		public static RibbonCommand ShiftLeft        = CommandFactory("ShiftLeft",        "LEFT");
		public static RibbonCommand ShiftRight       = CommandFactory("ShiftRight",       "RIGHT");
		public static RibbonCommand ShiftLeft1       = CommandFactory("ShiftLeft1",       "LEFT1");
		public static RibbonCommand ShiftRight1      = CommandFactory("ShiftRight1",      "RIGHT1");
		public static RibbonCommand AutoScaleTime    = CommandFactory("AutoScaleTime");
		public static RibbonCommand DefaultScale     = CommandFactory("DefaultScale");
		public static RibbonCommand Zoom             = CommandFactory("Zoom");
		public static RibbonCommand Pan              = CommandFactory("Pan");
		public static RibbonCommand SetCursor        = CommandFactory("SetCursor");
		/// <summary>
		/// HideCursor registers under "END"; the cursor-step commands below use CLEFT and CRIGHT
		/// codes, with a 10 suffix matching their field names.
		/// </summary>
		public static RibbonCommand HideCursor       = CommandFactory("HideCursor",       "END");
		public static RibbonCommand CursorLeft       = CommandFactory("CursorLeft",       "CLEFT");
		public static RibbonCommand CursorRight      = CommandFactory("CursorRight",      "CRIGHT");
		public static RibbonCommand CursorLeft10     = CommandFactory("CursorLeft10",     "CLEFT10");
		public static RibbonCommand CursorRight10    = CommandFactory("CursorRight10",    "CRIGHT10");

		public static RibbonCommand AllData          = CommandFactory("AllData");
		public static RibbonCommand AllTimes         = CommandFactory("AllTimes");
		public static RibbonCommand GapFill          = CommandFactory("GapFill");
		public static RibbonCommand Night            = CommandFactory("Night");
		public static RibbonCommand NoGaps           = CommandFactory("NoGaps");
		
		public static RibbonCommand Refresh          = CommandFactory("Refresh");
		public static RibbonCommand Order            = CommandFactory("Order");
		public static RibbonCommand Properties       = CommandFactory("Properties");
		public static RibbonCommand GridLines        = CommandFactory("GridLines");
		/// <summary>
		/// PriceSnap is the last command registered; any command added after it still needs a key
		/// not used above.
		/// </summary>
		public static RibbonCommand PriceSnap        = CommandFactory("PriceSnap","TOGSNAP");
		#endregion
	}
}
