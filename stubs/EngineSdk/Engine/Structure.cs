// Stand-in for the engine SDK: the JSON-backed structure that every layout and property bag
// derives from. Each typed member reads or writes one key of the structure's JSON object, so a
// structure and the engine's JSON stay the same thing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Qlik.Engine
{
    [JsonConverter(typeof(StructureConverter))]
    public class AbstractStructure
    {
        internal JObject J = new JObject();

        public T Get<T>(string path, T defaultValue = default(T))
        {
            var token = Find(path);
            return token == null || token.Type == JTokenType.Null ? defaultValue : (T)Json.From(token, typeof(T));
        }

        /// <summary>Every path to a JSON object below this one, written "/a/b".</summary>
        public IEnumerable<string> GetAllPropertyPaths(bool recursive = true)
        {
            var paths = new List<string>();
            void Walk(JToken token, string path)
            {
                foreach (var child in token.Children<JProperty>())
                {
                    var p = path + "/" + child.Name;
                    if (child.Value is JObject) { paths.Add(p); if (recursive) Walk(child.Value, p); }
                    else if (child.Value is JArray array && recursive)
                        for (var i = 0; i < array.Count; i++) if (array[i] is JObject) Walk(array[i], p + "/" + i);
                }
            }
            Walk(J, "");
            return paths;
        }

        internal JToken Find(string path)
        {
            JToken token = J;
            foreach (var part in path.Split(new[] { '/', '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                token = token is JArray array && int.TryParse(part, out var i) ? (i < array.Count ? array[i] : null) : (token as JObject)?[part];
                if (token == null) return null;
            }
            return token;
        }

        protected T G<T>(string key) => Get<T>(key);
        protected void S(string key, object value) => J[key] = Json.To(value);
        /// <summary>Structure under a key, created on first read so that nested setters write into this one.</summary>
        protected T N<T>(string key) where T : AbstractStructure, new()
        {
            if (!(J[key] is JObject)) J[key] = new JObject();
            return Json.Wrap<T>((JObject)J[key]);
        }

        public override string ToString() => J.ToString(Formatting.None);
    }

    internal static class Json
    {
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() },
            NullValueHandling = NullValueHandling.Ignore
        });

        internal static T Wrap<T>(JObject json) where T : AbstractStructure, new() => new T { J = json };

        internal static object From(JToken token, Type type)
        {
            if (typeof(AbstractStructure).IsAssignableFrom(type))
            {
                if (!(token is JObject o)) throw new InvalidOperationException("Not a structure: " + token);
                var s = (AbstractStructure)Activator.CreateInstance(type, true);
                s.J = o;
                return s;
            }
            var item = ItemType(type);
            if (item != null && typeof(AbstractStructure).IsAssignableFrom(item) && token is JArray array)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
                foreach (var t in array) list.Add(t.Type == JTokenType.Null ? null : From(t, item));
                if (!type.IsArray) return list;
                var result = Array.CreateInstance(item, list.Count);
                list.CopyTo(result, 0);
                return result;
            }
            return token.ToObject(type, Serializer);
        }

        internal static JToken To(object value)
        {
            switch (value)
            {
                case null: return JValue.CreateNull();
                case AbstractStructure s: return s.J;
                case JToken t: return t;
                case string str: return new JValue(str);
                case IEnumerable e: return new JArray(e.Cast<object>().Select(To));
                default: return JToken.FromObject(value, Serializer);
            }
        }

        private static Type ItemType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            if (!type.IsGenericType) return null;
            var def = type.GetGenericTypeDefinition();
            return def == typeof(IEnumerable<>) || def == typeof(List<>) || def == typeof(IList<>) || def == typeof(IReadOnlyCollection<>) || def == typeof(IReadOnlyList<>)
                ? type.GetGenericArguments()[0] : null;
        }
    }

    /// <summary>Writes a structure as its JSON object and reads one back around the object read.</summary>
    public class StructureConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(AbstractStructure).IsAssignableFrom(objectType);
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => ((AbstractStructure)value).J.WriteTo(writer);
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            reader.TokenType == JsonToken.Null ? null : Json.From(JObject.Load(reader), objectType);
    }
}
