/*
 * Serves the SPA's view data, view model, action and object endpoints under "api". Each view
 * endpoint hands the route segments and body to ISpaRequestProcessor, which sets the current
 * window and view. GetViewData then takes that view's data: a list view's collection, or another
 * object view's current object. It fills DevExtreme load options with a select list and merged
 * sorting and runs DataSourceLoader over the data. Generic helpers are invoked by reflection with
 * MakeGenericMethod because the element type is only known at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Data.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using System.Collections;
using Microsoft.Extensions.Primitives;
using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Data.ResponseModel;
using Microsoft.AspNetCore.Http.Extensions;
using DevExpress.ExpressApp.Spa.AspNetCore.Streams;
using DevExpress.ExpressApp.Spa.Utils;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
    [Route("api")]
    [ServiceFilter(typeof(IApplicationConfigDiffsProvider))]
    [TypeFilter(typeof(ObjectIdActionFilter))]
    public class SpaApplicationController : ControllerBase {
        private IXafApplicationProvider applicationProvider;

        private ISpaRequestProcessor requestProcessor;

        /// <summary>
        /// Optional; when null, streaming members get no extra select properties.
        /// </summary>
        private IStreamStorageService streamStorageService;

        /// <summary>
        /// Synthetic member names added to the select list and resolved by the accessor compiler
        /// that DataLoaderInitializer registers.
        /// </summary>
        protected internal const string OptimisticLockFieldInDataLayerField = "OptimisticLockFieldInDataLayer";

        protected internal const string TypePropertyName = "__type";
        protected internal const string ProtectedMembersPropertyName = "__protectedMembers";

        /// <summary>
        /// Runs once before the type is first used, so the accessor compiler is registered before
        /// any data load.
        /// </summary>
        static SpaApplicationController() {
            DataLoaderInitializer.RegisterCustomAccessorCompilers();
        }

        public SpaApplicationController(IXafApplicationProvider applicationProvider, ISpaRequestProcessor requestProcessor, IStreamStorageService streamStorageService = null) {
            this.requestProcessor = requestProcessor;
            this.applicationProvider = applicationProvider;
            this.streamStorageService = streamStorageService;
        }

        /// <summary>
        /// The out parameter travels through the reflection call: Invoke writes the sorting back
        /// into args[1], which is read after the call.
        /// </summary>
        private object GetCollection(CollectionSourceBase collectionSource, out List<SortProperty> dataSourceSorting) {
            dataSourceSorting = null;
            MethodInfo collectionGenericMethod = typeof(SpaApplicationController).GetMethod("GetCollectionGeneric", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo genericMethod = collectionGenericMethod.MakeGenericMethod(collectionSource.ObjectTypeInfo.Type);
            object[] args = new object[] { collectionSource, dataSourceSorting };
            object result = genericMethod.Invoke(this, args);
            dataSourceSorting = (List<SortProperty>)args[1];
            return result;
        }

        /// <summary>
        /// Unwraps a ProxyCollection so the underlying collection or query can be inspected.
        /// </summary>
        private object GetOriginalCollection(CollectionSourceBase collectionSource) {
            object objectValue = collectionSource.Collection;
            ProxyCollection proxyCollection = objectValue as ProxyCollection;
            if(proxyCollection != null) {
                objectValue = proxyCollection.OriginalCollection;
            }
            return objectValue;
        }

        /// <summary>
        /// An existing IQueryable is returned as is, and a loaded collection is enumerated in
        /// memory. Otherwise a fresh object space query is built from the source's total criteria,
        /// or the collection's own criteria when that is null, and the collection's sorting is
        /// reported for the caller. A null collection gives an empty list.
        /// </summary>
        protected internal IEnumerable<ObjectType> GetCollectionGeneric<ObjectType>(CollectionSourceBase collectionSource, out IList<SortProperty> dataSourceSorting) {
            dataSourceSorting = null;
            object originalValue = GetOriginalCollection(collectionSource);
            if(originalValue != null) {
                IQueryable<ObjectType> query = originalValue as IQueryable<ObjectType>;
                if(query != null)
                    return query;
                IObjectSpace targetObjectSpace = collectionSource.ObjectSpace;
                if(targetObjectSpace.IsCollectionLoaded(originalValue)) {
                    if(originalValue is IEnumerable<ObjectType>) {
                        return (IEnumerable<ObjectType>)originalValue;
                    } else {
                        return ((IEnumerable)originalValue).Cast<ObjectType>();
                    }
                } else {
                    var criteria = collectionSource.GetTotalCriteria();
                    if(object.Equals(criteria, null)) {
                        criteria = targetObjectSpace.GetCriteria(originalValue);
                    }
                    dataSourceSorting = targetObjectSpace.GetCollectionSorting(originalValue);
                    IQueryable<ObjectType> objectQuery = targetObjectSpace.GetObjectsQuery<ObjectType>();
                    return objectQuery.AppendCriteria(criteria);
                }
            }
            return new List<ObjectType>();
        }

        /// <summary>
        /// The element type is the first generic argument of the target's type, for example
        /// List&lt;Contact&gt; gives Contact. A non-generic single object uses its own type and is
        /// wrapped as a one-element query in ToQueryable.
        /// </summary>
        protected internal object ApplyLoadOptions(object targetObject, DataSourceLoadOptions loadOptions) {
            MethodInfo loadMethod = typeof(SpaApplicationController).GetMethod("ApplyLoadOptionsGeneric", BindingFlags.NonPublic | BindingFlags.Instance);
            Type genericArgument = targetObject.GetType();
            if(genericArgument.IsGenericType) {
                genericArgument = genericArgument.GetGenericArguments()[0];
            }
            MethodInfo genericMethod = loadMethod.MakeGenericMethod(genericArgument);
            return genericMethod.Invoke(this, new object[] { targetObject, loadOptions });
        }

        /// <summary>
        /// Null options become defaults, so the loader applies no filter, sort or paging.
        /// </summary>
        private LoadResult ApplyLoadOptionsGeneric<ObjectType>(object target, DataSourceLoadOptions loadOptions) {
            if(loadOptions == null)
                loadOptions = new DataSourceLoadOptions();
            IQueryable<ObjectType> queryable = ToQueryable<ObjectType>(target);
            var resultData = DataSourceLoader.Load(queryable, loadOptions);
            return resultData;
        }

        /// <summary>
        /// The result stays null when the target matches none of the three shapes.
        /// </summary>
        private IQueryable<ObjectType> ToQueryable<ObjectType>(object target) {
            IQueryable<ObjectType> queryable = null;
            if(target is IQueryable<ObjectType>) {
                queryable = (IQueryable<ObjectType>)target;
            } else if(target is IEnumerable<ObjectType>) {
                queryable = ((IEnumerable<ObjectType>)target).AsQueryable();
            } else if(target is ObjectType) {
                queryable = new ObjectType[] { (ObjectType)target }.AsQueryable();
            }
            return queryable;
        }

        /// <summary>
        /// Only list views report sorting; for other object views it stays null.
        /// </summary>
        protected internal object GetViewDataSource(View view, out List<SortProperty> dataSourceSorting) {
            dataSourceSorting = null;
            Guard.ArgumentNotNull(view, "view");
            object dataSource;
            if(view is ListView) {
                dataSource = GetCollection(((ListView)view).CollectionSource, out dataSourceSorting);
            } else if(view is ObjectView) {
                dataSource = view.CurrentObject;
            } else
                throw new NotSupportedException("Not supported View type. Only object views are supported.");
            return dataSource;
        }

        [HttpGet]
        [HttpPost]
        [Route("data/{actionId?}")]
        [Route("data/{viewId:view}/{id?}/{property?}/{actionId?}/{actionId2?}")]
        public virtual object GetViewData(string viewId, string id, string property, string actionId, string actionId2, [FromBody] ViewDataRequestModel requestModel) {
            // GET requests drop the action segments, so only a POST passes action ids to the
            // request processor.
            if(Request.Method == "GET") {
                actionId = null;
                actionId2 = null;
            }
            // Must run first, because it sets the CurrentActiveWindow whose view is read next.
            requestProcessor.ProcessRequest(viewId, id, ToArray(property, actionId, actionId2), requestModel);
            var window = requestProcessor.CurrentActiveWindow;
            ObjectView view = ((Frame)window).View as ObjectView;
            DataSourceLoadOptions disLoadOptions = requestModel?.LoadOptions;
            List<SortProperty> sorting = null;
            var dataSource = GetViewDataSource(view, out sorting);
            if(disLoadOptions == null)
                disLoadOptions = new DataSourceLoadOptions();
            // Overwrites any PreSelect sent by the client.
            disLoadOptions.PreSelect = CalculatePreSelect(view.ObjectTypeInfo);
            if(dataSource != null) {
                if(sorting != null) {
                    // Data source sorting goes first, then the client's sort. Example: a source
                    // sorted by Name ascending and a client sort of Age descending give [Name asc,
                    // Age desc].
                    disLoadOptions.Sort = CollectSortingProperty(sorting, disLoadOptions.Sort);
                }
                return ApplyLoadOptions(dataSource, disLoadOptions);
            }
            return dataSource;
        }
        /// <summary>
        /// Selects visible, non-list members. When a storage service is present, streaming members
        /// are replaced by the extra properties that service names. The lock field is added for
        /// persistent types that have it, and the two synthetic names are always added.
        /// </summary>
        protected internal string[] CalculatePreSelect(ITypeInfo typeInfo) {
            List<string> preselect = new List<string>();
            foreach(IMemberInfo memberInfo in typeInfo.Members) {
                if(streamStorageService != null && StreamHelper.IsStreamingType(memberInfo.MemberType)) {
                    preselect.AddRange(streamStorageService.GetAdditionalPropertiesToSelect(memberInfo.Name));
                }
                else if(!memberInfo.IsList && memberInfo.IsVisible) {
                    preselect.Add(memberInfo.Name);
                }
            }
            if(typeInfo.IsPersistent && typeInfo.FindMember(OptimisticLockFieldInDataLayerField) != null) {
                preselect.Add(OptimisticLockFieldInDataLayerField);
            }
            preselect.Add(TypePropertyName);
            preselect.Add(ProtectedMembersPropertyName);
            return preselect.ToArray();
        }

        /// <summary>
        /// Drops null and empty segments, so later ones shift forward. Example: ("Orders", null,
        /// "Save") gives ["Orders","Save"].
        /// </summary>
        static string[] ToArray(params string[] actions) {
            var result = new List<string>();
            if(actions != null) {
                foreach(var action in actions) {
                    if(!String.IsNullOrEmpty(action)) {
                        result.Add(action);
                    }
                }
            }
            return result.ToArray();
        }

        SortingInfo[] CollectSortingProperty(List<SortProperty> dataSourceSorting, SortingInfo[] sort) {
            List<SortingInfo> list = new List<SortingInfo>();
            foreach(var prop in dataSourceSorting) {
                // The selector is the sort operand's property name.
                list.Add(new SortingInfo() {
                    Desc = prop.Direction == SortingDirection.Descending,
                    Selector = ((OperandProperty)prop.Property).PropertyName
                });
            }
            if(sort != null)
                list.AddRange(sort);
            return list.ToArray();
        }

        [HttpPost]
        [Route("models/{actionId?}")]
        [Route("models/{viewId:view}/{id?}/{property?}/{actionId?}/{actionId2?}")]
        public virtual ResponseModel GetViewModel(string viewId, string id, string property, string actionId, string actionId2, [FromBody] RequestModel requestModel) {
            return requestProcessor.ProcessRequest(viewId, id, ToArray(property, actionId, actionId2), requestModel);
        }

        [HttpPost]
        [Route("actions/{actionId?}")]
        [Route("actions/{viewId:view}/{id?}/{property?}/{actionId?}/{actionId2?}")]
        public virtual ResponseModel ExecuteAction(string viewId, string id, string property, string actionId, string actionId2, [FromBody] ExecuteActionRequestModel requestModel) {
            return requestProcessor.ProcessRequest(viewId, id, ToArray(property, actionId, actionId2), requestModel);
        }

        [HttpGet]
        [Route("objects/{objectType}/{id?}/{property?}")]
        public object GetObject(DataSourceLoadOptions loadOptions, string objectType, string id, string property) {
            var data = ObjectDataHelper.GetObjectData(applicationProvider.Application, objectType, id, property, out var disposables);
            foreach(var obj in disposables) {
                HttpContext.Response.RegisterForDispose(obj);
            }
            if(data != null) {
                data = ApplyLoadOptions(data, loadOptions);
            }
            return data;
        }

        internal XafApplication Application {
            get {
                return applicationProvider.Application;
            }
        }
    }
}
