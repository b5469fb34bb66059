/*
 * Registers a custom accessor compiler with DevExtreme data loading. The compiler turns three
 * synthetic member names that SpaApplicationController puts in its select list into expression
 * trees, because they are not plain property access. It returns null for types that XafTypesInfo
 * does not know and for any other name, so it builds no accessor for them.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Spa;
using DevExpress.Xpo;
using DevExtreme.AspNet.Data.Helpers;


namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
    public class DataLoaderInitializer {
        public static void RegisterCustomAccessorCompilers() {
            CustomAccessorCompilers.Register((target, accessorText) => {
                Type type = target.Type;
                ITypeInfo info = XafTypesInfo.Instance.FindTypeInfo(type);
                if(info == null)
                    return null;
                if(accessorText == SpaApplicationController.OptimisticLockFieldInDataLayerField) {
                    // The lock field is read by name through GetPropertyValue after a cast to
                    // PersistentBase, and that cast throws when the compiled expression runs on an
                    // object of any other type.
                    return Expression.Call(Expression.Convert(target, typeof(PersistentBase)), "GetPropertyValue", null, Expression.Constant(SpaApplicationController.OptimisticLockFieldInDataLayerField));
                }
                if(accessorText == SpaApplicationController.TypePropertyName) {
                    MethodInfo methodInfo = typeof(SpaStringExtensions).GetMethod("ToClientIdentifier", BindingFlags.Static | BindingFlags.Public);
                    // Builds target.GetType().FullName and passes it through ToClientIdentifier,
                    // so the object's runtime type is reported rather than the declared type.
                    Expression typeName = Expression.Property(Expression.Call(target, "GetType", null, null), "FullName");
                    return Expression.Call(null, methodInfo, typeName);
                }
                if(accessorText == SpaApplicationController.ProtectedMembersPropertyName) {
                    // Protected members are computed per object by
                    // SpaSecurityHelper.GetProtectedMembers, which receives the target itself.
                    MethodInfo methodInfo = typeof(SpaSecurityHelper).GetMethod("GetProtectedMembers", BindingFlags.Static | BindingFlags.Public);
                    return Expression.Call(null, methodInfo, target);
                }
                return null;
            });
        }
    }
}
