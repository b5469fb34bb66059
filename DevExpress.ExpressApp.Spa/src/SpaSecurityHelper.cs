/*
 * Lists the names of the members of an object's type that the security check reports as not
 * readable for that object.
 */
using System;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa
{
    public static class SpaSecurityHelper
    {
        public static List<string> GetProtectedMembers(this object obj)
        {
            List<string> protectedMembers = new List<string>();
            string fullName = obj.GetType().FullName;
            // Each member of the type info found by the runtime type's full name is checked
            // against this exact object.
            var typeInfo = XafTypesInfo.Instance.FindTypeInfo(fullName);
            foreach (var member in typeInfo.Members)
            {
                bool hasAccess = DataManipulationRight.CanRead(typeInfo.Type, member.Name, obj, null, null);
                if (!hasAccess) {
                    protectedMembers.Add(member.Name);
                }
            }
            return protectedMembers;
        }
    }
}
