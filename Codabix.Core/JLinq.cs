/*
 * Parses JSON text into JObject, JToken or JArray through one shared reader setup. Each method
 * uses the overload without settings when loadSettings is null. Disposing the JsonTextReader in
 * the using block also closes its StringReader, because Json.NET closes input by default.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Codabix
{
    public static class JLinq
    {
        #region Öffentliche Methoden
        public static JObject ParseJObject(String value, JsonLoadSettings loadSettings = null)
        {
            using (var jsonTextReader = JLinq.CreateReader(value))
            {
                if (loadSettings == null)
                    return JObject.Load(jsonTextReader);

                return JObject.Load(jsonTextReader, loadSettings);
            }
        }


        public static JToken ParseJToken(String value, JsonLoadSettings loadSettings = null)
        {
            using (var jsonTextReader = JLinq.CreateReader(value))
            {
                if (loadSettings == null)
                    return JToken.Load(jsonTextReader);

                return JToken.Load(jsonTextReader, loadSettings);
            }
        }


        public static JArray ParseJArray(String value, JsonLoadSettings loadSettings = null)
        {
            using (var jsonTextReader = JLinq.CreateReader(value))
            {
                if (loadSettings == null)
                    return JArray.Load(jsonTextReader);

                return JArray.Load(jsonTextReader, loadSettings);
            }
        }
        #endregion

        #region Hilfsmethoden
        private static JsonTextReader CreateReader(String value)
        {
            var stringReader = new StringReader(value);
            var jsonTextReader = new JsonTextReader(stringReader);

            // Date-like strings stay plain strings instead of becoming DateTime values, so the
            // text is kept exactly as written.
            jsonTextReader.DateParseHandling = DateParseHandling.None;

            return jsonTextReader;
        }
        #endregion
    }
}
