// Stand-in for JsonFx.Json.JsonWriter (JsonFx 1.x): writing handed on to Newtonsoft.Json, compact, with non-ASCII and '<' escaped.
using Newtonsoft.Json;

namespace JsonFx.Json
{
    public static class JsonWriter
    {
        public static string Serialize(object value)
        {
            var settings = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii };
            return JsonConvert.SerializeObject(value, Formatting.None, settings).Replace("<", "\\u003c");  // '<' only occurs inside strings
        }
    }
}
