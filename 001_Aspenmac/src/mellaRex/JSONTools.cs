using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IIQInvestService;
using ELNODOR.ChartAdapter.Message;
using SelreVel.Core.API.TSC;

namespace mellaRex
{
    /// <summary>
    /// The gateway's messages to and from the client as JSON: one object a message, its class named in
    /// "MsgName". Only the message classes of the gateway (BaseAspenMessage and its kin) and the chart client's
    /// chart, quote and matrix requests are known by name.
    /// </summary>
    public static class JSONTools
    {
        public const string MSG_NAME = "MsgName";

        private static Dictionary<string, Type> _msgTypes;

        private static Dictionary<string, Type> MsgTypes
        {
            get
            {
                if (_msgTypes == null)
                {
                    var types = new Dictionary<string, Type>();
                    foreach (var assembly in new[] { typeof(BaseAspenMessage).Assembly, typeof(JSONTools).Assembly, typeof(BravilioChartRequest).Assembly })
                    {
                        foreach (Type t in assembly.GetTypes())
                        {
                            if ((typeof(BaseAspenMessage).IsAssignableFrom(t) || typeof(BravilioChartRequest).IsAssignableFrom(t)
                                || typeof(BravilioMatrixRequest).IsAssignableFrom(t) || t == typeof(BravilioQuoteRequest)) && !t.IsAbstract)
                                types[t.Name] = t;
                        }
                    }
                    _msgTypes = types;
                }
                return _msgTypes;
            }
        }

        /// <summary>The message as JSON (with its MsgName if withMsgName); null, with the reason in info, if it can't be.</summary>
        public static string ObjectToJSON(object msg, out string info, bool withMsgName)
        {
            info = null;
            try
            {
                if (msg is BaseAspenMessage && !MsgTypes.ContainsKey(msg.GetType().Name))
                {
                    info = "unknown message " + msg.GetType().Name;
                    return null;
                }
                JObject json = JObject.FromObject(msg, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                if (withMsgName)
                    json.AddFirst(new JProperty(MSG_NAME, msg.GetType().Name));
                return json.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                info = ex.Message;
                return null;
            }
        }

        public static string ObjectToJSON(object msg, ref string strError)
        {
            string info;
            string json = ObjectToJSON(msg, out info, false);
            if (json == null)
                strError = info;
            return json;
        }

        /// <summary>a request's bar width, {"WidthType":"MINUTE","BarWidth":5} (and PFMethod, PFBoxSize, PFReversal for the price-unit
        /// widths): BarWidthVal is made only through its constructors</summary>
        private class BarWidthConverter : JsonConverter<BarWidthVal>
        {
            public override bool CanWrite
            {
                get { return false; }
            }

            public override BarWidthVal ReadJson(JsonReader reader, Type objectType, BarWidthVal existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;
                JObject width = JObject.Load(reader);
                return new BarWidthVal(width["WidthType"].ToObject<BarWidthVal.BarWidthType>(), (int?)width["BarWidth"] ?? 1,
                    width["PFMethod"] == null ? BarWidthVal.DefaultPFMethod : width["PFMethod"].ToObject<BarWidthVal.PointAndFigureMethod>(),
                    (decimal?)width["PFBoxSize"] ?? BarWidthVal.DefaultBoxSize, (int?)width["PFReversal"] ?? BarWidthVal.DefaultReversal);
            }

            public override void WriteJson(JsonWriter writer, BarWidthVal value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>the client's requests as read from their JSON</summary>
        private static readonly JsonSerializer Reader = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new BarWidthConverter() } });

        /// <summary>The message a client's JSON line names in MsgName; null, with the reason in info, if none.</summary>
        public static object JSONToObject(string json, out string info)
        {
            info = null;
            try
            {
                JObject obj = JObject.Parse(json);
                string name = (string)obj[MSG_NAME];
                Type type;
                if (name == null || !MsgTypes.TryGetValue(name, out type))
                {
                    info = "unknown message " + (name ?? "(no " + MSG_NAME + ")");
                    return null;
                }
                obj.Remove(MSG_NAME);
                return obj.ToObject(type, Reader);
            }
            catch (Exception ex)
            {
                info = ex.Message;
                return null;
            }
        }
    }
}
