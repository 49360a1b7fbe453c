/*
 * Carries one message string as event data, stored as given and exposed read-only through Message.
 */
using System;

namespace SelreVel.Logging
{
	/// <summary>
	/// For internal use only.
	/// </summary>
	
	public class AddConsoleMessageEventArgs : EventArgs
	{
		string message;
		
		public AddConsoleMessageEventArgs (string message)
		{
			this.message = message;
		}
		
		public string Message
		{
			get{return this.message;}
		}
	}
}
