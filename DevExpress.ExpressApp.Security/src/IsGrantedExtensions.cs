/*
 * Wraps SecurityStrategy in extension methods that ask whether Read, Write, Delete, Create or
 * navigation is allowed. Each call builds a PermissionRequest or NavigationPermissionRequest and
 * hands it to one of three IsGranted overloads: the current user, a given IPermissionPolicyUser,
 * or a given IPermissionPolicyRole. For each operation the overloads form a ladder. A generic
 * variant forwards typeof(T) to the Type variant, and a Type-only variant checks the type with no
 * object. A key variant loads the object from the logon object space, and an object variant takes
 * the type from the instance itself. Read, Write and Delete key and object checks go through the
 * two private IsGranted helpers, while navigation variants build their requests inline. No state
 * is kept here; everything comes from the SecurityStrategy passed in, chiefly its AdapterFacade
 * and LogonObjectSpace.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Data.Utils;
using DevExpress.Utils;

namespace DevExpress.ExpressApp.Security{
    public static class IsGrantedExtensions{
        /// <summary>
        /// Key-based helper shared by every Read, Write and Delete overload that takes a
        /// targetObjectKey. It first loads the object for type and key, then builds a
        /// PermissionRequest that carries both the type and the loaded object, so the check can
        /// depend on that object's data. Both objectSpace and targetObjectKey go through
        /// Guard.ArgumentNotNull before anything is loaded. The public callers always pass
        /// security.LogonObjectSpace as objectSpace.
        /// </summary>
        static bool IsGranted(this SecurityStrategy security, IPermissionPolicyUser targetUser, IPermissionPolicyRole targetRole, Type type, string operation, IObjectSpace objectSpace, object targetObjectKey, string memberName = null){
            Guard.ArgumentNotNull(objectSpace, "objectSpace");
            Guard.ArgumentNotNull(targetObjectKey, "targetObjectKey");
            // The lookup goes through the object space returned by
            // AdapterFacade.GetRealObjectSpace, but the request below still receives the caller's
            // objectSpace. These two object spaces can therefore differ, so changing either
            // argument needs care.
            var os = security.AdapterFacade.GetRealObjectSpace(objectSpace);
            var targetObject = os.GetObjectByKey(type, targetObjectKey);
            PermissionRequest request = new PermissionRequest(objectSpace, type, operation, targetObject, memberName);
            // The user is tested before the role, so if both were non-null the role would be
            // ignored. When both are null, the single-argument IsGranted overload runs, which is
            // the path used by the plain CanRead, CanWrite and CanDelete calls. Within this class,
            // callers pass at most one of the two.
            return targetUser != null ? security.IsGranted(request, targetUser) :
                   targetRole != null ? security.IsGranted(request, targetRole) : security.IsGranted(request);
        }
        /// <summary>
        /// Object-based counterpart of the helper above, used when the caller already holds the
        /// instance, so no lookup by key takes place. The request is built with the same arguments
        /// and dispatched in the same user-then-role-then-current order.
        /// </summary>
        static bool IsGranted(this SecurityStrategy security, IPermissionPolicyUser targetUser, IPermissionPolicyRole targetRole, string operation, IObjectSpace objectSpace, object targetObject, string memberName = null){
            Guard.ArgumentNotNull(objectSpace, "objectSpace");
            Guard.ArgumentNotNull(targetObject, "targetObject");
            // The runtime type is used, not a declared one. For example, if Manager derives from
            // Employee, a Manager instance passed to CanRead(object) is checked as Manager. By
            // contrast, CanRead<Employee>(key) checks Employee for the same record.
            var type = targetObject.GetType();
            PermissionRequest request = new PermissionRequest(objectSpace, type, operation, targetObject, memberName);
            return targetUser != null ? security.IsGranted(request, targetUser) :
                   targetRole != null ? security.IsGranted(request, targetRole) : security.IsGranted(request);
        }
        /// <summary>
        /// Type-level check for the current user with no object and no object space. memberName is
        /// passed through unchanged, null included.
        /// </summary>
        public static bool CanRead(this SecurityStrategy security, Type type, string memberName = null){
            PermissionRequest request = new PermissionRequest(type, "Read", memberName);
            return security.IsGranted(request);
        }
        /// <summary>
        /// Generic form: only supplies typeof(T) and forwards, so its behaviour is defined entirely
        /// by the Type overload.
        /// </summary>
        public static bool CanRead<T>(this SecurityStrategy security, string memberName = null){
            Type type = typeof(T);
            return security.CanRead(type, memberName);
        }
        /// <summary>
        /// Loads the record by key from security.LogonObjectSpace and checks it for the current
        /// user. Overload resolution matters here: a string argument binds to the memberName
        /// parameter of the Type-only or generic overload ahead of this one. For example,
        /// CanRead&lt;T&gt;("42") is a member check on "42", not a key lookup, unless the key is
        /// passed as object.
        /// </summary>
        public static bool CanRead(this SecurityStrategy security, Type type, object targetObjectKey, string memberName = null){
            return security.IsGranted(null, null, type, "Read", security.LogonObjectSpace, targetObjectKey, memberName);
        }
        public static bool CanRead<T>(this SecurityStrategy security, object targetObjectKey, string memberName = null){
            Type type = typeof(T);
            return security.CanRead(type, targetObjectKey, memberName);
        }
        /// <summary>
        /// Checks an instance the caller already holds, against the logon object space. Passing a
        /// Type here binds to the Type overload instead, since Type is the closer match.
        /// </summary>
        public static bool CanRead(this SecurityStrategy security, object targetObject, string memberName = null){
            return security.IsGranted(null, null, "Read", security.LogonObjectSpace, targetObject, memberName);
        }
        /// <summary>
        /// Type-level check for an arbitrary user rather than the logged-on one. No object space or
        /// object is involved, so the private helpers are bypassed and the request goes straight to
        /// IsGranted(request, targetUser).
        /// </summary>
        public static bool CanReadByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type, string memberName = null){
            return security.IsGranted(new PermissionRequest(type, "Read", memberName), targetUser);
        }
        public static bool CanReadByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, string memberName = null){
            Type type = typeof(T);
            return security.CanReadByUser(targetUser, type, memberName);
        }
        /// <summary>
        /// Same key lookup as CanRead(type, key), but the result is decided for targetUser. The
        /// helper receives a null role, so the user branch is taken.
        /// </summary>
        public static bool CanReadByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type, object targetObjectKey, string memberName = null){
            return security.IsGranted(targetUser, null, type, "Read", security.LogonObjectSpace, targetObjectKey, memberName);
        }
        public static bool CanReadByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, object targetObjectKey, string memberName = null){
            Type type = typeof(T);
            return security.CanReadByUser(targetUser, type, targetObjectKey, memberName);
        }
        /// <summary>
        /// Instance check for targetUser, with the type taken from the object at run time.
        /// </summary>
        public static bool CanReadByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, object targetObject, string memberName = null){
            return security.IsGranted(targetUser, null, "Read", security.LogonObjectSpace, targetObject, memberName);
        }
        /// <summary>
        /// Type-level check for a role, built exactly like the user variant but dispatched to
        /// IsGranted(request, targetRole).
        /// </summary>
        public static bool CanReadByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type, string memberName = null){
            return security.IsGranted(new PermissionRequest(type, "Read", memberName), targetRole);
        }
        public static bool CanReadByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, string memberName = null){
            Type type = typeof(T);
            return security.CanReadByRole(targetRole, type, memberName);
        }
        /// <summary>
        /// Key lookup for a role: the helper receives a null user, so the role branch is the one
        /// taken.
        /// </summary>
        public static bool CanReadByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type, object targetObjectKey, string memberName = null){
            return security.IsGranted(null, targetRole, type, "Read", security.LogonObjectSpace, targetObjectKey, memberName);
        }
        public static bool CanReadByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, object targetObjectKey, string memberName = null){
            Type type = typeof(T);
            return security.CanReadByRole(targetRole, type, targetObjectKey, memberName);
        }
        /// <summary>
        /// Instance check for a role, with the type taken from the object at run time.
        /// </summary>
        public static bool CanReadByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, object targetObject, string memberName = null){
            return security.IsGranted(null, targetRole, "Read", security.LogonObjectSpace, targetObject, memberName);
        }

        /// <summary>
        /// The Write family mirrors the Read family one to one, overload for overload, changing
        /// only the operation string from "Read" to "Write".
        /// </summary>
        public static bool CanWrite(this SecurityStrategy security, Type type, string memberName = null){
            PermissionRequest request = new PermissionRequest(type, "Write", memberName);
            return security.IsGranted(request);
        }
        public static bool CanWrite<T>(this SecurityStrategy security, string memberName = null){
            Type type = typeof(T);
            return security.CanWrite(type, memberName);
        }
        /// <summary>
        /// Loads the record by key from the logon object space and checks Write on it for the
        /// current user.
        /// </summary>
        public static bool CanWrite(this SecurityStrategy security, Type type, object targetObjectKey, string memberName = null){
            return security.IsGranted(null, null, type, "Write", security.LogonObjectSpace, targetObjectKey, memberName);
        }
        public static bool CanWrite<T>(this SecurityStrategy security, object targetObjectKey, string memberName = null){
            Type type = typeof(T);
            return security.CanWrite(type, targetObjectKey, memberName);
        }
        public static bool CanWrite(this SecurityStrategy security, object targetObject, string memberName = null){
            return security.IsGranted(null, null, "Write", security.LogonObjectSpace, targetObject, memberName);
        }
        /// <summary>
        /// Type-level Write check for targetUser, sent directly to IsGranted(request, targetUser)
        /// without a lookup.
        /// </summary>
        public static bool CanWriteByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type, string memberName = null){
            return security.IsGranted(new PermissionRequest(type, "Write", memberName), targetUser);
        }
        public static bool CanWriteByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, string memberName = null){
            Type type = typeof(T);
            return security.CanWriteByUser(targetUser, type, memberName);
        }
        /// <summary>
        /// Key-based Write check for targetUser through the shared helper.
        /// </summary>
        public static bool CanWriteByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type, object targetObjectKey, string memberName = null){
            return security.IsGranted(targetUser, null, type, "Write", security.LogonObjectSpace, targetObjectKey, memberName);
        }
        public static bool CanWriteByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, object targetObjectKey, string memberName = null){
            Type type = typeof(T);
            return security.CanWriteByUser(targetUser, type, targetObjectKey, memberName);
        }
        public static bool CanWriteByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, object targetObject, string memberName = null){
            return security.IsGranted(targetUser, null, "Write", security.LogonObjectSpace, targetObject, memberName);
        }
        /// <summary>
        /// Type-level Write check for a role, sent directly to IsGranted(request, targetRole).
        /// </summary>
        public static bool CanWriteByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type, string memberName = null){
            return security.IsGranted(new PermissionRequest(type, "Write", memberName), targetRole);
        }
        public static bool CanWriteByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, string memberName = null){
            Type type = typeof(T);
            return security.CanWriteByRole(targetRole, type, memberName);
        }
        /// <summary>
        /// Key-based Write check for a role; the helper is given a null user so the role is used.
        /// </summary>
        public static bool CanWriteByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type, object targetObjectKey, string memberName = null){
            return security.IsGranted(null, targetRole, type, "Write", security.LogonObjectSpace, targetObjectKey, memberName);
        }
        public static bool CanWriteByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, object targetObjectKey, string memberName = null){
            Type type = typeof(T);
            return security.CanWriteByRole(targetRole, type, targetObjectKey, memberName);
        }
        public static bool CanWriteByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, object targetObject, string memberName = null){
            return security.IsGranted(null, targetRole, "Write", security.LogonObjectSpace, targetObject, memberName);
        }

        /// <summary>
        /// Delete takes no memberName in any overload, so every Delete request is at type or object
        /// level. Here the three-argument constructor is given an explicit null member.
        /// </summary>
        public static bool CanDelete(this SecurityStrategy security, Type type){
            PermissionRequest request = new PermissionRequest(type, "Delete", null);
            return security.IsGranted(request);
        }
        public static bool CanDelete<T>(this SecurityStrategy security){
            Type type = typeof(T);
            return security.CanDelete(type);
        }
        /// <summary>
        /// Loads the record by key and asks whether the current user may delete that particular
        /// object.
        /// </summary>
        public static bool CanDelete(this SecurityStrategy security, Type type, object targetObjectKey){
            return security.IsGranted(null, null, type, "Delete", security.LogonObjectSpace, targetObjectKey);
        }
        public static bool CanDelete<T>(this SecurityStrategy security, object targetObjectKey){
            Type type = typeof(T);
            return security.CanDelete(type, targetObjectKey);
        }
        /// <summary>
        /// Instance form of the Delete check, with the type taken from the object at run time.
        /// </summary>
        public static bool CanDelete(this SecurityStrategy security, object targetObject){
            return security.IsGranted(null, null, "Delete", security.LogonObjectSpace, targetObject);
        }
        /// <summary>
        /// Unlike CanDelete(type), this uses the two-argument PermissionRequest constructor, with
        /// no member argument at all.
        /// </summary>
        public static bool CanDeleteByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type){
            return security.IsGranted(new PermissionRequest(type, "Delete"), targetUser);
        }
        public static bool CanDeleteByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser){
            Type type = typeof(T);
            return security.CanDeleteByUser(targetUser, type);
        }
        /// <summary>
        /// Key-based Delete check for targetUser through the shared helper.
        /// </summary>
        public static bool CanDeleteByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type, object targetObjectKey){
            return security.IsGranted(targetUser, null, type, "Delete", security.LogonObjectSpace, targetObjectKey);
        }
        public static bool CanDeleteByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, object targetObjectKey){
            Type type = typeof(T);
            return security.CanDeleteByUser(targetUser, type, targetObjectKey);
        }
        public static bool CanDeleteByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, object targetObject){
            return security.IsGranted(targetUser, null, "Delete", security.LogonObjectSpace, targetObject);
        }
        /// <summary>
        /// Type-level Delete check for a role, also using the two-argument constructor.
        /// </summary>
        public static bool CanDeleteByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type){
            return security.IsGranted(new PermissionRequest(type, "Delete"), targetRole);
        }
        public static bool CanDeleteByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole){
            Type type = typeof(T);
            return security.CanDeleteByRole(targetRole, type);
        }
        /// <summary>
        /// Key-based Delete check for a role through the shared helper.
        /// </summary>
        public static bool CanDeleteByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type, object targetObjectKey) {
            return security.IsGranted(null, targetRole, type, "Delete", security.LogonObjectSpace, targetObjectKey);
        }
        public static bool CanDeleteByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, object targetObjectKey){
            Type type = typeof(T);
            return security.CanDeleteByRole(targetRole, type, targetObjectKey);
        }
        public static bool CanDeleteByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, object targetObject){
            return security.IsGranted(null, targetRole, "Delete", security.LogonObjectSpace, targetObject);
        }

        /// <summary>
        /// Create exists only at type level, with no key or object overloads, since the check is
        /// about a type rather than an existing record.
        /// </summary>
        public static bool CanCreate(this SecurityStrategy security, Type type){
            PermissionRequest request = new PermissionRequest(type, "Create", null);
            return security.IsGranted(request);
        }
        public static bool CanCreate<T>(this SecurityStrategy security){
            Type type = typeof(T);
            return security.CanCreate(type);
        }
        /// <summary>
        /// Create check for a given user, using the two-argument constructor.
        /// </summary>
        public static bool CanCreateByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, Type type){
            return security.IsGranted(new PermissionRequest(type, "Create"), targetUser);
        }
        public static bool CanCreateByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser){
            Type type = typeof(T);
            return security.CanCreateByUser(targetUser, type);
        }
        /// <summary>
        /// Create check for a given role, sent to IsGranted(request, targetRole).
        /// </summary>
        public static bool CanCreateByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, Type type){
            return security.IsGranted(new PermissionRequest(type, "Create"), targetRole);
        }
        public static bool CanCreateByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole){
            Type type = typeof(T);
            return security.CanCreateByRole(targetRole, type);
        }

        /// <summary>
        /// Navigation check by item path alone; the type slot of the request is null.
        /// </summary>
        public static bool CanNavigate(this SecurityStrategy security, string itemPath) {
            NavigationPermissionRequest request = new NavigationPermissionRequest(itemPath, null);
            return security.IsGranted(request);
        }
        /// <summary>
        /// Path-only navigation check evaluated for targetUser instead of the current user.
        /// </summary>
        public static bool CanNavigateByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, string itemPath) {
            return security.IsGranted(new NavigationPermissionRequest(itemPath, null), targetUser);
        }
        /// <summary>
        /// Path-only navigation check evaluated for targetRole.
        /// </summary>
        public static bool CanNavigateByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, string itemPath) {
            return security.IsGranted(new NavigationPermissionRequest(itemPath, null), targetRole);
        }

        /// <summary>
        /// Hidden from IntelliSense: adds a type to the navigation request, with no object and no
        /// object space.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)][SuppressMessage("Designer", "CR0001:InternalsProtected")]
        public static bool CanNavigate(this SecurityStrategy security, string itemPath, Type type){
            NavigationPermissionRequest request = new NavigationPermissionRequest(itemPath, type);
            return security.IsGranted(request);
        }
        [EditorBrowsable(EditorBrowsableState.Never)][SuppressMessage("Designer", "CR0001:InternalsProtected")]
        public static bool CanNavigate<T>(this SecurityStrategy security, string itemPath) {
            return security.CanNavigate(itemPath, typeof(T));
        }
        /// <summary>
        /// Resolves the key through GetRealObjectSpace(LogonObjectSpace) but gives the request
        /// LogonObjectSpace itself, matching the private helper. There is no Guard call here, so
        /// the key goes to GetObjectByKey unchecked.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanNavigate(this SecurityStrategy security, string itemPath, Type type, object targetObjectKey) {
            IObjectSpace os = security.AdapterFacade.GetRealObjectSpace(security.LogonObjectSpace);
            object targetObject = os.GetObjectByKey(type, targetObjectKey);
            NavigationPermissionRequest request = new NavigationPermissionRequest(itemPath, type, targetObject, security.LogonObjectSpace);
            return security.IsGranted(request);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanNavigate<T>(this SecurityStrategy security, string itemPath, object targetObjectKey) {
            return security.CanNavigate(itemPath, typeof(T), targetObjectKey);
        }
        /// <summary>
        /// Takes the type from the instance, so a null targetObject fails at GetType before any
        /// request is built.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanNavigate(this SecurityStrategy security, string itemPath, object targetObject) {
            var type = targetObject.GetType();
            NavigationPermissionRequest request = new NavigationPermissionRequest(itemPath, type, targetObject, security.LogonObjectSpace);
            return security.IsGranted(request);
        }
        /// <summary>
        /// Typed navigation check for targetUser, with no object lookup.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanNavigateByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, string itemPath, Type type){
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type), targetUser);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanNavigateByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, string itemPath){
            Type type = typeof(T);
            return security.CanNavigateByUser(targetUser, itemPath, type);
        }
        /// <summary>
        /// Loads the object by key, as CanNavigate(path, type, key) does, then checks the request
        /// for targetUser.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanNavigateByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, string itemPath, Type type, object targetObjectKey) {
            IObjectSpace os = security.AdapterFacade.GetRealObjectSpace(security.LogonObjectSpace);
            object targetObject = os.GetObjectByKey(type, targetObjectKey);
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type, targetObject, security.LogonObjectSpace), targetUser);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanNavigateByUser<T>(this SecurityStrategy security, IPermissionPolicyUser targetUser, string itemPath, object targetObjectKey) {
            Type type = typeof(T);
            return security.CanNavigateByUser(targetUser, itemPath, type, targetObjectKey);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanNavigateByUser(this SecurityStrategy security, IPermissionPolicyUser targetUser, string itemPath, object targetObject){
            var type = targetObject.GetType();
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type, targetObject, security.LogonObjectSpace), targetUser);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanNavigateByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, string itemPath, Type type){
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type), targetRole);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanNavigateByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, string itemPath){
            Type type = typeof(T);
            return security.CanNavigateByRole(targetRole, itemPath, type);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanNavigateByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, string itemPath, Type type, object targetObjectKey) {
            IObjectSpace os = security.AdapterFacade.GetRealObjectSpace(security.LogonObjectSpace);
            object targetObject = os.GetObjectByKey(type, targetObjectKey);
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type, targetObject, security.LogonObjectSpace), targetRole);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanNavigateByRole<T>(this SecurityStrategy security, IPermissionPolicyRole targetRole, string itemPath, object targetObjectKey) {
            Type type = typeof(T);
            return security.CanNavigateByRole(targetRole, itemPath, type, targetObjectKey);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CanNavigateByRole(this SecurityStrategy security, IPermissionPolicyRole targetRole, string itemPath, object targetObject){
            var type = targetObject.GetType();
            return security.IsGranted(new NavigationPermissionRequest(itemPath, type, targetObject, security.LogonObjectSpace), targetRole);
        }
    }

}
