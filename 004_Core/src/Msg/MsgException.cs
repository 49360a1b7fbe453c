using System;

namespace SelreVel.Core.Msg
{
	/// <summary>Thrown when bytes read from the server do not make an asap message.</summary>
	internal class MsgException : Exception
	{
		internal MsgException (string message) : base (message)
		{
		}
	}
}
