/*
 * Adjusts Json.NET output for XAF persistent objects. TypesInfoContractResolver keeps only
 * visible, known members that are not collections. It replaces stream-typed members with a
 * StreamValueProvider, which writes a URL for fetching the stream instead of the data itself.
 */
using System;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Spa.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DevExpress.ExpressApp.Spa.AspNetCore {
    public class StreamValueProvider : IValueProvider {
        private IMemberInfo memberInfo;
        private Object GetObjectKey(Object target) {
            return BaseObjectSpace.GetKeyValueAsString(XafTypesInfo.Instance, target);
        }
        /// <summary>
        /// The URL is built from the object's full type name, its key as a string, the member name
        /// and a hash of the member's current value.
        /// </summary>
        public Object GetValue(Object target) {
            var objectKey = GetObjectKey(target);
            return StreamHelper.BuildStreamUrl(target.GetType().FullName, objectKey, memberInfo.Name, StreamHelper.GetByteArrayHash(memberInfo.GetValue(target)));
        }
        public void SetValue(Object target, Object value) {
        }
        public StreamValueProvider(IMemberInfo memberInfo) {
            this.memberInfo = memberInfo;
        }
    }
    public class TypesInfoContractResolver : DefaultContractResolver {
        protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) {
            var typeInfo = XafTypesInfo.Instance.FindTypeInfo(type);
            if(typeInfo != null && typeInfo.IsPersistent) {
                var properties = base.CreateProperties(type, memberSerialization);
                // Loops over a copy because properties are removed from the original list inside
                // the loop.
                foreach(var jsonProperty in new System.Collections.Generic.List<JsonProperty>(properties)) {
                    var memberInfo = typeInfo.FindMember(jsonProperty.PropertyName);
                    if(memberInfo != null && StreamHelper.IsStreamingType(memberInfo.MemberType)) {
                        jsonProperty.PropertyType = typeof(Object);
                        jsonProperty.ValueProvider = new StreamValueProvider(memberInfo);
                    }
                    // A property is dropped when XAF has no member of that name, when the member
                    // is a list other than byte[], or when the member is not visible.
                    if(memberInfo == null || (memberInfo.IsList && memberInfo.MemberType != typeof(byte[])) || !memberInfo.IsVisible) {
                        properties.Remove(jsonProperty);
                    }
                }
                return properties;
            }
            // Types that XAF doesn't know, or that are not persistent, keep the default contract.
            return base.CreateProperties(type, memberSerialization);
        }
    }
}
