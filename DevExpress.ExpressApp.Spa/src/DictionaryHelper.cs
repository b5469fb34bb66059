/*
 * Extension helpers that read typed values from a string-keyed dictionary.
 */
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa {
    public static class DictionaryHelper {
        public static T TryGetValue<T>(this IDictionary<string, object> values, string propertyName) {
            object val;
            // A missing key and a value of another type both give default(T); for example, a
            // stored int read as string gives null.
            if(values.TryGetValue(propertyName, out val) && val is T) {
                return (T)val;
            }
            return default(T);
        }
        public static T TryExtractValue<T>(this IDictionary<string, object> values, string propertyName) {
            T val = values.TryGetValue<T>(propertyName);
            // The key is removed even when its value had the wrong type.
            if(values.ContainsKey(propertyName)) {
                values.Remove(propertyName);
            }
            return val;
        }
    }
}
