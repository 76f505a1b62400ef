// Stand-in for JsonFx.Json.JsonReader (JsonFx 1.x): parsing handed on to Newtonsoft.Json, values given back in JsonFx's shapes.
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    public static class JsonReader
    {
        public static T Deserialize<T>(string value) => (T)Deserialize(value, typeof(T));

        public static object Deserialize(string value) => Deserialize(value, typeof(object));

        public static object Deserialize(string value, Type type)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            using var reader = new JsonTextReader(new StringReader(value)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
            return ToType(JToken.ReadFrom(reader, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore }), type);
        }

        // The shape asked for: the plain shape when it fits, a typed array element by element, else Newtonsoft's conversion.
        static object ToType(JToken token, Type type)
        {
            object plain = Plain(token);
            if (plain == null || type.IsInstanceOfType(plain)) return plain;
            if (type.IsArray && token is JArray items)
            {
                var array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(ToType(items[i], type.GetElementType()), i);
                return array;
            }
            return token.ToObject(type);
        }

        // Objects -> Dictionary<string,object>; arrays -> T[] when every element has one type T, else object[];
        // whole numbers -> int, long if too big, decimal beyond; other numbers -> double; true/false -> bool.
        static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JTokenType.Array:
                    object[] items = token.Select(Plain).ToArray();
                    Type type = items.Length > 0 && items.All(i => i != null && i.GetType() == items[0].GetType()) ? items[0].GetType() : typeof(object);
                    var array = Array.CreateInstance(type, items.Length);
                    Array.Copy(items, array, items.Length);
                    return array;
                case JTokenType.Integer:
                    object number = ((JValue)token).Value;
                    if (number is long whole) return whole >= int.MinValue && whole <= int.MaxValue ? (int)whole : (object)whole;
                    return (decimal)(BigInteger)number;
                default:
                    return ((JValue)token).Value;  // string, double, bool, null
            }
        }
    }
}
