/*
 * Base for mapping a gantt data object's fields to the names of data-source fields. Key is a
 * persisted string property that defaults to "ID", and derived classes add their own name
 * properties. Derived classes fill a lazily built dictionary, keyed by their field enum, through
 * PopulateFields. GetFieldKey turns either the enum or a number into that key type, so
 * GetFieldName and LoadFromClientData accept client integers. CreateClientItem sends the
 * dictionary out with integer keys.
 */
namespace DevExpress.Web.ASPxGantt {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Web.UI;
    using DevExpress.Web.ASPxGantt.Internal;
    using DevExpress.Web.Internal;
    using System.Collections;

    public abstract class GanttMappingInfoBase : PropertiesBase {
        private const string DefaultKey = "ID";

        public GanttMappingInfoBase(ASPxGantt gantt): base(gantt) {
        }

        [NotifyParentProperty(true), DefaultValue(DefaultKey)]
        public string Key {
            get { return GetStringProperty("Key", DefaultKey); }
            set {
                if(value != this.Key) {
                    SetStringProperty("Key", DefaultKey, value);
                    Changed();
                }
            }
        }

        /// <summary>
        /// Copies Key only when source is another mapping info; the rest is copied by base.Assign.
        /// </summary>
        public override void Assign(PropertiesBase source) {
            base.Assign(source);
            GanttMappingInfoBase info = source as GanttMappingInfoBase;
            if(info != null) {
                this.Key = info.Key;
            }
        }

        #region helpers
        /// <summary>
        /// Built on the first read of FieldMappings from the property values current at that
        /// moment. After that, only LoadFromClientData changes it.
        /// </summary>
        private IDictionary<object, string> fieldMappings;
        protected IDictionary<object, string> FieldMappings {
            get {
                if(fieldMappings == null) {
                    this.fieldMappings = new Dictionary<object, string>();
                    this.PopulateFields(this.fieldMappings);
                }
                return this.fieldMappings;
            }
        }
        /// <summary>
        /// Must add one entry per field; Dictionary.Add throws on a duplicate key.
        /// </summary>
        protected internal abstract void PopulateFields(IDictionary<object, string> fields);
        /// <summary>
        /// Implementations return a key that is already their enum unchanged; otherwise they apply
        /// Convert.ToInt32 and cast, so 3 or "3" both become the member with value 3, and a
        /// non-numeric string throws FormatException.
        /// </summary>
        protected internal abstract object GetFieldKey(object key);

        protected internal IEnumerable<string> GetMappingNames() {
            return this.FieldMappings.Values;
        }

        protected internal string GetFieldName(object prop) {
            // Throws KeyNotFoundException for a field that PopulateFields did not add.
            return this.FieldMappings[GetFieldKey(prop)];
        }

        protected internal object CreateClientItem() {
            // Each enum key becomes its integer value with the same field name, giving the client
            // a plain number-to-name map.
            return FieldMappings.ToDictionary(m => Convert.ToInt32(m.Key), m => m.Value);
        }

        /// <summary>
        /// Input that is not a Hashtable is ignored. Each entry adds or overwrites a dictionary
        /// entry after key conversion, but properties such as Key stay unchanged. Values must be
        /// strings or null, or the cast throws.
        /// </summary>
        protected internal void LoadFromClientData(object data) {
            Hashtable obj = data as Hashtable;
            if(obj != null) {
                foreach(DictionaryEntry item in obj.OfType<DictionaryEntry>()) {
                    this.FieldMappings[GetFieldKey(item.Key)] = (string)item.Value;
                }
            }
        }
        #endregion
    }
}
