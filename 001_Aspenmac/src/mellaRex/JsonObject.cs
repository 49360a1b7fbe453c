using Newtonsoft.Json.Linq;

namespace mellaRex
{
    /// <summary>A JSON object sent by the client; a member it lacks reads as null.</summary>
    public class JsonObject
    {
        private readonly JObject _obj;

        public JsonObject(string json)
        {
            _obj = JObject.Parse(json);
        }

        public JToken this[string key]
        {
            get { return _obj[key]; }
        }
    }
}
