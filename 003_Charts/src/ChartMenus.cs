/*
 * Builds the overlay, indicator and signal menus from the matching study command lists, each on
 * its first read, and caches the result so later reads return the same list. Each menu item copies
 * a command's ID and menu label and is tagged with its menu's command type.
 */
using System;
using System.Collections.Generic;
using SelreVel.Ribbon;
using SelreVel.Studies;

namespace SelreVel.Charts
{
	public class ChartMenus
	{
		#region Overlay Menu
		private static List<MenuItem> overlayMenu;
		public static IEnumerable<MenuItem> OverlayMenu
		{
			get
			{
				// Built only once, so commands added to StudyCommands.OverlayCommands after the
				// first read do not appear.
				if(overlayMenu == null)
				{
					overlayMenu = CommandsToMenu( StudyCommands.OverlayCommands, StudyCommandTypes.OVERLAY );
				}
				return overlayMenu;
			}
		}
		#endregion

		#region Indicator Menu
		private static List<MenuItem> indicatorMenu;
		public static IEnumerable<MenuItem> IndicatorMenu
		{
			get
			{
				if(indicatorMenu == null)
				{
					indicatorMenu = CommandsToMenu( StudyCommands.IndicatorCommands, StudyCommandTypes.INDICATOR );
				}
				return indicatorMenu;
			}
		}
		#endregion

		#region Signal Menu
		private static List<MenuItem> signalMenu;
		public static IEnumerable<MenuItem> SignalMenu
		{
			get
			{
				if(signalMenu == null)
				{
					signalMenu = CommandsToMenu(StudyCommands.SignalCommands, StudyCommandTypes.SIGNAL);
				}
				return signalMenu;
			}
		}
		#endregion

		/// <summary>
		/// Keeps the command list's order; an empty list gives an empty menu.
		/// </summary>
		private static List<MenuItem> CommandsToMenu( IList<RibbonCommand> commandList, StudyCommandTypes commandType )
		{
			var menu = new List<MenuItem>(commandList.Count);
			foreach(var entry in commandList)
			{
				var item = new MenuItem();
				item.ID          = entry.ID;
				item.Label       = entry.MenuLabel;
				item.CommandType = commandType;
				
				menu.Add(item);
			}
			return menu;
		}
	}

	public class MenuItem
	{
		public string ID {get; set;}
		public string Label {get; set;}
		public StudyCommandTypes CommandType{get; set;}
	}
}
