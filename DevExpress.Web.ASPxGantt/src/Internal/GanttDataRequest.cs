/*
 * Reads a client change set for the Gantt and turns it into data-source terms. Each constructor
 * first prepares an empty GanttItemChanges for every GanttDataObjectType, then takes the mappings
 * either as an argument or from the "mappings" entry, and finally loads the "changes" table. For
 * each type, updated and inserted items become key-to-fields dictionaries whose field names are
 * translated through the mappings, and deleted items become a plain list of keys. Callers read the
 * result per type through the indexer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Web.ASPxGantt.Internal {
    /// <summary>
    /// Inserted and Updated map an item key to its fields, named as the data source expects. Any of
    /// the three is null when the client sent no such section.
    /// </summary>
    public class GanttItemChanges {
        public Dictionary<object, Dictionary<string, object>> Inserted { get; set; }
        public Dictionary<object, Dictionary<string, object>> Updated { get; set; }
        public IEnumerable<object> Deleted { get; set; }
    }

    public class GanttApplyChangesRequest {
        /// <summary>
        /// Chaining to this() builds ChangesMap first. Mappings is set before LoadClientChanges
        /// runs because the field-name translation reads it.
        /// </summary>
        public GanttApplyChangesRequest(GanttMappings mappings, Hashtable args) : this() {
            Mappings = mappings;
            LoadClientChanges(args);
        }

        public GanttApplyChangesRequest(Hashtable args) : this() {
            LoadMappings(args);
            LoadClientChanges(args);
        }

        public GanttApplyChangesRequest() {
            // Every enum value gets an entry, so the indexer finds any defined type even when the
            // client sent nothing for it.
            ChangesMap =  Enum.GetValues(typeof(GanttDataObjectType)).OfType<GanttDataObjectType>().ToDictionary(i => i, i => new GanttItemChanges());
        }

        protected Dictionary<GanttDataObjectType, GanttItemChanges> ChangesMap {
            get;
            set;
        }


        public const string ItemKey = "dx_gtiu_key";
        public const string ItemTypeKey = "itemType";
        public const string MappingsKey = "mappings";
        public const string ChangesKey = "changes";

        protected GanttMappings Mappings { get; private set; }

        public GanttItemChanges this[GanttDataObjectType type] {
            get {
                return ChangesMap[type];
            }
        }

        public virtual void LoadClientChanges(Hashtable data) {
            if(data == null) return;

            // A missing itemType becomes an empty string rather than null.
            ItemType = data.ContainsKey(ItemTypeKey) ? (string)data[ItemTypeKey] : string.Empty;

            if(data.ContainsKey(ChangesKey)) {
                var changes = data[ChangesKey] as Hashtable;
                // The changes table is keyed by the numeric object type, and Convert.ToInt32 turns
                // each key, whether string or number, into the enum. A number with no matching
                // enum member makes the ChangesMap lookup in LoadItemChanges throw.
                var itemChanges = changes.Cast<DictionaryEntry>().ToDictionary(d => (GanttDataObjectType)Convert.ToInt32(d.Key), d => d.Value as Hashtable);
                foreach(var item in itemChanges)
                    LoadItemChanges(item.Key, item.Value);
            }
        }
        protected void LoadMappings(Hashtable changes) {
            // Mappings is created with a null argument when none is present and then filled from
            // the client's "mappings" entry.
            if(Mappings == null) Mappings = new GanttMappings(null);
            Mappings.LoadFromClient(changes[MappingsKey]);
        }
        protected  void LoadItemChanges(GanttDataObjectType type, Hashtable changes) {
            if(changes == null) return;
            var itemChanges = ChangesMap[type];
            // A missing section is set to null, which replaces anything an earlier load left for
            // this type.
            itemChanges.Updated = changes.ContainsKey("u") ? GetDataForDataSource(type, changes["u"]) : null;
            itemChanges.Inserted = changes.ContainsKey("i") ? GetDataForDataSource(type, changes["i"]) : null;
            itemChanges.Deleted = changes.ContainsKey("d") ? GetDeletedKeys(changes["d"]) : null;
        }

        public Dictionary<object, Dictionary<string, object>> GetDataForDataSource(GanttDataObjectType type, object clientData) {
            var dataDictionary = GetDataDictionary(clientData);
            if(dataDictionary == null) return null;
            return dataDictionary.ToDictionary(e => e.Key, e => ChangeFieldNamesForDataSource(type, e.Value));
        }

        protected Dictionary<string, object> ChangeFieldNamesForDataSource(GanttDataObjectType type, Dictionary<string, object> data) {
            // Each client field name is replaced by Mappings[type].GetFieldName. If two client
            // names map to the same field, ToDictionary throws.
            return data.ToDictionary(t => Mappings[type].GetFieldName(t.Key), t => t.Value);
        }

        protected Dictionary<object, Dictionary<string, object>> GetDataDictionary(object data) {
            var table = data as Hashtable;
            if(table == null) return null;
            var result = new Dictionary<object, Dictionary<string, object>>();
            foreach(DictionaryEntry entry in table) {
                var values = entry.Value as Hashtable;
                // The item key comes from the dx_gtiu_key field when that field is present,
                // otherwise from the outer entry key, and the field is then dropped from the data.
                // For example, {"0": {"dx_gtiu_key": 7, "title": "A"}} yields key 7 with fields
                // {"title": "A"}.
                object key = values.ContainsKey(ItemKey) ? values[ItemKey] : entry.Key;
                var data1 = values.OfType<DictionaryEntry>().Where(e => e.Key.ToString() != ItemKey).ToDictionary(e => e.Key.ToString(), e => e.Value);
                result.Add(key, data1);
            }
            return result;
        }
        protected IEnumerable<object> GetDeletedKeys(object clientData) {
            var table = clientData as Hashtable;
            if(table == null) return null;
            var result = new List<object>();
            foreach(DictionaryEntry entry in table) {
                var values = entry.Value as Hashtable;
                // Uses the same key rule as GetDataDictionary, but ignores the other fields of a
                // deleted item.
                object key = values.ContainsKey(ItemKey) ? values[ItemKey] : entry.Key;
                result.Add(key);
            }
            return result;
        }

        public string ItemType {
            get;
            set;
        }
        
    }
}
