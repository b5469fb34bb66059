/*
 * Picker modes for date-time, date-only or time-only input, serialized through
 * EnumToLowerStringConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using DevExpress.ExpressApp.Model;

namespace DevExpress.ExpressApp.Spa.Model {
    [JsonConverter(typeof(EnumToLowerStringConverter))]
    public enum PickerFormat {
        DateTime,
        Date,
        Time
    }
}
