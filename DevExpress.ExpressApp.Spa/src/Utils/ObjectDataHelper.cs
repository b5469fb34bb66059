/*
 * Loads data for the SPA server from a new object space: a query for a whole type, one object by
 * key, or one property value of that object. The object space is handed back through
 * objectsToDispose. On success, the caller owns it and must dispose it after using the result. On
 * an exception, it is disposed here and the out value is set to null before rethrowing.
 */
using System;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp.Spa.Utils {
    public static class ObjectDataHelper {
        private static object GetPropertyValue(XafApplication application, object targetObject, string property) {
            var typeInfo = application.TypesInfo.FindTypeInfo(targetObject.GetType());
            var memberInfo = typeInfo.FindMember(property);

            var result = memberInfo.GetValue(targetObject);
            // Byte arrays are returned raw. Other values pass through the member's ValueConverter,
            // when present, to their storage form.
            if(memberInfo.MemberType != typeof(byte[])) {
                var valueConverterAttribute = memberInfo.FindAttribute<ValueConverterAttribute>();
                if(valueConverterAttribute != null) {
                    result = valueConverterAttribute.Converter.ConvertToStorageType(result);
                }
            }
            return result;
        }

        public static object GetObjectData(XafApplication application, string objectType, string id, string property, out IDisposable[] objectsToDispose) {
            var typeInfo = application.TypesInfo.FindTypeInfo(objectType);
            var objectSpace = application.CreateObjectSpace(typeInfo.Type);
            objectsToDispose = new IDisposable[] { objectSpace };
            object result = null;
            try {
                if(string.IsNullOrEmpty(id) && string.IsNullOrEmpty(property)) {
                    // With neither id nor property, the generic GetObjectsQuery<T> is found by
                    // name on the object space's runtime type. It is invoked with false and
                    // returns a query for the type.
                    var method = objectSpace.GetType().GetMethod("GetObjectsQuery");
                    var genericMethod = method.MakeGenericMethod(typeInfo.Type);
                    result = genericMethod.Invoke(objectSpace, new object[] { false });
                }
                else {
                    // The id text is converted to the key member's type. When no object is found,
                    // the result stays null and no property is read.
                    var objectKey = JsonSerializationHelper.ConvertTo(id, typeInfo.KeyMember.MemberType);
                    result = objectSpace.GetObjectByKey(typeInfo.Type, objectKey);
                    if(!string.IsNullOrEmpty(property) && result != null) {
                        result = GetPropertyValue(application, result, property);
                    }
                }
            }
            catch {
                foreach(var disposable in objectsToDispose) {
                    disposable.Dispose();
                }
                objectsToDispose = null;
                throw;
            }
            return result;
        }
    }
}
