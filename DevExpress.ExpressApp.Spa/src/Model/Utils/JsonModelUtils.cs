/*
 * Lookup helpers over the JSON application config that select a device branch, a view by its id,
 * or the navigation object, each returning null when the item is absent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;

namespace DevExpress.ExpressApp.Spa.Model.Utils {
    internal static class JsonModelUtils {
        /// <summary>
        /// Searches the config's "views" array; a missing or non-array "views" gives null.
        /// </summary>
        public static JObject FindView(string viewId, JObject appConfig) {
            if (appConfig != null) {
                return FindView(viewId, appConfig["views"] as JArray);
            }
            return null;
        }
        public static JObject FindView(string viewId, JArray views) {
            if (views != null) {
                foreach (var view in views) {
                    // Only object entries whose "id" value equals viewId match, so a non-string id
                    // does not match.
                    if (view is JObject && ((JObject)view).TryGetValue("id", out var viewIdVal) && viewId.Equals(((JValue)viewIdVal).Value)) {
                        return (JObject)view;
                    }
                }
            }
            return null;
        }

        public static JObject GetGlobalDeviceApplicationConfig(DeviceTypes targetDevice, JObject globalMultipleApplicationConfig) {
            // The device key is the lowercased enum name; for example, DeviceTypes.Web looks up
            // "web".
            if (globalMultipleApplicationConfig.TryGetValue(targetDevice.ToString().ToLower(), out var globalConfigForTargetDevice) ){
                return (JObject)globalConfigForTargetDevice;
            }
            return null;
        }

        public static JObject FindNavigation(JObject appConfig) {
            // Returns null when "navigation" is missing or is not an object.
            return appConfig["navigation"] as JObject;
        }

    }
}
