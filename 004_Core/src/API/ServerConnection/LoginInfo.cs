/*
 * Holds the login name and host name, each as a most-recent-first history of at most MAX_HISTORY
 * entries, plus the password, new password and a flag. The current Login or HostName is the head
 * of its list. Assigning a value uppercases it and moves it to the front, removing its earlier
 * entry and trimming the tail.
 */
using SelreVel.Logging;
using System.Collections.Generic;
using System.Reflection;

namespace SelreVel.Core.API.ServerConnection 
{
	public class LoginInfo
	{
		/// <summary>
		/// Cap applied by pruneHistory to both histories.
		/// </summary>
		const int MAX_HISTORY = 10;
		private static readonly ILog log = LogManager.GetLogger
			(MethodBase.GetCurrentMethod().DeclaringType);

		//////////////////////////  Constructors ///////////////////////////////////
		public LoginInfo()
		{
			// Each history starts with one empty entry so that index 0 always exists for the Login
			// and HostName getters.
			loginHist = new List<string>();
			loginHist.Add(string.Empty);
			hostnameHist = new List<string>();
			hostnameHist.Add(string.Empty);
			password = string.Empty;
			loginPasswordGood = true;
		}

		const string LOGIN_INFO_NAME = "LoginInfo.xml";
        private static readonly string projectName = "Core";
        /// <summary>
        /// Returns a fresh instance with the constructor defaults: empty current login and host,
        /// and an empty password.
        /// </summary>
        public static LoginInfo GetFromStore()
        {
			return new LoginInfo();
        }
        public void SaveToStore()
        {
        }

		///////////////////////  History and Login Info ////////////////////////

		private void pruneHistory(List<string> history) 
		{
			// Removes from the end, so the oldest entries go first.
			while (history.Count > MAX_HISTORY)
				history.RemoveAt(history.Count-1);
		}

		private void addToHistory(string val, List<string> history)
		{
			// Example: history [B, A, ""] with a new value "A" becomes [A, B, ""]; Remove deletes
			// only the first match, so duplicates from an assigned history can stay.
			history.Remove(val);
			history.Insert(0, val);
			pruneHistory(history);
		}       

		//////////////////////

		public string Login
		{
			get
			{
				// Requires a non-empty list; after LoginHistory is set to an empty array this
				// indexer throws. The setter calls ToUpper, so a null value throws there.
				return loginHist[0];
			}
			set
			{
				//save in history
					addToHistory(value.ToUpper(), loginHist);
			}
		}

		public string[] LoginHistory
		{
			get
			{
				// Returns a copy, so changing the array does not alter the stored history.
				string[] rval = new string[loginHist.Count];
				int i = 0;
				foreach(string s in loginHist)
					rval[i++] = s;
				return rval;
			}
			set
			{
				// The array is taken as given, apart from trimming to MAX_HISTORY: no uppercasing
				// and no duplicate removal.
				loginHist = new List<string>(value);
				pruneHistory(loginHist);
			}
		}

		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}

		public string NewPassword
		{
			get
			{
				return newPassword;
			}
			set
			{
				newPassword = value;
			}
		}

		public string HostName
		{
			get
			{
				// Same rules as Login: the list must be non-empty, and the setter uppercases its
				// value and moves it to the front.
				return hostnameHist[0];
			}
			set
			{
				//save in history
					addToHistory(value.ToUpper(), hostnameHist);
			}
		}

		public string[] HostNameHistory
		{
			get
			{
				string[] rval = new string[hostnameHist.Count];
				int i = 0;
				foreach(string s in hostnameHist)
					rval[i++] = s;
				return rval;
			}
			set
			{
				hostnameHist = new List<string>(value);
				pruneHistory(hostnameHist);
			}
		}

		public bool LoginPasswordGood
		{
			get
			{
				return loginPasswordGood;
			}
			set
			{
				loginPasswordGood = value;
			}
		}

		//////////////////////////  Implementation ///////////////////////////////////
		List<string> loginHist;
		string password;
		string newPassword;
		List<string> hostnameHist;
		bool loginPasswordGood;

	}
}
