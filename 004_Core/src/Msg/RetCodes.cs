namespace SelreVel.Core.Msg
{
	/// <summary>The ServiceRetCode values of a failed response.</summary>
	internal enum RetCodes
	{
		Success = 0,
		/// <summary>the user may not have it: a login refused, an instrument not authorized</summary>
		NotAuthorized = 101,
		/// <summary>the instrument (or its currency subscription) is not defined</summary>
		SubscriptionCCy = 107,
		/// <summary>the server cannot serve the request now</summary>
		ServerUnavailable = 115,
		/// <summary>wrong login name or password</summary>
		BadLogin = 117,
	}
}
