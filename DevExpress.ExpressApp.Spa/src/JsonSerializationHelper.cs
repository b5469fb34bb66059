/*
 * Converts JSON text to plain .NET values and objects to JSON with Newtonsoft.Json, and coerces
 * loosely typed values to a target type. Parsing turns JSON objects into dictionaries and arrays
 * into lists, recursively, and leaves other tokens as their raw values. Serialization uses the
 * shared static Formatting on every call.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Linq;
using DevExpress.Persistent.Base;
using System.ComponentModel;
using System.Globalization;

namespace DevExpress.ExpressApp.Spa {
    public class JsonSerializationHelper {
        public static Formatting Formatting;
        public object JTokenToObject(JToken token) {
            if(token.Type == JTokenType.Object)
                return token.Children<JProperty>()
                            .ToDictionary(prop => prop.Name,
                                          prop => JTokenToObject(prop.Value));

            if(token.Type == JTokenType.Array)
                return token.Select(JTokenToObject).ToList();

            // Integers come back as int when they fit and as long otherwise; for example, 5 gives
            // int 5 and 3000000000 gives a long.
            if(token.Type == JTokenType.Integer) {
                int val;
                if(!int.TryParse(((JValue)token).Value.ToString(), out val))
                    return long.Parse(((JValue)token).Value.ToString());
                return val;
            }

            return ((JValue)token).Value;
        }
        public object DeserializeObject(string obj) {
            return JTokenToObject(JToken.Parse(obj));
        }

        public static string Serialize(object obj, IContractResolver contractResolver = null)
        {
            // Members with default values are left out, and reference loops are skipped instead of
            // raising an error.
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                ContractResolver = contractResolver
            };

            return JsonConvert.SerializeObject(obj, Formatting, settings);
        }

        public static object ConvertTo(object result, Type type) {
            if(result == null) {
                return null;
            }
            if(result.GetType().IsAssignableFrom(type)) {
                result = Convert.ChangeType(result, type);
            } else {
                // Any conversion failure is swallowed and the input is returned unchanged; a Type
                // target is resolved by reading the value as a type name string.
                try {
                    if(typeof(Type).IsAssignableFrom(type)) {
                        return ReflectionHelper.GetType(result as string);
                    }
                    TypeConverter converter = TypeDescriptor.GetConverter(type);
                    result = converter.ConvertFromInvariantString(Convert.ToString(result, CultureInfo.InvariantCulture));
                } catch { }
            }

            return result;
        }
    }
}
