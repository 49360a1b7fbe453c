using System;
using System.Net;
using System.Text;
using System.Collections.Generic;

namespace mellaRex
{
	public class HttpHelper
	{
		/// <summary>
		/// Creates a Proxy-Authorization header for the given credentials
		/// </summary>
		/// <returns>The authorization header.</returns>
		/// <param name="credentials">Credentials.</param>
		public static KeyValuePair<string,string> CreateAuthorizationHeader(ICredentials credentials)
		{
			//Obtain credentials
			NetworkCredential cred = credentials.GetCredential(null, null);
			string username = cred.UserName;
			string password = cred.Password;
			// Basic scheme joins user and password with a colon before Base64, e.g. "a:b" becomes
			// "YTpi".
			string authInfo = username + ":" + password;

			//Convert to base64 encode and append to base + add to header with 'key' 
			authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));

			//Return header name ~ base64encode
			return new KeyValuePair<string,string>("Proxy-Authorization:", "Basic " + authInfo);
		}

	}
}
