/*
 * Holds the state of one connected client: its identity, timestamps, the ServerHandler it talks
 * through, its story requests, byte counters and logging events. GetRqstPriority and
 * ProcessRqstPriority share a thread-safe count of open requests. Stop shuts down the handler,
 * logs the result and clears the story requests, while Close only stops the handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ELNODOR.ChartAdapter;
using IIQInvestService;

namespace mellaRex
{
	// Contain information about the client.
	public class ClientSession
	{
		public string ClientID;
		public string ClientIP;
		public DateTime LoginTime = DateTime.Now;
		
		public DateTime RegistTime;
		public DateTime LastActive;
		public string LoginName;
		public string Mode;
		public string TA_SessionID;
		public int NewsSEQNum;
		
		public ServerHandler Server;
		public string ServerName;
		public DateTime ServerLastActiveTime = DateTime.Now;
		
		public DateTime ClientLastActiveTime = DateTime.Now;

		public bool IsPushMode;
		public List<StoryRequest> LstStoryReq;
		
		// Aspen Chart Client
		private AMChartClient _aspenChartClient;
		
		public int BytesSentToClient;
		public int BytesReceivedFromClient;
		public int ByteSentToServer;
		public int ByteReceiveFromServer;
		
		
		public delegate void OnLogInfoNative(string strFormat, string component);
		public event OnLogInfoNative _eLogInfoNative;

		public delegate void OnLogErrorNative(string strFormat, string component);
		public event OnLogErrorNative _eLogErrorNative;

		public delegate void OnLogDebugNative(string strFormat, string component);
		public event OnLogDebugNative _eLogDebugNative;

		// Public Properties
		public AMChartClient AspenChartClient
		{
			get { return _aspenChartClient; }
			set { _aspenChartClient = value; }
		}

		// Aspen RTD limit

		private int _numRqstOpen;
		private int _numRqstSent;

		private readonly string _COMPONENT = "SESSION";

		public ClientSession()
		{
			LstStoryReq = new List<StoryRequest>();

			_numRqstOpen = _numRqstSent = 0;
		}

		public uint GetRqstPriority()
		{
			// Interlocked.Increment returns the new count, so subtracting 1 gives the count before
			// this call: the first open request gets priority 0, and a second request made while
			// it is still open gets 1.
			return (uint)Interlocked.Increment(ref _numRqstOpen) - 1;
		}
		public void ProcessRqstPriority()
		{
			// Moves one request from open to sent; each call is meant to pair with an earlier
			// GetRqstPriority so the open count goes back down.
			Interlocked.Decrement(ref _numRqstOpen); 
			Interlocked.Increment(ref _numRqstSent);
		}

		public string DeviceEndPoint()
		{
			// Gives an empty string rather than null when no handler or socket is attached.
			if (Server != null && Server.ServerSocket != null)
			{
				return Server.ServerSocket.DeviceEndPoint;
			}
			return "";
		}
		public string ServerEndPoint()
		{
			if (Server != null && Server.ServerSocket != null)
			{
				return Server.ServerSocket.RemoteIP;
			}
			return "";
		}

		public void Stop()
		{
			try
			{	
				if (Server != null)
				{
					Server.Stop();
					_eLogInfoNative(string.Format("ServerHandler of Client : {0} stopped", LoginName), _COMPONENT);
				}
			}
			catch
			{
				_eLogErrorNative("Failed to stop server", _COMPONENT);
			}
			// Runs after the try/catch, so story requests are cleared even when stopping the
			// server failed.
			LstStoryReq.Clear();	
		}

		public void Close()
		{
			// Unlike Stop, this neither logs nor clears LstStoryReq.
			if (Server != null) { Server.Stop(); }
		}
	}
}
