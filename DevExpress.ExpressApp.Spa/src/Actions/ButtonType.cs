/*
 * Enumerates button styles for actions. The StringEnumConverter with EnumMember values makes
 * Json.NET write each member as its lowercase string, for example "danger" for Danger, instead of
 * its number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Spa.Actions {
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ButtonType {
        [EnumMember(Value = "normal")]
        Normal,
        [EnumMember(Value = "default")]
        Default,
        [EnumMember(Value = "back")]
        Back,
        [EnumMember(Value = "danger")]
        Danger,
        [EnumMember(Value = "success")]
        Success
    }
}
