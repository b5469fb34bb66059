/*
 * Per-item fluent builders each wrap one ribbon model object and write straight into it, so each
 * setter call changes the entry that already sits in its parent collection. Every setter returns
 * the builder itself to allow chaining. Menus and select boxes also expose a nested collection
 * builder. It is created once over the model's own sub-item list and passed to a caller-supplied
 * callback, and its Add and Insert calls return yet another builder for a single sub-item.
 * CommandName writes the model's Name wherever it is offered.
 */
namespace DevExpress.AspNetCore.Office {
    /// <summary>
    /// The constructor is internal, so only code in this assembly or its friend assemblies, such as
    /// the collection builders, can create one.
    /// </summary>
    public class RibbonButtonItemBuilder {
        protected Internal.RibbonButtonItemInfo Info { get; }
        internal RibbonButtonItemBuilder(Internal.RibbonButtonItemInfo info) {
            Info = info;
        }
        public RibbonButtonItemBuilder Text(string value) {
            Info.Text = value;
            return this;
        }
        public RibbonButtonItemBuilder CommandName(string value) {
            Info.Name = value;
            return this;
        }
        public RibbonButtonItemBuilder Icon(string value) {
            Info.Icon = value;
            return this;
        }
        /// <summary>
        /// Writes AlwaysShowText; apart from CommandName, this is the setter whose name differs
        /// from the property it writes.
        /// </summary>
        public RibbonButtonItemBuilder ShowText(bool value) {
            Info.AlwaysShowText = value;
            return this;
        }
        public RibbonButtonItemBuilder BeginGroup(bool value) {
            Info.BeginGroup = value;
            return this;
        }
    }
    public class RibbonMenuItemBuilder {
        protected Internal.RibbonMenuItemInfo Info { get; }
        protected RibbonMenuSubItemCollectionBuilder RibbonMenuSubItemsCollectionBuilder { get; }
        /// <summary>
        /// The sub-item collection builder is created once here over info.Items, so if the model's
        /// Items is later replaced, this builder keeps editing the old list.
        /// </summary>
        internal RibbonMenuItemBuilder(Internal.RibbonMenuItemInfo info) {
            Info = info;
            RibbonMenuSubItemsCollectionBuilder = new RibbonMenuSubItemCollectionBuilder(info.Items);
        }
        public RibbonMenuItemBuilder Text(string value) {
            Info.Text = value;
            return this;
        }
        public RibbonMenuItemBuilder CommandName(string value) {
            Info.Name = value;
            return this;
        }
        public RibbonMenuItemBuilder Icon(string value) {
            Info.Icon = value;
            return this;
        }
        public RibbonMenuItemBuilder ShowText(bool value) {
            Info.AlwaysShowText = value;
            return this;
        }
        public RibbonMenuItemBuilder BeginGroup(bool value) {
            Info.BeginGroup = value;
            return this;
        }
        /// <summary>
        /// Runs configure at once on the shared sub-item builder, so repeated calls add to the same
        /// list rather than starting over; two calls that each Add one entry leave two sub-items.
        /// </summary>
        public RibbonMenuItemBuilder Items(System.Action<RibbonMenuSubItemCollectionBuilder> configure) {
            configure(RibbonMenuSubItemsCollectionBuilder);
            return this;
        }
    }
    public class RibbonMenuSubItemCollectionBuilder {
        protected System.Collections.ObjectModel.Collection<Internal.RibbonMenuSubItemInfo> Collection { get; }
        internal RibbonMenuSubItemCollectionBuilder(System.Collections.ObjectModel.Collection<Internal.RibbonMenuSubItemInfo> collection) {
            Collection = collection;
        }
        /// <summary>
        /// Creates a sub-item from the given values, which gets its own empty Items list, and
        /// returns the collection builder so entries can be chained.
        /// </summary>
        public RibbonMenuSubItemCollectionBuilder Add(string text, string name, string icon, bool beginGroup) {
            Internal.RibbonMenuSubItemInfo item = new Internal.RibbonMenuSubItemInfo(text, name, icon, beginGroup);
            Collection.Add(item);
            return this;
        }
        /// <summary>
        /// The new entry starts with Text "subItem" and an empty name and icon, for the returned
        /// builder to overwrite.
        /// </summary>
        public RibbonMenuSubItemBuilder Add() {
            Internal.RibbonMenuSubItemInfo item = new Internal.RibbonMenuSubItemInfo("subItem", "", "", false);
            Collection.Add(item);
            return new RibbonMenuSubItemBuilder(item);
        }
        public RibbonMenuSubItemBuilder Insert(int index) {
            Internal.RibbonMenuSubItemInfo item = new Internal.RibbonMenuSubItemInfo("subItem", "", "", false);
            Collection.Insert(index, item);
            return new RibbonMenuSubItemBuilder(item);
        }
        /// <summary>
        /// Wraps an existing entry for editing, and each call returns a new builder over the same
        /// object; unlike RemoveAt, an index outside 0..Count-1 throws ArgumentOutOfRangeException
        /// from the Collection&lt;T&gt; indexer.
        /// </summary>
        public RibbonMenuSubItemBuilder GetAt(int index) {
            return new RibbonMenuSubItemBuilder(Collection[index]);
        }
        /// <summary>
        /// Out-of-range indexes are ignored without error.
        /// </summary>
        public RibbonMenuSubItemCollectionBuilder RemoveAt(int index) {
            if (index >= 0 && index < Collection.Count)
                Collection.RemoveAt(index);
            return this;
        }
        public RibbonMenuSubItemCollectionBuilder Clear() {
            Collection.Clear();
            return this;
        }
    }
    public class RibbonMenuSubItemBuilder {
        protected Internal.RibbonMenuSubItemInfo Info { get; }
        internal RibbonMenuSubItemBuilder(Internal.RibbonMenuSubItemInfo info) {
            Info = info;
        }
        public RibbonMenuSubItemBuilder Text(string value) {
            Info.Text = value;
            return this;
        }
        public RibbonMenuSubItemBuilder CommandName(string value) {
            Info.Name = value;
            return this;
        }
        public RibbonMenuSubItemBuilder Icon(string value) {
            Info.Icon = value;
            return this;
        }
        public RibbonMenuSubItemBuilder BeginGroup(bool value) {
            Info.BeginGroup = value;
            return this;
        }
    }
    public class RibbonSelectBoxItemBuilder {
        protected Internal.RibbonSelectBoxItemInfo Info { get; }
        protected RibbonSelectBoxSubItemCollectionBuilder RibbonSelectBoxSubItemsCollectionBuilder { get; }
        /// <summary>
        /// As with menus, the sub-item builder is bound to info.DataSource at construction, so
        /// replacing DataSource later leaves it on the old list.
        /// </summary>
        internal RibbonSelectBoxItemBuilder(Internal.RibbonSelectBoxItemInfo info) {
            Info = info;
            RibbonSelectBoxSubItemsCollectionBuilder = new RibbonSelectBoxSubItemCollectionBuilder(info.DataSource);
        }
        /// <summary>
        /// Width is stored as given, replacing the model's default of 100.
        /// </summary>
        public RibbonSelectBoxItemBuilder Width(int value) {
            Info.Width = value;
            return this;
        }
        public RibbonSelectBoxItemBuilder CommandName(string value) {
            Info.Name = value;
            return this;
        }
        public RibbonSelectBoxItemBuilder Icon(string value) {
            Info.Icon = value;
            return this;
        }
        public RibbonSelectBoxItemBuilder BeginGroup(bool value) {
            Info.BeginGroup = value;
            return this;
        }
        /// <summary>
        /// Calls configure at once, and repeated calls append to the same DataSource.
        /// </summary>
        public RibbonSelectBoxItemBuilder Items(System.Action<RibbonSelectBoxSubItemCollectionBuilder> configure) {
            configure(RibbonSelectBoxSubItemsCollectionBuilder);
            return this;
        }
    }
    public class RibbonSelectBoxSubItemCollectionBuilder {
        protected System.Collections.ObjectModel.Collection<Internal.RibbonSelectBoxSubItemInfo> Collection { get; }
        internal RibbonSelectBoxSubItemCollectionBuilder(System.Collections.ObjectModel.Collection<Internal.RibbonSelectBoxSubItemInfo> collection) {
            Collection = collection;
        }
        /// <summary>
        /// value is kept as object, so strings, numbers or other types pass through unchanged; for
        /// example, Add("Arial", "Arial") and Add("12", 12) can sit in one list.
        /// </summary>
        public RibbonSelectBoxSubItemCollectionBuilder Add(string text, object value) {
            Internal.RibbonSelectBoxSubItemInfo item = new Internal.RibbonSelectBoxSubItemInfo(text, value);
            Collection.Add(item);
            return this;
        }
        public RibbonSelectBoxSubItemBuilder Add() {
            // The default entry has Text "subItem" and Value "", an empty string rather than null.
            Internal.RibbonSelectBoxSubItemInfo item = new Internal.RibbonSelectBoxSubItemInfo("subItem", "");
            Collection.Add(item);
            return new RibbonSelectBoxSubItemBuilder(item);
        }
        public RibbonSelectBoxSubItemBuilder Insert(int index) {
            Internal.RibbonSelectBoxSubItemInfo item = new Internal.RibbonSelectBoxSubItemInfo("subItem", "");
            Collection.Insert(index, item);
            return new RibbonSelectBoxSubItemBuilder(item);
        }
        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside 0..Count-1, while RemoveAt below
        /// ignores such an index.
        /// </summary>
        public RibbonSelectBoxSubItemBuilder GetAt(int index) {
            return new RibbonSelectBoxSubItemBuilder(Collection[index]);
        }
        public RibbonSelectBoxSubItemCollectionBuilder RemoveAt(int index) {
            if (index >= 0 && index < Collection.Count)
                Collection.RemoveAt(index);
            return this;
        }
        public RibbonSelectBoxSubItemCollectionBuilder Clear() {
            Collection.Clear();
            return this;
        }
    }
    public class RibbonSelectBoxSubItemBuilder {
        protected Internal.RibbonSelectBoxSubItemInfo Info { get; }
        internal RibbonSelectBoxSubItemBuilder(Internal.RibbonSelectBoxSubItemInfo info) {
            Info = info;
        }
        public RibbonSelectBoxSubItemBuilder Text(string value) {
            Info.Text = value;
            return this;
        }
        /// <summary>
        /// Replaces the stored object reference without conversion.
        /// </summary>
        public RibbonSelectBoxSubItemBuilder Value(object value) {
            Info.Value = value;
            return this;
        }
    }
    public class RibbonNumberBoxItemBuilder {
        protected Internal.RibbonNumberBoxItemInfo Info { get; }
        internal RibbonNumberBoxItemBuilder(Internal.RibbonNumberBoxItemInfo info) {
            Info = info;
        }
        public RibbonNumberBoxItemBuilder CommandName(string value) {
            Info.Name = value;
            return this;
        }
        public RibbonNumberBoxItemBuilder BeginGroup(bool value) {
            Info.BeginGroup = value;
            return this;
        }
        public RibbonNumberBoxItemBuilder Text(string value) {
            Info.Text = value;
            return this;
        }
        /// <summary>
        /// Min and Max are written independently, in any order, with no check between them.
        /// </summary>
        public RibbonNumberBoxItemBuilder Min(int value) {
            Info.Min = value;
            return this;
        }
        public RibbonNumberBoxItemBuilder Max(int value) {
            Info.Max = value;
            return this;
        }
        /// <summary>
        /// Takes an int and widens it into the model's float Step, so no fractional step can be set
        /// through this builder; for example, Step(5) stores 5.0.
        /// </summary>
        public RibbonNumberBoxItemBuilder Step(int value) {
            Info.Step = value;
            return this;
        }
        public RibbonNumberBoxItemBuilder Width(int value) {
            Info.Width = value;
            return this;
        }
    }
    public class RibbonColorBoxItemBuilder {
        protected Internal.RibbonColorBoxItemInfo Info { get; }
        internal RibbonColorBoxItemBuilder(Internal.RibbonColorBoxItemInfo info) {
            Info = info;
        }
        public RibbonColorBoxItemBuilder CommandName(string value) {
            Info.Name = value;
            return this;
        }
        /// <summary>
        /// Color writes the model's Value property and keeps the string as given, replacing the
        /// default "#000".
        /// </summary>
        public RibbonColorBoxItemBuilder Color(string value) {
            Info.Value = value;
            return this;
        }
        public RibbonColorBoxItemBuilder BeginGroup(bool value) {
            Info.BeginGroup = value;
            return this;
        }
    }
}
