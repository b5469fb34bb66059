/*
 * Writes enum values to JSON as lowercase invariant member-name strings, and leaves reading to
 * StringEnumConverter.
 */
using System;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa {
    public class EnumToLowerStringConverter : StringEnumConverter {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            writer.WriteValue(value.ToString().ToLowerInvariant());
        }
    }
}
