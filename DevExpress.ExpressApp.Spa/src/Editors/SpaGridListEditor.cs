/*
 * Builds the client grid description for a list view from the application model.
 * CreateControlsCore assembles the grid, fills its columns from the model's columns, then adds
 * group and total summaries. The data source description is attached later in
 * AssignDataSourceToControl, using the collection source and application passed to the base
 * class's Setup. Columns of types with no plain client data type get a cell component from a
 * detail view editor, which relies on the application and binding manager already being set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data;
using DevExpress.Data.Summary;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Spa.Templates;
using DevExpress.ExpressApp.Spa.Utils;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Spa.Editors {
    public class SpaGridListEditor : SpaListEditorBase {
        private SpaContextMenu contextMenu;
        public SpaGridListEditor(IModelListView model) : base(model) {
            contextMenu = new SpaContextMenu();
        }
        /// <summary>
        /// Rebuilds the grid's column list in the model's Index order. Each column's client data
        /// type comes from the member's underlying type. Any other type falls back to a full
        /// property editor whose control becomes the cell template.
        /// </summary>
        private void CreateGridColumns(Grid grid) {
            if (grid.Columns == null) {
                grid.Columns = new List<SpaGridColumn>();
            }
            else {
                grid.Columns.Clear();
            }
            List<SpaGridColumn> gridColumns = new List<SpaGridColumn>();
            foreach (IModelColumn column in Model.Columns.OrderBy(col => col.Index)) {
                SpaGridColumn gridColumn = new SpaGridColumn();
                gridColumn.Id = ((IModelLayoutElement)column).Id;
                gridColumn.HeaderId = ((IModelLayoutElement)column).Id;
                gridColumn.DataField = column.FieldName;
                gridColumn.Caption = ((IModelCommonMemberViewItem)column).Caption;
                IModelMemberViewItem memberViewItem = (IModelMemberViewItem)column;
                Type underlyingType = PropertyEditorHelper.CalcUnderlyingType(memberViewItem.ModelMember.MemberInfo);
                // Reference members (domain components) are typed as strings on the client.
                if (underlyingType == typeof(string) || memberViewItem.ModelMember.MemberInfo.MemberTypeInfo.IsDomainComponent) {
                    gridColumn.DataType = "string";
                }
                else if (underlyingType == typeof(DateTime)) {
                    gridColumn.DataType = "date";
                }
                else if (underlyingType == typeof(bool)) {
                    gridColumn.DataType = "boolean";
                }
                else if (CheckTypesHelper.IsNumeric(underlyingType, true)) {
                    gridColumn.DataType = "number";
                }
                else {
                    // The editor is prepared in order: first Setup for complex items, then the
                    // control, then the binding manager. ReadValue then gets a real binding
                    // expression, because without a binding manager BindToCurrentObjectProperty
                    // returns an empty string.
                    ViewItem viewItem = application.EditorFactory.CreateDetailViewEditor(false, memberViewItem, ObjectType, application, null);
                    IComplexViewItem complexViewItem = viewItem as IComplexViewItem;
                    if (complexViewItem != null) {
                        complexViewItem.Setup(null, application);
                    }
                    viewItem.CreateControl();
                    ISupportControlBinding supportControlBinding = viewItem as ISupportControlBinding;
                    if (supportControlBinding != null) {
                        supportControlBinding.SetBindingManager(bindingManager);
                    }
                    SpaPropertyEditor propertyEditor = viewItem as SpaPropertyEditor;
                    if (propertyEditor != null) {
                        // Editing is switched off under the key GridCellTemplate, which makes the
                        // cell template read-only through OnAllowEditChanged. ReadValue then
                        // writes the binding expression into the editor's Value.
                        propertyEditor.AllowEdit.SetItemValue("GridCellTemplate", false);
                        propertyEditor.ReadValue();
                    }
                    // Only controls that are BaseComponent become cell templates; for any other
                    // control the column has no cell component.
                    BaseComponent cellComponent = viewItem.Control as BaseComponent;
                    if (cellComponent != null) {
                        gridColumn.CellComponent = new List<BaseComponent>() { cellComponent };
                    }
                }
                // Image and byte-array columns cannot be header-filtered, sorted or grouped.
                if (underlyingType == typeof(Image) || underlyingType == typeof(byte[])) {
                    gridColumn.AllowHeaderFiltering = false;
                    gridColumn.AllowSorting = false;
                    gridColumn.AllowGrouping = false;
                }
                // A negative GroupIndex means ungrouped, so the client value is left unset.
                if (column.GroupIndex > -1) {
                    gridColumn.GroupIndex = column.GroupIndex;
                }
                // A column counts as sorted if it has a sort order or a sort index. Anything but
                // Descending maps to asc; for example, SortOrder None with SortIndex 0 becomes asc
                // at index 0.
                if (column.SortOrder != ColumnSortOrder.None || column.SortIndex > -1) {
                    gridColumn.SortOrder = column.SortOrder == ColumnSortOrder.Descending ? "desc" : "asc";
                    gridColumn.SortIndex = column.SortIndex;
                }
                // Columns with a negative Index are still sent, but marked invisible.
                gridColumn.Visible = column.Index > -1;
                gridColumn.Format = ((IModelCommonMemberViewItem)column).DisplayFormat;
                gridColumns.Add(gridColumn);
            }
            grid.Columns.AddRange(gridColumns);
        }
        /// <summary>
        /// Always multiple selection, in line with the grid's multiple mode set in
        /// CreateControlsCore.
        /// </summary>
        public override SelectionType SelectionType {
            get {
                return SelectionType.MultipleSelection;
            }
        }
        public override void Refresh() {
        }
        /// <summary>
        /// Sends the grid only a description of where to load data. This is a store keyed by the
        /// key member's name and, for nested collections, a property name.
        /// </summary>
        protected override void AssignDataSourceToControl(object dataSource) {
            if (Control != null && collectionSource != null) {
                DataSource gridDataSource = null;
                // Without a key member, no store is created. A property collection source still
                // gets a data source holding only the property name; in any other case the grid's
                // data source becomes null.
                if (collectionSource.ObjectTypeInfo.KeyMember != null) {
                    gridDataSource = new DataSource() {
                        Store = new Store() { Key = collectionSource.ObjectTypeInfo.KeyMember.Name }
                    };
                }
                // For a nested list, the member's binding name tells the client which property of
                // the master object holds the items.
                if (collectionSource is PropertyCollectionSource) {
                    string propertyName = ((PropertyCollectionSource)collectionSource).MemberInfo.BindingName;
                    if (gridDataSource != null) {
                        gridDataSource.PropertyName = propertyName;
                    }
                    else {
                        gridDataSource = new DataSource() { PropertyName = propertyName };
                    }
                }
                ((Grid)Control).DataSource = gridDataSource;
            }
        }
        /// <summary>
        /// The grid starts with the filter panel hidden, multiple selection and column reordering
        /// on, and the group panel visible as the model says. Columns are built before the summary.
        /// </summary>
        protected override object CreateControlsCore() {
            Grid grid = new Grid();
            grid.Id = "main-list";
            grid.FilterPanel = new SpaGridFilterPanel() { Visible = false };
            grid.Mode = "multiple";
            grid.AllowColumnReordering = true;
            grid.GroupPanel = new SpaGridGroupPanel() { Visible = Model.IsGroupPanelVisible };
            CreateGridColumns(grid);
            CreateGridSummary(grid);
            return grid;
        }
        /// <summary>
        /// Builds the group and total summaries through one helper bound to the grid. GroupSummary
        /// is a serialized string read by XafSummaryItemsSerializer into the helper, and the
        /// literal Empty means no group summary.
        /// </summary>
        private void CreateGridSummary(Grid grid) {
            SpaSummaryHelper helper = new SpaSummaryHelper(grid);
            if (Model.GroupSummary != "Empty") {
                XafSummaryItemsSerializer serializer = new XafSummaryItemsSerializer(helper);
                serializer.Deserialize(Model.GroupSummary);
                grid.Summary = new SpaGridSummary() { GroupItems = helper.GetSummaryItems() };
            }
            if (Model.IsFooterVisible) {
                // Total items come from each column's Summary entries in Index order. Each summary
                // type is turned into SummaryItemType by name through Enum.Parse, which throws if
                // SummaryItemType has no member of the same name.
                IEnumerable<ISummaryItem> totalItems = Model.Columns
                    .Where(column => column.Summary.Count > 0)
                    .SelectMany(column => column.Summary
                        .OrderBy(summary => summary.Index)
                        .Select(summary => helper.CreateItem(column.FieldName, (SummaryItemType)Enum.Parse(typeof(SummaryItemType), summary.SummaryType.ToString()))));
                helper.SetItems(totalItems.ToList());
                // A summary object may already exist from the group items; it is reused, so both
                // kinds sit in one object.
                if (grid.Summary == null) {
                    grid.Summary = new SpaGridSummary();
                }
                grid.Summary.TotalItems = helper.GetSummaryItems();
            }
        }
        public override IContextMenuTemplate ContextMenuTemplate {
            get {
                return contextMenu;
            }
        }
    }
}
