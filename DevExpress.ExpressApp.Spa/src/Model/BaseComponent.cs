/*
 * Keeps every component property as one entry in a single string-keyed dictionary and writes that
 * dictionary, not the CLR properties, as the JSON object. Subclasses expose typed properties that
 * call SetPropertyValue and GetPropertyValue with the same key as their JsonProperty name, so the
 * dictionary key is what reaches the output. The converter's CanConvert accepts subclasses too.
 * Diff computation is handed to ClientDiffsCalculator, with this component as the source.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DevExpress.ExpressApp.Spa.Actions;
using DevExpress.ExpressApp.Spa.Model.Utils;

namespace DevExpress.ExpressApp.Spa.Model {
    [JsonConverter(typeof(BaseComponent.ComponentJsonSerializer))]
    public class BaseComponent {
        public const string KeyName = "id";
        private IDictionary<string, object> values = new Dictionary<string, object>();
        [JsonProperty(PropertyName = "id")]
        public string Id
        {
            get { return GetPropertyValue<string>(KeyName); }
            set { SetPropertyValue(KeyName, value); }
        }
        internal IDictionary<string, object> Values
        {
            get { return values; }
        }
        /// <summary>
        /// Returns default(T) when the key is absent, for example null for string or false for
        /// bool. A stored value of another type makes the cast throw, and so does a stored null
        /// when T is a value type.
        /// </summary>
        private T TryGetValue<T>(string key) {
            object value;
            if(values.TryGetValue(key, out value)) {
                return (T)value;
            }
            return default(T);
        }
        public void SetPropertyValue(string propertyName, object propertyValue) {
            // Indexer assignment adds or overwrites, so repeated sets keep one entry. Storing null
            // keeps the key present, unlike RemoveProperty.
            values[propertyName] = propertyValue;
        }
        public T GetPropertyValue<T>(string propertyName) {
            return TryGetValue<T>(propertyName);
        }
        public bool RemoveProperty(string propertyName) {
            return values.Remove(propertyName);
        }
        public IDictionary<string, object> MakeDiffs(BaseComponent defaultConfig, IDictionary<string, object> clientConfig = null) {
            return new Utils.ClientDiffsCalculator().MakeDiffs(this, defaultConfig, clientConfig);
        }
        public IDictionary<string, object> MakeDiffs(IDictionary<string, object> defaultConfig, IDictionary<string, object> clientConfig = null) {
            return new Utils.ClientDiffsCalculator().MakeDiffs(this, defaultConfig, clientConfig);
        }
        class ComponentJsonSerializer: JsonConverter {
            public override bool CanConvert(Type objectType) {
                return typeof(BaseComponent).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
                // Serialization is one-way: reading JSON into any component type throws.
                throw new NotSupportedException();
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
                IDictionary<string, object> values = ((BaseComponent)value).Values;
                serializer.Serialize(writer, values);
            }
        }
    }
}
