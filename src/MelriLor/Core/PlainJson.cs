using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace MelriLor.Core
{
    /// <summary>
    /// JSON over plain containers, handed on to Newtonsoft.Json. Reading gives
    /// Dictionary&lt;string, object&gt; for objects, List&lt;object&gt; for arrays, long for whole
    /// numbers, double for other numbers, string, bool and null; enums are written as their names.
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Returns null for null or malformed text.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }

            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                {
                    JToken token = JToken.ReadFrom(reader);
                    return reader.Read() ? null : ToPlain(token);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// applyFormatting indents the output. Characters outside ASCII are written as \u escapes
        /// unless disableCharacterReEncoding is set. Returns null when the value cannot be written.
        /// </summary>
        public static string Serialize(object obj, bool applyFormatting = false, bool disableCharacterReEncoding = false)
        {
            var settings = new JsonSerializerSettings
            {
                Formatting = applyFormatting ? Formatting.Indented : Formatting.None,
                StringEscapeHandling = disableCharacterReEncoding ? StringEscapeHandling.Default : StringEscapeHandling.EscapeNonAscii,
                Converters = { new StringEnumConverter() },
            };
            try
            {
                return JsonConvert.SerializeObject(obj, settings);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
                case JTokenType.Array:
                    return token.Select(ToPlain).ToList();
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
