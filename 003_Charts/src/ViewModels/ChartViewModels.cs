/*
 * Declares plain data holders with public fields and no logic: options for adding a study, two
 * flags in CustomProperties, event arguments carrying a symbol, message and instrument state or a
 * message alone, and options giving a group index and price-axis position when a study's symbol
 * changes.
 */
using System;
using SelreVel.Core.API;
using SelreVel.Core.API.Instruments;
using SelreVel.Charts.DataModels;

namespace SelreVel.Charts.ViewModels
{
	//--------------------------------------------------------------------------
	public class AddStudyOptions
	{
		public bool		AutoAddSubStudy;
		public bool		IsSubStudy;
		public int		ParentPanelIndex;
		public int		ParentStudyIndex;
	}

	//--------------------------------------------------------------------------
	public class CustomProperties
	{
		public bool UserDefault;
		public bool AckResponse;

		//--------------------------------------------------------------------------
		public CustomProperties()
		{
			// Both flags already default to false as bool fields, so these assignments leave that
			// starting state as it is.
			UserDefault = false;
			AckResponse = false;
		}
	}

	//--------------------------------------------------------------------------
	public class SymbolEventArgs : EventArgs
	{
		public string Symbol;
		public string Message;
		public InstState State;
	}

	//--------------------------------------------------------------------------
	public class AlertMessageBoxArgs : EventArgs
	{
		public string Message;
	}

	//--------------------------------------------------------------------------
	public class ChangeSymbolOfStudyOptions
	{
		public int GroupIndex;
		public PriceAxisPositionFlags PriceAxisPosition;
	}
}
