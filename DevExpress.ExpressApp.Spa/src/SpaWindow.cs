/*
 * Ties a window's identity and saved state to the view it shows. Each view change recomputes Id
 * from a view shortcut, and every Id or template change copies Id into the template. GetState
 * takes a ViewState snapshot: the current object and its key, client objects state as JSON,
 * selected object keys, list criteria strings and the closed flag. RestoreState applies such a
 * snapshot back. For list views it reapplies filters and selection; for detail views it writes
 * unsaved values into editors, reading stream-typed values from a stream storage service. Close
 * sets the closed flag and raises Closed before the base close runs.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Spa.AspNetCore.Mvc;
using DevExpress.ExpressApp.Spa.AspNetCore.Streams;
using DevExpress.ExpressApp.Spa.Editors;
using DevExpress.ExpressApp.Spa.SystemModule;
using DevExpress.ExpressApp.Spa.Templates;
using DevExpress.ExpressApp.Spa.Utils;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;

namespace DevExpress.ExpressApp.Spa {
    public class SpaWindow : Window{
        /// <summary>
        /// Set only by Close and never cleared; GetState reports it, and for a logon view it turns
        /// into ReplaceUrl instead.
        /// </summary>
        private bool isClosed;
        public const string ConfigDiffsStateKey = "configDiffs";
        /// <summary>
        /// Backing field for Id; the Id setter also pushes the value into the template.
        /// </summary>
        private string id;
        public SpaWindow(XafApplication application, TemplateContext context, ICollection<Controller> controllers, bool isMain, bool activateControllersImmediately)
            : base(application, context, controllers, isMain, activateControllersImmediately) {
        }
        private string GetStreamHashFromUrl(string streamUrl, string objectType, string objectKey, string propertyName) {
            // Rebuilds this property's URL prefix, removes it from the given URL and parses what
            // is left as a query string. For example, prefix + "?hash=abc" leaves "?hash=abc" and
            // returns "abc"; with no hash parameter the result is null.
            string streamUrlPrefix = StreamHelper.BuildStreamUrl(objectType, objectKey, propertyName);
            string query = streamUrl.Replace(streamUrlPrefix, "");
            Dictionary<string, StringValues> parameters = QueryHelpers.ParseQuery(query);
            if (parameters.ContainsKey("hash")) {
                return parameters["hash"];
            }
            return null;
        }
        protected void UpdateTemplate() {
            // Only SpaWindowTemplateBase templates receive the Id; other templates are left
            // untouched.
            if (Template is SpaWindowTemplateBase template) {
                template.Id = Id;
            }
        }
        protected override void OnViewChanged(Frame sourceFrame) {
            // A null view gives a null Id. Id is set before the base call so that anything the
            // base notifies already sees the new Id.
            Id = View != null ? ViewExtensions.CreateViewShortcut(View) : null;
            base.OnViewChanged(sourceFrame);
        }
        protected override void OnTemplateChanged() {
            // The base call runs first so Template already refers to the new template when Id is
            // copied into it.
            base.OnTemplateChanged();
            UpdateTemplate();
        }
        /// <summary>
        /// Creates the template and it's controls.
        /// </summary>
        /// <returns> The created template's controls. </returns>
        public object CreateControls() {
            // Controls are built only once. Later calls return the existing template, and the cast
            // requires the created template to derive from WindowTemplateBase.
            if(Template == null) {
                CreateTemplate();
                ((WindowTemplateBase)Template).CreateControls();
            }
            return Template;
        }
        public override bool Close(bool isForceRefresh) {
            // The flag is set and Closed is raised before base.Close, so handlers and any GetState
            // call made from them see IsClosed as true.
            isClosed = true;
            if(Closed != null) {
                Closed.Invoke(this, EventArgs.Empty);
            }
            return base.Close(isForceRefresh);
        }
        public void RestoreState(ViewState windowState) {
            // A null state is ignored; otherwise ViewStateId is always taken over, whatever the
            // view type.
            if (windowState != null) {
                ViewStateId = windowState.ViewStateId;
                if(View is ListView listView) {
                    // restore filter
                    IDictionary<string, object> criteria = windowState.Criteria;
                    if (criteria != null) {
                        foreach (string key in criteria.Keys) {
                            // check if filter is already active (e.g. redirect after POST)
                            if (CriteriaOperator.ToString(listView.CollectionSource.Criteria[key]) != (string)criteria[key]) {
                                listView.CollectionSource.Criteria[key] = listView.ObjectSpace.ParseCriteria((string)criteria[key]);
                            }
                        }
                    }
                    // restore selected objects
                    IEnumerable<object> selectedObjects = windowState.SelectedObjects;
                    if (selectedObjects != null) {
                        // Selection is restored only through SpaListEditorBase editors; any other
                        // list editor ignores the saved keys.
                        if (listView.Editor is SpaListEditorBase editor) {
                            editor.RestoreSelectedObjects(selectedObjects);
                        }
                    }
                }
                if(View is DetailView detailView) {
                    // restore modified but not saved object
                    if (windowState.CurrentObject is IDictionary<string, object> currentObject) {
                        // Editors need their controls before they accept client values, which is
                        // why the template is built here if it does not exist yet.
                        CreateControls(); // create controls to restore editor modified values
                        foreach (ViewItem item in detailView.Items) {
                            SpaPropertyEditor editor = item as SpaPropertyEditor;
                            // Only editable SpaPropertyEditors with a created control are written,
                            // and only when the saved dictionary has their property; all other
                            // values stay as loaded.
                            if ((editor != null) && editor.AllowEdit && (editor.Control != null)) {
                                Type type = editor.GetUnderlyingType();
                                string propertyName = editor.PropertyName;
                                if (currentObject.ContainsKey(propertyName)) {
                                    // For stream types the saved value is a stream URL. The object
                                    // key is read from the dictionary entry named after the key
                                    // member, so that entry must be present.
                                    if (StreamHelper.IsStreamingType(type)) {
                                        var spaApplication = (SpaApplication)Application;
                                        // Without a service provider, storage service or stream,
                                        // no client value is set, but WriteValue below still runs.
                                        if(spaApplication.ServiceProvider != null) {
                                            var streamStorageService = spaApplication.ServiceProvider.GetService<IStreamStorageService>();
                                            if (streamStorageService != null) {
                                                string streamUrl = currentObject[propertyName].ToString();
                                                string objectType = ((View)detailView).ObjectTypeInfo.FullName;
                                                string objectKey = currentObject[((View)detailView).ObjectTypeInfo.KeyMember.Name].ToString();
                                                StreamMetadata metadata;
                                                string hash = GetStreamHashFromUrl(streamUrl, objectType, objectKey, propertyName);
                                                System.IO.Stream stream = streamStorageService.ReadStream(objectType, objectKey, propertyName, hash, out metadata);
                                                if (stream != null) {
                                                    byte[] value = new byte[stream.Length];
                                                    int offset = 0;
                                                    int read;
                                                    // Read may return fewer bytes than asked, so the
                                                    // loop keeps filling the buffer until it is full or
                                                    // Read returns 0. For example, a 10-byte stream may
                                                    // come back as 6 bytes and then 4.
                                                    while (offset < value.Length && (read = stream.Read(value, offset, value.Length - offset)) > 0) {
                                                        offset += read;
                                                    }
                                                    editor.ClientPropertyValue = value;
                                                    stream.Close();
                                                }
                                            }
                                        }
                                    }
                                    else {
                                        // Non-stream values arrive as deserialized JSON and are
                                        // converted to the editor's underlying type first.
                                        editor.ClientPropertyValue = JsonSerializationHelper.ConvertTo(currentObject[propertyName], type);
                                    }
                                    try {
                                        // Any failure while writing the value to the object is
                                        // rethrown as a UserFriendlyException that wraps the
                                        // original.
                                        editor.WriteValue();
                                    }
                                    catch(Exception e) {
                                        throw new UserFriendlyException(e);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each criteria key to its string form, with a null criterion stored as "". Non-list
        /// views return null, so RestoreState skips filters for them.
        /// </summary>
        private IDictionary<string, object> GetCriteriaState() {
            if (View is ListView) {
                Dictionary<string, object> result = new Dictionary<string, object>();
                foreach (string key in ((ListView)View).CollectionSource.Criteria.Keys) {
                    CriteriaOperator criteria = ((ListView)View).CollectionSource.Criteria[key];
                    result.Add(key, criteria != null ? criteria.ToString() : "");
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Stores keys as strings. It returns null rather than an empty array when the view is not
        /// a list or nothing is selected.
        /// </summary>
        private string[] GetSelectedObjectsState() {
            if (View is ListView) {
                IList selectedObjects = View.SelectedObjects;
                if (selectedObjects != null && selectedObjects.Count > 0) {
                    List<string> keys = new List<string>();
                    foreach (object selectedObject in selectedObjects) {
                        keys.Add(View.ObjectSpace.GetKeyValueAsString(selectedObject));
                    }
                    return keys.ToArray();
                }
            }
            return null;
        }

        protected internal ViewState GetState() {
            // ViewId and ViewStateId are always filled in; all other fields are set only when a
            // view is present.
            ViewState result = new ViewState() {
                ViewId = Id,
                ViewStateId = ViewStateId
            };
            if (View != null) {
                // A deleted current object is not saved. New objects, and objects of
                // non-persistent types, get a fresh random key with the "_!NewObjectKey!_" prefix,
                // so two calls produce different keys.
                if (View.CurrentObject != null && !View.ObjectSpace.IsDeletedObject(View.CurrentObject)) {
                    result.CurrentObject = View.CurrentObject;
                    result.CurrentObjectKey = View.ObjectSpace.GetKeyValue(View.CurrentObject);
                    bool isNewCurrentObject = View.ObjectSpace.IsNewObject(View.CurrentObject) || !View.ObjectTypeInfo.IsPersistent;
                    result.IsNewCurrentObject = isNewCurrentObject;
                    if (isNewCurrentObject) result.CurrentObjectKey = $"_!NewObjectKey!_{Guid.NewGuid()}";
                }
                // save client-side objects state
                IObjectsStateController controller = GetController<SpaDetailViewObjectsStateController>();
                if (controller != null) {
                    ObjectsState state = controller.GetState();
                    // Only non-empty state is serialized, as a JSON dictionary with the view's Id
                    // as its single key.
                    if (state != null && state.Count > 0) {
                        result.ObjectsState = JsonConvert.SerializeObject(new Dictionary<string, ObjectsState> { { View.Id, state } });
                    }
                }
                result.SelectedObjects = GetSelectedObjectsState();
                result.Criteria = GetCriteriaState();
                // to prevent view reloading in the browser after DetailView is closed (e.g., editing from ListView)
                if((IsClosed) && ((SpaApplication)Application).IsLogonView(result.ViewId)) {
                    result.ReplaceUrl = true;
                }
                else {
                    result.IsClosed = IsClosed;
                }
            }
            return result;
        }
        /// <summary>
        /// Gets the unique ID string composed of the underlined View's class type and ID.
        /// </summary>
        public string Id {
            get { return id; }
            private set {
                id = value;
                UpdateTemplate();
            }
        }
        /// <summary>
        /// Get the related <see cref="ViewState">ViewState</see> unique ID.
        /// </summary>
        public string ViewStateId {
            get;
            protected internal set;
        }
        public bool IsClosed {
            get { return isClosed; }
        }
        /// <summary>
        /// Raised by Close before the base close logic runs.
        /// </summary>
        public event EventHandler<EventArgs> Closed;
    }
}
