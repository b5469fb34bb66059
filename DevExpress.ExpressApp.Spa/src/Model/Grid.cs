/*
 * Describes a data grid whose settings Newtonsoft serializes to JSON. Grid holds the data source,
 * the column list and a set of option objects. Every component type here stores its values through
 * the base class's GetPropertyValue and SetPropertyValue, under the same key as its JSON property
 * name. SpaGridColumn carries per-column sort, group, format and filter settings, SpaGridSummary
 * collects column summaries for group rows and totals, and the panel options share a single
 * visible flag through SpaGridBaseOptions. StateStoring and SummaryItemImpl stand outside that
 * scheme: the first is a plain auto-property object, and the second adapts a field name and
 * summary type to the DevExpress ISummaryItem interface.
 */
using System;
using System.Collections.Generic;
using DevExpress.Data;
using DevExpress.Data.Summary;
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa.Model {
    /// <summary>
    /// Root grid model. Each property reads and writes a base-class value under the key named in
    /// its JsonProperty attribute, so renaming a key means changing all three strings: the
    /// attribute, the getter and the setter.
    /// </summary>
    public class Grid : TitledComponent {
        public Grid() {
            Type = "xaf-grid";
        }
        [JsonProperty(PropertyName = "dataSource")]
        public DataSource DataSource {
            get {
                return GetPropertyValue<DataSource>("dataSource");
            }
            set {
                SetPropertyValue("dataSource", value);
            }
        }
        /// <summary>
        /// Newtonsoft writes this list in its stored order. The order in which columns are sorted
        /// or grouped is carried separately, by each column's SortIndex and GroupIndex.
        /// </summary>
        [JsonProperty(PropertyName = "columns")]
        public List<SpaGridColumn> Columns {
            get {
                return GetPropertyValue<List<SpaGridColumn>>("columns");
            }
            set {
                SetPropertyValue("columns", value);
            }
        }
        /// <summary>
        /// A free-form string; no value is checked here.
        /// </summary>
        [JsonProperty(PropertyName = "mode")]
        public string Mode {
            get {
                return GetPropertyValue<string>("mode");
            }
            set {
                SetPropertyValue("mode", value);
            }
        }
        /// <summary>
        /// GroupPanel, FilterPanel and FilterRow share SpaGridBaseOptions, so each exposes only a
        /// visible flag. ColumnChooser keeps an enabled flag instead.
        /// </summary>
        [JsonProperty(PropertyName = "groupPanel")]
        public SpaGridGroupPanel GroupPanel {
            get {
                return GetPropertyValue<SpaGridGroupPanel>("groupPanel");
            }
            set {
                SetPropertyValue("groupPanel", value);
            }
        }
        [JsonProperty(PropertyName = "filterPanel")]
        public SpaGridFilterPanel FilterPanel {
            get {
                return GetPropertyValue<SpaGridFilterPanel>("filterPanel");
            }
            set {
                SetPropertyValue("filterPanel", value);
            }
        }
        [JsonProperty(PropertyName = "filterRow")]
        public SpaGridFilterRow FilterRow {
            get {
                return GetPropertyValue<SpaGridFilterRow>("filterRow");
            }
            set {
                SetPropertyValue("filterRow", value);
            }
        }
        [JsonProperty(PropertyName = "columnChooser")]
        public SpaGridColumnChooser ColumnChooser {
            get {
                return GetPropertyValue<SpaGridColumnChooser>("columnChooser");
            }
            set {
                SetPropertyValue("columnChooser", value);
            }
        }
        [JsonProperty(PropertyName = "summary")]
        public SpaGridSummary Summary {
            get {
                return GetPropertyValue<SpaGridSummary>("summary");
            }
            set {
                SetPropertyValue("summary", value);
            }
        }
        /// <summary>
        /// A plain bool, so this property cannot tell an unset value apart from false.
        /// </summary>
        [JsonProperty(PropertyName = "allowColumnReordering")]
        public bool AllowColumnReordering {
            get {
                return GetPropertyValue<bool>("allowColumnReordering");
            }
            set {
                SetPropertyValue("allowColumnReordering", value);
            }
        }
        /// <summary>
        /// StateStoring is a plain object rather than a component, so its Enabled flag is an
        /// ordinary auto-property serialized as "enabled".
        /// </summary>
        [JsonProperty(PropertyName = "stateStoring")]
        public StateStoring StateStoring {
            get {
                return GetPropertyValue<StateStoring>("stateStoring");
            }
            set {
                SetPropertyValue("stateStoring", value);
            }
        }
    }
    public class StateStoring {
        [JsonProperty(PropertyName = "enabled")]
        public bool Enabled { get; set; }
    }
    /// <summary>
    /// One grid column. DataField names the bound field. The inherited Id is what
    /// ClientModelIterator compares when it pairs column components across trees.
    /// </summary>
    public class SpaGridColumn : BaseComponent {
        [JsonProperty(PropertyName = "dataField")]
        public string DataField {
            get {
                return GetPropertyValue<string>("dataField");
            }
            set {
                SetPropertyValue("dataField", value);
            }
        }
        [JsonProperty(PropertyName = "headerId")]
        public string HeaderId {
            get {
                return GetPropertyValue<string>("headerId");
            }
            set {
                SetPropertyValue("headerId", value);
            }
        }
        [JsonProperty(PropertyName = "caption")]
        public string Caption {
            get {
                return GetPropertyValue<string>("caption");
            }
            set {
                SetPropertyValue("caption", value);
            }
        }
        [JsonProperty(PropertyName = "dataType")]
        public string DataType {
            get {
                return GetPropertyValue<string>("dataType");
            }
            set {
                SetPropertyValue("dataType", value);
            }
        }
        /// <summary>
        /// A free-form string. The column's position among the sorted columns comes from SortIndex,
        /// not from this value.
        /// </summary>
        [JsonProperty(PropertyName = "sortOrder")]
        public string SortOrder {
            get {
                return GetPropertyValue<string>("sortOrder");
            }
            set {
                SetPropertyValue("sortOrder", value);
            }
        }
        /// <summary>
        /// Nullable, unlike the bool flags, so a column can carry no sort position at all.
        /// GroupIndex below works the same way for grouping.
        /// </summary>
        [JsonProperty(PropertyName = "sortIndex")]
        public int? SortIndex {
            get {
                return GetPropertyValue<int?>("sortIndex");
            }
            set {
                SetPropertyValue("sortIndex", value);
            }
        }
        [JsonProperty(PropertyName = "groupIndex")]
        public int? GroupIndex {
            get {
                return GetPropertyValue<int?>("groupIndex");
            }
            set {
                SetPropertyValue("groupIndex", value);
            }
        }
        [JsonProperty(PropertyName = "visible")]
        public bool Visible {
            get {
                return GetPropertyValue<bool>("visible");
            }
            set {
                SetPropertyValue("visible", value);
            }
        }
        [JsonProperty(PropertyName = "format")]
        public string Format {
            get {
                return GetPropertyValue<string>("format");
            }
            set {
                SetPropertyValue("format", value);
            }
        }
        /// <summary>
        /// Despite the singular name, this holds a list of components.
        /// </summary>
        [JsonProperty(PropertyName = "cellComponent")]
        public List<BaseComponent> CellComponent {
            get {
                return GetPropertyValue<List<BaseComponent>>("cellComponent");
            }
            set {
                SetPropertyValue("cellComponent", value);
            }
        }
        [JsonProperty(PropertyName = "allowHeaderFiltering")]
        public bool AllowHeaderFiltering {
            get {
                return GetPropertyValue<bool>("allowHeaderFiltering");
            }
            set {
                SetPropertyValue("allowHeaderFiltering", value);
            }
        }
        [JsonProperty(PropertyName = "allowSorting")]
        public bool AllowSorting {
            get {
                return GetPropertyValue<bool>("allowSorting");
            }
            set {
                SetPropertyValue("allowSorting", value);
            }
        }
        [JsonProperty(PropertyName = "allowGrouping")]
        public bool AllowGrouping {
            get {
                return GetPropertyValue<bool>("allowGrouping");
            }
            set {
                SetPropertyValue("allowGrouping", value);
            }
        }
    }
    public class SpaGridSummary : BaseComponent {
        [JsonProperty(PropertyName = "groupItems")]
        public List<SpaGridColumnSummary> GroupItems {
            get {
                return GetPropertyValue<List<SpaGridColumnSummary>>("groupItems");
            }
            set {
                SetPropertyValue("groupItems", value);
            }
        }
        [JsonProperty(PropertyName = "totalItems")]
        public List<SpaGridColumnSummary> TotalItems {
            get {
                return GetPropertyValue<List<SpaGridColumnSummary>>("totalItems");
            }
            set {
                SetPropertyValue("totalItems", value);
            }
        }
    }
    /// <summary>
    /// SpaGridGroupSummary and SpaGridTotalSummary each carry only one summary list, under keys
    /// that differ from SpaGridSummary's "groupItems" and "totalItems".
    /// </summary>
    public class SpaGridGroupSummary : BaseComponent {
        [JsonProperty(PropertyName = "groupSummary")]
        public List<SpaGridColumnSummary> GroupSummary {
            get {
                return GetPropertyValue<List<SpaGridColumnSummary>>("groupSummary");
            }
            set {
                SetPropertyValue("groupSummary", value);
            }
        }
    }
    public class SpaGridTotalSummary : BaseComponent {
        [JsonProperty(PropertyName = "totalSummary")]
        public List<SpaGridColumnSummary> TotalSummary {
            get {
                return GetPropertyValue<List<SpaGridColumnSummary>>("totalSummary");
            }
            set {
                SetPropertyValue("totalSummary", value);
            }
        }
    }
    /// <summary>
    /// Adapts a field name and summary type to the DevExpress ISummaryItem interface. It is not a
    /// component and has no JSON attributes.
    /// </summary>
    public class SummaryItemImpl : ISummaryItem {
        private String fieldName;
        private DevExpress.Data.SummaryItemType summaryType;
        /// <summary>
        /// FieldName and SummaryType are fixed at construction and have no setters; only
        /// DisplayFormat can change afterwards.
        /// </summary>
        public SummaryItemImpl(String fieldName, DevExpress.Data.SummaryItemType summaryType) {
            this.fieldName = fieldName;
            this.summaryType = summaryType;
        }
        public string FieldName {
            get { return fieldName; }
        }
        public DevExpress.Data.SummaryItemType SummaryType {
            get { return summaryType; }
        }
        public string DisplayFormat {
            get;
            set;
        }
    }
    /// <summary>
    /// One summary entry. SummaryType and DisplayFormat are plain strings that are not checked
    /// here.
    /// </summary>
    public class SpaGridColumnSummary : BaseComponent {
        [JsonProperty(PropertyName = "column")]
        public string Column {
            get {
                return GetPropertyValue<string>("column");
            }
            set {
                SetPropertyValue("column", value);
                // Setting Column also sets Id to the same value, so a summary's identity follows
                // its column. ClientModelIterator pairs summaries by that Id; two summaries on the
                // same column would share one Id, and FindItemByKey only ever returns the first.
                Id = value;
            }
        }
        [JsonProperty(PropertyName = "summaryType")]
        public string SummaryType {
            get {
                return GetPropertyValue<string>("summaryType");
            }
            set {
                SetPropertyValue("summaryType", value);
            }
        }
        [JsonProperty(PropertyName = "displayFormat")]
        public string DisplayFormat {
            get {
                return GetPropertyValue<string>("displayFormat");
            }
            set {
                SetPropertyValue("displayFormat", value);
            }
        }
    }
    /// <summary>
    /// Shared base for the grid's panel options. The three subclasses add nothing and differ only
    /// by type, which lets Grid expose them as distinct property types.
    /// </summary>
    public class SpaGridBaseOptions : BaseComponent {
        [JsonProperty(PropertyName = "visible")]
        public bool Visible {
            get {
                return GetPropertyValue<bool>("visible");
            }
            set {
                SetPropertyValue("visible", value);
            }
        }
    }
    public class SpaGridGroupPanel : SpaGridBaseOptions {
    }
    public class SpaGridFilterPanel : SpaGridBaseOptions {
    }
    public class SpaGridFilterRow : SpaGridBaseOptions {
    }
    /// <summary>
    /// Keeps an "enabled" flag in place of the "visible" flag of SpaGridBaseOptions.
    /// </summary>
    public class SpaGridColumnChooser : BaseComponent {
        [JsonProperty(PropertyName = "enabled")]
        public bool Enabled {
            get {
                return GetPropertyValue<bool>("enabled");
            }
            set {
                SetPropertyValue("enabled", value);
            }
        }
    }
}
