namespace MelriLor.Core
{
    /// <summary>
    /// Thin wrapper so callers depend on the JSON and Deserialise names rather than on the
    /// underlying Json class directly.
    /// </summary>
    public class JSON
    {
        /// <summary>
        /// Serialise the specified object to JSON
        /// </summary>
        /// <param name="obj">The object to serialise</param>
        /// <param name="applyFormatting">Optionally apply any formatting/whitespace to the json string</param>
        /// <param name="disableCharacterReEncoding">Optionally disable re-encoding of any special characters</param>
        /// <returns>The JSON string, otherwise null if the obj is invalid so cannot be serialised</returns>
        public static string Serialise(object obj, bool applyFormatting = false, bool disableCharacterReEncoding = false)
        {
            // Arguments are forwarded unchanged; the summary above says a value that cannot be
            // serialised comes back as null.
            return Json.Serialize(obj, applyFormatting, disableCharacterReEncoding);
        }

        /// <summary>
        /// Deserialise the specified json object into a either a list or dictionary
        /// </summary>
        /// <param name="json">The JSON object to deserialise</param>
        /// <returns>A dictionary or list</returns>
        public static object Deserialise(string json)
        {
            // The result must be cast by the caller. AppsFlyerManager casts it to a dictionary and
            // treats any other shape as missing data.
            return Json.Deserialize(json);
        }
    }
}
