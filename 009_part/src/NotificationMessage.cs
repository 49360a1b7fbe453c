/*
 * Defines the request, response and record types that the push-notification service exchanges,
 * along with the JSON helpers that carry them as strings. Most of these types derive from
 * BaseNotificationMessage, so one string entry point can accept any of them. ObjectToJSON writes a
 * message with $type names. JSONToObject reads it back through MembaseJsonSerializer, which checks
 * every $type in the text against an allow-list before Json.NET builds any object. The ITSNS
 * contract declares the service operations in terms of these types.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel;

namespace TSNS
{
	public class ITSNS_CONSTANTS
	{
		public const int SERVICE_ID = 1;
		/// <summary>
		/// PushNotifcationMessage.ServiceID and ServiceGroup.ServiceID start at this value, so an
		/// instance whose ServiceID was never assigned can be told apart from SERVICE_ID (1).
		/// </summary>
		public const int INVALID_SERVICE_ID = -1;
		/// <summary>
		/// The three "*" values are wildcards that select every group, device token or OS when a
		/// message is targeted.
		/// </summary>
		public const string SEND_ALL_GROUP = "*";
		public const string SEND_ALL_DEVICE_TOKEN_ID = "*";
		public const string SEND_ALL_OS = "*";
	}

		
	/// <summary>
	/// This is the common root for the service messages. The check in
	/// MembaseJsonSerializer&lt;BaseNotificationMessage&gt; accepts any subclass of this type, so a
	/// new message type that derives from it can be deserialized with no further registration. The
	/// KnownType attributes only name the two push types, for data contract serialization.
	/// </summary>
	[Serializable]
	[DataContract]
	[KnownType(typeof(PushNotifcationMessage))]
	[KnownType(typeof(BroadcastMessage))]
	public class BaseNotificationMessage
	{
		[DataMember]
		public string MetaData;
	}
	[Serializable]
	[DataContract]
	public class GetTSNSNotificationSetting : BaseNotificationMessage
	{
		[DataMember]
		public String Username;
	}
	[Serializable]
	[DataContract]
	public class ListOfNotificationSettings : BaseNotificationMessage
	{
		[DataMember]
		public TSNSNotificationSetting[] NotificationSettings;
	}
	[Serializable]
	[DataContract]
	public class UpdateTSNSNotificationSetting : BaseNotificationMessage
	{
		[DataMember]
		public String Username;
		/// <summary>
		/// The dictionary starts empty rather than null, so callers can add entries right after
		/// construction.
		/// </summary>
		[DataMember]
		public Dictionary<string,string> KeyValue = new Dictionary<string, string>();
	}
	[Serializable]
	[DataContract]
	public class DeleteNotificationSetting : BaseNotificationMessage
	{
		[DataMember]
		public List<String> lstOfUsername;
	}
	[Serializable]
	[DataContract]
	public class TSNSNotificationSetting : BaseNotificationMessage
	{
		[DataMember]
		public int ErrorCode;
		[DataMember]
		public String Username;
		[DataMember]
		public int BadgeNumber;
		[DataMember]
		public DateTime UpdateTime;
		/// <summary>
		/// Every Send flag starts as true, so a setting built with new opts into each category
		/// until a flag is cleared.
		/// </summary>
		[DataMember]
		public Boolean SendTradingMessage=true;
		[DataMember]
		public Boolean SendBroadcastMessage=true;
		[DataMember]
		public Boolean SendMarketWatch = true;
		[DataMember]
		public Boolean SendSETSummary = true;
		[DataMember]
		public Boolean SendTFEXSummary = true;
		[DataMember]
		public Boolean SendBreakingNews = true;
		[DataMember]
		public Boolean SendDWExpiringList = true;
		[DataMember]
		public Boolean SendNVDRRanking = true;
	}
	[Serializable]
	[DataContract]
	public class GetBadgeNumber : BaseNotificationMessage
	{
		[DataMember]
		public String Username;
	}
	[Serializable]
	[DataContract]
	public class BadgeNumber : BaseNotificationMessage
	{
		[DataMember]
		public int ErrorCode;
		[DataMember]
		public String Username;
		[DataMember]
		public int Number;
	}
	[Serializable]
	[DataContract]
    public class SubscribeMessage : BaseNotificationMessage
	{		
		[DataMember]
		public String DeviceTokenID;
		[DataMember]
		public String OSName;
		[DataMember]
		public String OSVersion;
		[DataMember]
		public int GroupID;
		[DataMember]
		public int ServiceID;
		[DataMember]
		public String Username;
		[DataMember]
		public String ServerName;
		[DataMember]
		public String DeviceName;
		[DataMember]
		public bool ProductionFlag;
	}
	[Serializable]
	[DataContract]
    public class UnsubscribeMessage : BaseNotificationMessage
	{
		[DataMember]
        public String DeviceTokenID;
	}
	[DataContract]
	public class SetBadgeNumber : BaseNotificationMessage
	{
		[DataMember]
		public String DeviceTokenID;
		[DataMember]
		public int BadgeNumber;
	}

	[DataContract]
	public class TSNSSimpleResponse : BaseNotificationMessage
	{
		[DataMember]
		public int ErrorCode;
		[DataMember]
		public String ErrorMessage;
	}
	[Serializable]
	[DataContract]
	public class PushNotifcationMessage : BaseNotificationMessage
	{
		/// <summary>
		/// A new message starts at INVALID_SERVICE_ID (-1) until the sender sets a real service ID.
		/// </summary>
		[DataMember]
		public int ServiceID = ITSNS_CONSTANTS.INVALID_SERVICE_ID;
		[DataMember]
		public String MessageID;
		[DataMember] 
		public String Content;
		[DataMember]
		public bool IsProduction;
		[DataMember]
		public String Sound;
		[DataMember]
		public String Category;
		/// <summary>
		/// The targeting lists and CustomData start empty rather than null, so a sender can fill
		/// only the criteria it needs and call Add without a null check.
		/// </summary>
		[DataMember]
		public List<String> ListOfLoginName = new List<String>();
		[DataMember]
		public List<String> ListOfServerName = new List<String>();
		[DataMember]
		public List<int> ListOfGroupID = new List<int>();
		[DataMember]
		public List<String> ListOfDeviceTokenID = new List<String>();
		[DataMember]
		public List<String> ListOfOSName = new List<string>();
		[DataMember]
		public Dictionary<String, String> CustomData = new Dictionary<String, String>();
			
		/// <summary>
		/// This is taken from the local clock when the object is constructed, not when it is sent.
		/// </summary>
		[DataMember]
		public DateTime UpdateTime = DateTime.Now;
	}
	[Serializable]
	[DataContract]
	public class BroadcastMessage : PushNotifcationMessage
	{
		/// <summary>
		/// The base field initializers run before this body, so CustomData already exists and is
		/// empty here. Because of that, the Add cannot meet a duplicate "Type" key during
		/// construction, and every BroadcastMessage built with new carries Type=BROADCAST.
		/// </summary>
		public BroadcastMessage() : base() 
		{
			CustomData.Add("Type","BROADCAST");
		}
	}
	[Serializable]
	[DataContract]
	public class ServiceGroup
	{
		[DataMember] 
		public int ServiceID = ITSNS_CONSTANTS.INVALID_SERVICE_ID;
		[DataMember] 
		public List<int> ListOfGroupID = new List<int>();
	}
	[DataContract]
	public class DeviceProperties
	{		
		[DataMember] 
		public String DeviceTokenID;
		[DataMember]		
		public String OSName;
		[DataMember]
		public int BadgeNumber;
	}
				
	[DataContract]
	public class ServiceProperties : BaseNotificationMessage
	{
		[DataMember] 
		public int ServiceID;
		[DataMember]
		public String ServiceName;
	}

	[DataContract]
	public class ListOfServiceProperties : BaseNotificationMessage
	{
		[DataMember] 
		public ServiceProperties[] ServerProps;
	}
	[Serializable]
	[DataContract]
	public class PushNotificationConfigs : BaseNotificationMessage
	{
		[DataMember]
		public PushNotificationConfig[] PushNotificationConfig;
	}
	[Serializable]
	[DataContract]
	public class PushNotificationConfig : BaseNotificationMessage
	{
		[DataMember]
		public String ServiceID;
		[DataMember]
		public string OSName;
		[DataMember]
		public bool IsProduction;
		[DataMember]
		public String CertificateFilename;
		[DataMember]
		public String CertificatePassword;
		[DataMember]
		public String Description;
		[DataMember]
		public String BundleID;
		[DataMember]
		public String KeyID;
		[DataMember]
		public String TeamID;
	}
	[Serializable]
	[DataContract]
	public class LicenseProperties : PushNotificationConfig
	{
		[DataMember]
		public string SubjectName;
		[DataMember]
		public string IssueName;
		[DataMember]
		public DateTime ExpiredDate;
		
		public LicenseProperties(){}
		/// <summary>
		/// Copies the identifying fields of a config into a license record. CertificatePassword and
		/// MetaData are not copied and stay null. SubjectName, IssueName and ExpiredDate keep their
		/// defaults, so the caller has to fill them in from the certificate itself.
		/// </summary>
		public LicenseProperties(PushNotificationConfig config)
		{
			CertificateFilename = config.CertificateFilename;
			Description = config.Description;
			IsProduction = config.IsProduction;
			OSName = config.OSName;
			ServiceID = config.ServiceID;
			BundleID = config.BundleID;
			TeamID = config.TeamID;
			KeyID = config.KeyID;
		}
	}
	[Serializable]
	[DataContract]
	public class ListOfLicenseProperties : BaseNotificationMessage
	{
		[DataMember]
		public LicenseProperties[] LicenseProperties;
	}
	[Serializable]
	[DataContract]
	public class GetADSession : BaseNotificationMessage
	{

	}
	[Serializable]
	[DataContract]
	public class ADSessionResponse : BaseNotificationMessage
	{
		[DataMember]
		public List<ADSession>ADSessions;
	}
	[Serializable]
	[DataContract]
	public class ADSession : BaseNotificationMessage
	{
		[DataMember]
		public string SocketID;
		[DataMember]
		public string ClientSessionID;
		[DataMember]
		public string ClientName;
		[DataMember]
		public DateTime SubscribeTime;
		[DataMember]
		public string WSAName;
	}
	[Serializable]
	[DataContract]
	public class SendMessageToADSession : BaseNotificationMessage
	{
		[DataMember]
		public ADSession Session;
		[DataMember]
		public PushNotifcationMessage Message;
	}
	[Serializable]
	[DataContract]
	public class GetBroadcastMessageLog : BaseNotificationMessage
	{
		[DataMember]
		public string PackageName;
		[DataMember]
		public string BrokerName;
		[DataMember]
		public int GetBackDay;
	}

	[Serializable]
	[DataContract]
	public class GetSpecificedMethodName : BaseNotificationMessage
	{
		[DataMember]
		public String MethodName;
		[DataMember]
		public Dictionary<String,String> Params = new Dictionary<string, string>();
	}

	[Serializable]
	[DataContract]
	public class BroadcastMessageLogs : BaseNotificationMessage
	{
		[DataMember]
		public int ErrorCode;
		[DataMember]
		public List<BroadcastMessageLog> Logs = new List<BroadcastMessageLog>();
	}
	[Serializable]
	[DataContract]
	public class BroadcastMessageLog : BaseNotificationMessage
	{
		[DataMember]
		public string MessageID;
		[DataMember]
		public string Message;
		[DataMember]
		public string PackageName;
		[DataMember]
		public string BrokerName;
		[DataMember]
		public DateTime SentTime;
	}

	[Serializable]
	[DataContract]
	public class GetNotificationMessageLog : BaseNotificationMessage
	{
		[DataMember]
		public string LoginName;
		[DataMember]
		public bool IsSortByTimeDecending;
		[DataMember]
		public int GetBackDay;
		[DataMember]
		public Dictionary<string, string[]> MessageType;
		/// <summary>
		/// Starts at -1 unless the requester sets a count.
		/// </summary>
		[DataMember]
		public int AmountOfNotification = -1;
	}


	[Serializable]
	[DataContract]
	public class SendAllNotificationMessageType : BaseNotificationMessage
	{
		[DataMember]
		public string TokenID;
	}

	public class GetNotificationMessageByID : BaseNotificationMessage
	{
		[DataMember]
		public string MessageID;
		[DataMember]
		public string LoginName;
	}

	[Serializable]
	[DataContract]
	public class NotificationMessageLogs : BaseNotificationMessage
	{
		[DataMember]
		public int ErrorCode;
		[DataMember]
		public List<NotificationMessageLog> Logs = new List<NotificationMessageLog>();
	}

	public class NotificationMessageByID : BaseNotificationMessage
	{
		[DataMember]
		public int ErrorCode;
		[DataMember]
		public NotificationMessageLog Log;
	}

	[Serializable]
	[DataContract]
	public class NotificationMessageLog : BaseNotificationMessage
	{
		[DataMember]
		public string MessageID;
		[DataMember]
		public string Message;
		[DataMember]
		public string Type;
		[DataMember]
		public string SubType;
		[DataMember]
		public string CustomData;
		[DataMember]
		public DateTime SentTime;
	}
	[Serializable]
	[DataContract]
	public class RestartPushNotificationService : BaseNotificationMessage
	{
		[DataMember]
		public String Name2Sent;
	}
	[Serializable]
	[DataContract]
	public class NotificationMessageType : BaseNotificationMessage
	{
		[DataMember]
		public Dictionary<string, Dictionary<string, string>> notificationType;
	}
	public class JSONTools
	{
		/// <summary>
		/// Serializes with TypeNameHandling.All, so every object in the output carries a $type.
		/// That is what lets JSONToObject rebuild the concrete subclass instead of a bare
		/// BaseNotificationMessage. On any exception the method stores the full exception text in
		/// strError and returns null, so callers must check both.
		/// </summary>
		public static String ObjectToJSON(BaseNotificationMessage msg, ref String strError)
		{
			try
			{
				Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
				serializer.Converters.Add(new Newtonsoft.Json.Converters.JavaScriptDateTimeConverter());
				serializer.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
				var jsonSettings = new Newtonsoft.Json.JsonSerializerSettings();
				jsonSettings.TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All;
				// The output is indented. Only jsonSettings is passed here, so the serializer
				// built above does not shape this output.
				var json = Newtonsoft.Json.JsonConvert.SerializeObject(msg, Newtonsoft.Json.Formatting.Indented, jsonSettings);
				return json;
			}
			catch (Exception er)
			{
				strError = er.ToString();
			}
			return null;
		}
		
		/// <summary>
		/// Parses a string produced with $type names back into its concrete message type. The work
		/// is done by MembaseJsonSerializer, which rejects disallowed type names before any object
		/// is created. A rejected type, malformed JSON or a null string all end in the catch block,
		/// which fills strError with a "JSONToObject:" prefix and returns null.
		/// </summary>
		public static BaseNotificationMessage JSONToObject(String json, ref String strError)
		{
			MembaseJsonSerializer<BaseNotificationMessage> sr = new MembaseJsonSerializer<BaseNotificationMessage>(new DynamicContractResolver());
			try
			{
				Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
				serializer.Converters.Add(new Newtonsoft.Json.Converters.JavaScriptDateTimeConverter());
				serializer.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
				var msg = sr.FromJson<BaseNotificationMessage>(json);
				return msg;
			}
			catch (Exception er)
			{
				strError = string.Format("JSONToObject: {0}",er.ToString());
			}
			return null;
		}
		/// <summary>
		/// Produces plain JSON with no $type entries, for consumers that only need the data. The
		/// method returns null both for a null input and when serialization throws, so a null
		/// result does not tell you which of the two happened.
		/// </summary>
		public static String SerializeNotHandlingType(object obj)
		{
			var jsonSettings = new Newtonsoft.Json.JsonSerializerSettings();
			jsonSettings.TypeNameHandling = Newtonsoft.Json.TypeNameHandling.None;
			if (obj == null) return null;
			try
			{
				return Newtonsoft.Json.JsonConvert.SerializeObject(obj, jsonSettings);
			}
			catch (Exception)
			{
				return null;
			}
			
		}

	}

/// <summary>
/// Wraps Json.NET with a fixed contract resolver and full type-name handling. T bounds which types
/// FromJson and ToJson accept, and it also forms the core of the allow-list used for $type names.
/// </summary>
public class MembaseJsonSerializer<T>
{
	private Newtonsoft.Json.Serialization.IContractResolver resolver;

	public MembaseJsonSerializer(Newtonsoft.Json.Serialization.IContractResolver resolver)
	{
		this.resolver = resolver;
	}

	/// <summary>
	/// Only proceeds when R is T or a subtype of T. Otherwise it throws NotImplementedException.
	/// The JSON is parsed twice: once by CheckTypeNames to vet every $type, then by
	/// DeserializeObject. Deserialization therefore never starts if any type name fails the check.
	/// </summary>
	public R FromJson<R>(object json)
	{
		if (typeof(T).IsAssignableFrom(typeof(R)))
		{
			CheckTypeNames(json.ToString());
			return (R) Newtonsoft.Json.JsonConvert.DeserializeObject(json.ToString(), new Newtonsoft.Json.JsonSerializerSettings()
			{
				ContractResolver = this.resolver, 
				TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All
			});
		}
		throw new NotImplementedException("Type is not assignable.");
	}

	private static readonly Newtonsoft.Json.Serialization.DefaultSerializationBinder typeBinder = new Newtonsoft.Json.Serialization.DefaultSerializationBinder();

	/// <summary>
	/// Walks every descendant token of the root object or array, looking for properties named
	/// "$type". A non-string or null type name, or a name that resolves to a type outside the
	/// allow-list, throws a JsonSerializationException. The exception names the type. A root that
	/// is a bare value rather than a container has no $type to inspect, so the method returns
	/// without checking.
	/// </summary>
	private static void CheckTypeNames(string json)
	{
		var root = Newtonsoft.Json.Linq.JToken.Parse(json) as Newtonsoft.Json.Linq.JContainer;
		if (root == null) return;
		foreach (var token in root.Descendants())
		{
			var prop = token as Newtonsoft.Json.Linq.JProperty;
			if (prop == null || prop.Name != "$type") continue;
			string typeName = (string)prop.Value;
			if (typeName == null || !IsAllowedType(ResolveTypeName(typeName)))
				throw new Newtonsoft.Json.JsonSerializationException(string.Format("Type '{0}' is not allowed.", typeName));
		}
	}

	/// <summary>
	/// Splits an assembly-qualified name at the first comma that lies outside square brackets, then
	/// asks the default binder to load the type. For example, in
	/// "System.Collections.Generic.List`1[[System.String, mscorlib]], mscorlib" the comma after
	/// System.String sits at depth 2 and is skipped. The split happens at the comma after the
	/// closing brackets, which gives the type name
	/// "System.Collections.Generic.List`1[[System.String, mscorlib]]" and the assembly "mscorlib".
	/// A name with no top-level comma is bound with a null assembly.
	/// </summary>
	private static Type ResolveTypeName(string fullName)
	{
		int depth = 0;
		for (int i = 0; i < fullName.Length; i++)
		{
			char c = fullName[i];
			if (c == '[') depth++;
			else if (c == ']') depth--;
			else if (c == ',' && depth == 0)
				return typeBinder.BindToType(fullName.Substring(i + 1).Trim(), fullName.Substring(0, i).Trim());
		}
		return typeBinder.BindToType(null, fullName.Trim());
	}

	/// <summary>
	/// Decides recursively which resolved types may appear in $type. Arrays are judged by their
	/// element type. Generic types are allowed only when they are List&lt;&gt; or
	/// Dictionary&lt;,&gt; and every type argument is itself allowed. Anything else must be a T
	/// subtype, a primitive, an enum, string, DateTime, TimeSpan or decimal. So
	/// Dictionary&lt;string, string[]&gt; passes, because string and string[] both pass, and
	/// List&lt;DayOfWeek&gt; passes because DayOfWeek is an enum.
	/// </summary>
	private static bool IsAllowedType(Type type)
	{
		// A type name the binder could not resolve arrives here as null and is refused.
		if (type == null) return false;
		if (type.IsArray) return IsAllowedType(type.GetElementType());
		if (type.IsGenericType)
		{
			var def = type.GetGenericTypeDefinition();
			if (def != typeof(List<>) && def != typeof(Dictionary<,>)) return false;
			foreach (var arg in type.GetGenericArguments())
				if (!IsAllowedType(arg)) return false;
			return true;
		}
		return typeof(T).IsAssignableFrom(type) || type.IsPrimitive || type.IsEnum || type == typeof(string)
			|| type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(decimal);
	}

	/// <summary>
	/// Serializes compactly with $type names using the same resolver. obj must be non-null, because
	/// its runtime type is checked against T. A type outside T throws NotImplementedException.
	/// </summary>
	public string ToJson(object obj)
	{
		if (typeof(T).IsAssignableFrom(obj.GetType()))
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonSerializerSettings() { ContractResolver = this.resolver, TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All });
		}
		throw new NotImplementedException("Type is not assignable.");
	}
}

/// <summary>
/// Returns the base resolver's properties unchanged, so serialization follows the default Json.NET
/// rules, including the DataContract and DataMember attributes on these types.
/// </summary>
public class DynamicContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
{
	protected override System.Collections.Generic.IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
	{
		var props = base.CreateProperties(type, memberSerialization);
		return props;
	}
}
	[ServiceContract]
	public interface ITSNS
	{
		/// <summary>
		/// PutCommand is exposed as a web POST with a wrapped request body and a JSON response. The
		/// request and the result are both strings, so message JSON such as ObjectToJSON output
		/// travels through this one operation.
		/// </summary>
		[OperationContract]
		[System.ServiceModel.Web.WebInvoke(Method = "POST",
			BodyStyle = System.ServiceModel.Web.WebMessageBodyStyle.WrappedRequest,
			ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
		String PutCommand(String jSONReq);
		[OperationContract]
		List<String> PutCommandList(List<String> lstOfMsg);
		[OperationContract]
		void PutCommandListMessage(List<BaseNotificationMessage> lstOfMsg);
		[OperationContract]
		[System.ServiceModel.Web.WebInvoke(Method = "POST",
			BodyStyle = System.ServiceModel.Web.WebMessageBodyStyle.WrappedRequest,
			ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json)]
		List<UserToken> GetToken(String strSearchText = null);
		[OperationContract]
		void DeleteByTokenID(String strTokenID);
		[OperationContract]
		List<ServiceProperties> GetServiceProperties(int nServiceID);
		
		[OperationContract]
		List<LicenseProperties> GetLicenseProperties();
		[OperationContract]
		List<TSNSNotificationSetting> GetNotificationSetting(String strSearchText = null);
		[OperationContract]
		void DeleteNotificationSetting(List<String> lstOfUsername);
	}

	[Serializable]
	[DataContract]
	public enum SendTypeFlag
	{
		ServiceGroup = 1,
		LoginName = 2,
		ProfileName = 4,
		TokenID = 8,
		OSName = 0x10
	}
	
	/// <summary>
	/// This record describes one registered device token together with the user, app and device
	/// details stored for it.
	/// </summary>
	[Serializable]
	[DataContract]
	public class UserToken : BaseNotificationMessage
	{
		[DataMember]
		public String TokenID;
		[DataMember]
		public String Username;
		[DataMember]
		public String BrokerName;
		[DataMember]
		public String PackageName;
		[DataMember]
		public int ServiceID;
		[DataMember]
		public String ServiceName;
		[DataMember]
		public String DeviceName;
		[DataMember]
		public String OS;
		[DataMember]
		public String OSVersion;
		[DataMember]
		public String AppName;
		[DataMember]
		public String AppVersion;
		[DataMember]
		public String AGChartVersion;
		[DataMember]
		public String DeviceType;
		[DataMember]
		public String ScreenResolution;
		[DataMember]
		public DateTime UpdateTime;
	}

	[Serializable]
	[DataContract]
	public class ListOfUserToken : BaseNotificationMessage
	{
		[DataMember]
		public UserToken[] UserTokens;
	}

	/// <summary>
	/// A job names a message type and subtype, a set of weekdays and a daily window given as
	/// time-of-day TimeSpans. Those field types are all on the allow-list in IsAllowedType: the
	/// DayOfWeek list passes as a List of an enum.
	/// </summary>
	[Serializable]
	[DataContract]
	public class MonitorJob : BaseNotificationMessage
	{
		[DataMember]
		public String JobID;
		[DataMember]
		public String JobName;
		[DataMember]
		public String MessageType;
		[DataMember]
		public String MessageSubType;
		[DataMember]
		public List<DayOfWeek> DayOfWeek;
		[DataMember]
		public TimeSpan StartTime;
		[DataMember]
		public TimeSpan EndTime;
	}
	[Serializable]
	[DataContract]
	public class ListOfMonitorJob : BaseNotificationMessage
	{
		[DataMember]
		public MonitorJob[] MonitorJobs;
	}
}
