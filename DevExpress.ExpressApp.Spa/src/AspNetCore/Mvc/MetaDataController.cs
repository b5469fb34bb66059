/*
 * Serves the client application configuration at GET metadata/appconfig. It parses the device name
 * case-insensitively into DeviceTypes, using Any when the name is empty, and asks the provider for
 * the model. When that model is a JObject it is shrunk. Platform sections whose name does not
 * occur in the device name are set to null. In each kept section, every command found inside a
 * toolbar or app bar moves into a shared commandDefinitions array. Its place keeps only its id, or
 * its diff from the first definition with that id.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
    [Route(MetaDataControllerRoute)]
    public class MetaDataController : ControllerBase {
        public const string MetaDataControllerRoute = "metadata";
        private IClientApplicationConfigProvider applicationConfigProvider;
        public MetaDataController(IClientApplicationConfigProvider applicationConfigProvider) {
            this.applicationConfigProvider = applicationConfigProvider;
        }
        [HttpGet("appconfig")]
        public object AppConfig(string url, string device) {
            // Enum.Parse throws for a name that is not a DeviceTypes member.
            DeviceTypes devicesType = string.IsNullOrEmpty(device) ? DeviceTypes.Any : (DeviceTypes)Enum.Parse(typeof(DeviceTypes), device, true);

            object appConfig = applicationConfigProvider.GetClientApplicationModel(url, devicesType);
            return OptimizeConfig(appConfig, devicesType);
        }

        private object OptimizeConfig(object appConfig, DeviceTypes devicesType) {
            // Other config shapes are returned untouched.
            if(appConfig is JObject) {
                var optimizer = new ApplicationConfigOptimizer();
                return optimizer.CreateOptimizedConfigForPlatforms((JObject)appConfig, devicesType);
            }
            return appConfig;
        }
    }

    internal class ApplicationConfigOptimizer {
        /// <summary>
        /// Recursive diff keyed by "id": it returns null when the tokens are deeply equal, and
        /// otherwise only what changed. Example: base {id:"a",text:"X",icon:"i"} and new
        /// {id:"a",text:"Y",icon:"i"} give {id:"a",text:"Y"}. Keys present only in the base are not
        /// reported.
        /// </summary>
        public JToken CalcDiffs(JToken newData, JToken baseData) {
            if(JToken.DeepEquals(newData, baseData))
                return null;
            JToken result;
            switch(newData.Type) {
                case JTokenType.Object:
                    result = new JObject();
                    // The id is copied even when unchanged, so the client can match the diff to
                    // its definition.
                    var newId = (string)newData["id"];
                    ((JObject)result).Add("id", newId);
                    var newObj = (JObject)newData;
                    var baseObj = (JObject)baseData;
                    var missingKeys = newObj.Properties().Select(n => n.Name).Except(baseObj.Properties().Select(n => n.Name));
                    // Keys whose value equals the base value are left out of the result.
                    var sameKeys = newObj.Properties().Where(n => JToken.DeepEquals(n.Value, baseData[n.Name])).Select(n => n.Name);
                    foreach(var key in missingKeys) {
                        result[key] = newData[key];
                    }
                    // Keys present in both but with different values are diffed recursively.
                    var anotherKeys = newObj.Properties().Select(n => n.Name).Except(missingKeys).Except(sameKeys);
                    foreach(var key in anotherKeys) {
                        result[key] = CalcDiffs(newObj[key], baseObj[key]);
                    }
                    break;
                // Array elements are matched by their "id". Unchanged matches are dropped,
                // unmatched new elements are copied whole, and base elements absent from the new
                // array are not reported. The foreach cast throws if an element is not an object.
                case JTokenType.Array:
                    var newArr = newData as JArray;
                    var baseArr = baseData as JArray;
                    var array = new JArray();
                    foreach(JObject newItem in newArr) {
                        var baseItem = baseArr.FirstOrDefault(n => ((JObject)n).Value<string>("id") == newItem.Value<string>("id"));
                        if(baseItem != null) {
                            var diff = CalcDiffs(newItem, baseItem);
                            if(diff != null) {
                                array.Add(diff);
                            }
                        }
                        else {
                            array.Add(newItem);
                        }
                    }
                    result = array;
                    break;
                // Primitive values that differ are returned whole.
                default:
                    result = newData;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Works on a deep clone, so the provider's object is never modified. A top-level property
        /// is kept when the lowercased device name contains its name as a substring and its value
        /// is an object; otherwise the value becomes null.
        /// </summary>
        public JObject CreateOptimizedConfigForPlatforms(JObject sourceConfig, DeviceTypes devicesTypeFilter) {
            JObject result = (JObject)sourceConfig.DeepClone();
            string deviceName = devicesTypeFilter.ToString().ToLower();
            foreach(JProperty platformToken in result.Children()) {
                if(deviceName.Contains(platformToken.Name) && platformToken.Value is JObject)
                    CreateOptimizedConfigForPlatform((JObject)platformToken.Value);
                else
                    platformToken.Value = null;
            }
            return result;
        }
        private JObject CreateOptimizedConfigForPlatform(JObject platformConfig) {
            // Toolbars and commands are collected into lists first, so the tree is not enumerated
            // while the loop below detaches and re-adds nodes.
            var toolbars = new List<JObject>(platformConfig.Children().SelectMany(FindAllToolbars));
            var commands = new List<object>(toolbars.SelectMany(FindAllCommands));
            var uniqueCommands = new Dictionary<string, JObject>();
            // The first command seen with an id becomes its definition. Its diff with itself is
            // null, so its old place gets just the id string. Later commands with that id get the
            // id when identical, or a diff object. Each replacement is appended to the parent, so
            // inside an array it moves to the end.
            foreach(JObject command in commands) {
                var commandId = (string)command["id"];
                var parent = command.Parent;
                // The detached command is the one stored as the definition; it is not cloned.
                command.Remove();
                if(!uniqueCommands.ContainsKey(commandId))
                    uniqueCommands[commandId] = command;
                var diff = (JObject)CalcDiffs(command, uniqueCommands[commandId]);
                if(diff == null) {
                    parent.Add(commandId);
                }
                else
                    parent.Add(diff);
            }
            // Definitions are added under commandDefinitions in first-seen order.
            platformConfig.Add("commandDefinitions", new JArray(uniqueCommands.Values.ToArray()));
            return platformConfig;
        }
        /// <summary>
        /// Depth-first search for objects whose type is xaf-toolbar or xaf-appbar. The search does
        /// not descend into a toolbar once it is found.
        /// </summary>
        IEnumerable<JObject> FindAllToolbars(JToken item) {
            if(item is JProperty)
                return ((JProperty)item).Value.SelectMany(FindAllToolbars);
            if(item is JObject) {
                if(((JObject)item).ContainsKey("type")) {
                    if(((string)((JObject)item)["type"]) == "xaf-toolbar" || ((string)((JObject)item)["type"]) == "xaf-appbar")
                        return new[] { (JObject)item };
                }
                return ((JObject)item).Children().SelectMany(FindAllToolbars);
            }
            return Enumerable.Empty<JObject>();
        }

        IEnumerable<object> FindAllCommands(JToken item) {
            if(item is JProperty)
                return ((JProperty)item).Value.SelectMany(FindAllCommands);
            if(item is JObject) {
                // Any type containing "command." counts as a command, and its own children are not
                // searched further.
                if(((JObject)item).ContainsKey("type") && ((string)((JObject)item)["type"]).Contains("command."))
                    return new[] { item };
                return ((JObject)item).Children().SelectMany(FindAllCommands);
            }
            return Enumerable.Empty<object>();
        }
    }
}
