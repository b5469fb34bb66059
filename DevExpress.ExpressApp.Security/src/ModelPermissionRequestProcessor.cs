/*
 * Answers model-operation permission requests from a permission dictionary. Every constructor ends
 * up with one, either passed in directly or built by PermissionsExtractor from a user, an
 * operation permission provider or a sequence of permissions.
 */
using System.Collections.Generic;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Security{
    public class ModelPermissionRequestProcessor : PermissionRequestProcessorBase<ModelOperationPermissionRequest>{
        IPermissionDictionary permissionDictionary;
        public ModelPermissionRequestProcessor(IPermissionDictionary permissions){
            this.permissionDictionary = permissions;
        }
        public ModelPermissionRequestProcessor(IPermissionPolicyUser permissionsProvider) :
            this(PermissionsExtractor.GetPermissionDictionary(permissionsProvider)) {}
        public ModelPermissionRequestProcessor(IOperationPermissionProvider permissionsProvider) :
            this(PermissionsExtractor.GetPermissionDictionary(permissionsProvider)) {}
        public ModelPermissionRequestProcessor(IEnumerable<IOperationPermission> permissionsProvider) :
            this(PermissionsExtractor.GetPermissionDictionary(permissionsProvider)) {}
        /// <summary>
        /// The request's contents are never read: the result is true as soon as the dictionary
        /// holds any ModelOperationPermission. So one such entry grants every model request, and
        /// none grants none.
        /// </summary>
        public override bool IsGranted(ModelOperationPermissionRequest permissionRequest){
            return permissionDictionary.FindFirst<ModelOperationPermission>() != null;
        }
    }
}
