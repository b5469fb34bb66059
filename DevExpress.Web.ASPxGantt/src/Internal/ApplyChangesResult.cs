/*
 * Collects the outcome of applying client-side Gantt changes and turns it into a plain hashtable
 * for the client. Updated and deleted keys are gathered per object type as lists, and inserted
 * keys as a client-key to server-key map. An error is kept only as a single text. ToClient then
 * emits a "u"/"i"/"d" entry for every GanttDataObjectType value, built from those three
 * collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Web.ASPxGantt.Internal {
    public class ApplyChangesResult {
        public  string ItemType { get; set; }
        public string ErrorText { get; private set; }

        public DataUpdateResult Updated { get; private set; } = new DataUpdateResult();
        public DataInsertResult Inserted { get; private set; } = new DataInsertResult();
        public DataUpdateResult Deleted { get; private set; } = new DataUpdateResult();

        /// <summary>
        /// The server key comes first in this signature, but Inserted stores the pair as clientKey
        /// mapped to serverKey.
        /// </summary>
        public void RegisterInsert(object serverKey, object clientKey, GanttDataObjectType type) {
            Inserted.AddKey(clientKey, serverKey, type);
        }
        public void RegisterInsert(IEnumerable<object> clientKeys, IEnumerable<object> serverKeys, GanttDataObjectType type) {
            Inserted.AddKeys(clientKeys, serverKeys, type);
        }
        public void RegisterDelete(System.Collections.ICollection serverKeys, GanttDataObjectType type) {
            Deleted.AddKeys(serverKeys, type);
        }
        public void RegisterUpdate(ICollection serverKeys, GanttDataObjectType type) {
            Updated.AddKeys(serverKeys, type);
        }
        /// <summary>
        /// All four error registrations keep only the text and do not record the keys or type. Each
        /// call replaces any earlier text, so only the last error reaches the client.
        /// </summary>
        public void RegisterInsertError(object clientKey, GanttDataObjectType type, string errorText) {
            ErrorText = errorText;
        }
        public void RegisterDeleteError(ICollection keys, GanttDataObjectType type, string errorText) {
            ErrorText = errorText;
        }
        public void RegisterUpdateError(ICollection keys, GanttDataObjectType type, string errorText) {
            ErrorText = errorText;
        }
        public void RegisterGlobalError(string errorText) {
            ErrorText = errorText;
        }
        public bool HasErrors() {
            return !string.IsNullOrEmpty(ErrorText);
        }

        public object ToClient() {
            var result = new Hashtable();
            result["itemType"] = ItemType;
            // The success map has an entry for every enum value, keyed by its integer value, even
            // when nothing was registered for that type. In that case the entry's u, i and d are
            // all null.
            result["success"] = Enum.GetValues(typeof(GanttDataObjectType))
                .OfType<GanttDataObjectType>()
                .ToDictionary(i => (int)i, i => CreateClientDataChangesResult(i));
            // An empty string is sent as null, which is the same test HasErrors uses.
            result["errorText"] = !string.IsNullOrEmpty(ErrorText) ? ErrorText : null;
            return result;
        }

        protected object CreateClientDataChangesResult(GanttDataObjectType type) {
            var result = new Hashtable();
            result["u"] = Updated.GetResultByObjectType(type);
            result["i"] = Inserted.GetResultByObjectType(type);
            result["d"] = Deleted.GetResultByObjectType(type);
            return result;
        }
    }
}
