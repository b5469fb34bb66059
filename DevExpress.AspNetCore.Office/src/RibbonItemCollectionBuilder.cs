/*
 * A generic base builder appends, inserts and removes ribbon item models in a
 * Collection<RibbonItemInfo> that it receives and never copies, so each change lands directly in
 * the caller's list. Its type parameter is the concrete subclass itself, which lets the chaining
 * methods return that derived type instead of the base. Parameterless Add and Insert methods
 * create an item with default settings, place it in the list, and return a per-item builder that
 * wraps the same object, so later fluent calls edit the entry already in the list. Overloads that
 * take every setting return this collection builder instead, so more items can be chained.
 */
using System.Collections.ObjectModel;

namespace DevExpress.AspNetCore.Office {
    /// <summary>
    /// The constraint makes each (TItemCollectionBuilder)this cast succeed when a subclass passes
    /// itself as the argument; a subclass that names a different derived builder gets
    /// InvalidCastException at run time.
    /// </summary>
    public abstract class RibbonItemCollectionBuilder<TItemCollectionBuilder> where TItemCollectionBuilder : RibbonItemCollectionBuilder<TItemCollectionBuilder>
    {
        protected Collection<Internal.RibbonItemInfo> Collection { get; }
        protected internal RibbonItemCollectionBuilder(Collection<Internal.RibbonItemInfo> collection)
        {
            Collection = collection;
        }
        /// <summary>
        /// Creates a non-toggle button with empty text, name and icon, which the caller fills in
        /// through the returned builder.
        /// </summary>
        public RibbonButtonItemBuilder AddButton()
        {
            Internal.RibbonButtonItemInfo info = new Internal.RibbonButtonItemInfo(false);
            return AddButtonByInfo(info);
        }
        /// <summary>
        /// Collection&lt;T&gt;.Insert throws ArgumentOutOfRangeException when index is below 0 or
        /// above Count, and an index equal to Count appends.
        /// </summary>
        public RibbonButtonItemBuilder InsertButton(int index)
        {
            Internal.RibbonButtonItemInfo info = new Internal.RibbonButtonItemInfo(false);
            return InsertButtonByInfo(index, info);
        }
        /// <summary>
        /// commandName becomes the item's Name and showText becomes its AlwaysShowText.
        /// </summary>
        public TItemCollectionBuilder AddButton(string text, string commandName, bool beginGroup, string icon, bool showText)
        {
            Internal.RibbonButtonItemInfo info = new Internal.RibbonButtonItemInfo(text, commandName, beginGroup, icon, showText, false);
            Collection.Add(info);
            return (TItemCollectionBuilder)this;
        }
        /// <summary>
        /// Same as AddButton except that IsToggleMode is true from the start;
        /// RibbonButtonItemBuilder has no setter for it, so the creating method decides the mode.
        /// </summary>
        public RibbonButtonItemBuilder AddToggleButton()
        {
            Internal.RibbonButtonItemInfo info = new Internal.RibbonButtonItemInfo(true);
            return AddButtonByInfo(info);
        }
        public RibbonButtonItemBuilder InsertToggleButton(int index)
        {
            Internal.RibbonButtonItemInfo info = new Internal.RibbonButtonItemInfo(true);
            return InsertButtonByInfo(index, info);
        }
        public TItemCollectionBuilder AddToggleButton(string text, string commandName, bool beginGroup, string icon, bool showText)
        {
            Internal.RibbonButtonItemInfo info = new Internal.RibbonButtonItemInfo(text, commandName, beginGroup, icon, showText, true);
            Collection.Add(info);
            return (TItemCollectionBuilder)this;
        }
        /// <summary>
        /// The menu already has an empty sub-item list from its constructor, and the returned
        /// builder's Items callback fills it.
        /// </summary>
        public RibbonMenuItemBuilder AddMenu()
        {
            Internal.RibbonMenuItemInfo info = new Internal.RibbonMenuItemInfo();
            Collection.Add(info);
            return new RibbonMenuItemBuilder(info);
        }
        public RibbonMenuItemBuilder InsertMenu(int index)
        {
            Internal.RibbonMenuItemInfo info = new Internal.RibbonMenuItemInfo();
            Collection.Insert(index, info);
            return new RibbonMenuItemBuilder(info);
        }
        /// <summary>
        /// The select box starts with width 100 and an empty DataSource.
        /// </summary>
        public RibbonSelectBoxItemBuilder AddSelectBox()
        {
            Internal.RibbonSelectBoxItemInfo info = new Internal.RibbonSelectBoxItemInfo();
            Collection.Add(info);
            return new RibbonSelectBoxItemBuilder(info);
        }
        public RibbonSelectBoxItemBuilder InsertSelectBox(int index)
        {
            Internal.RibbonSelectBoxItemInfo info = new Internal.RibbonSelectBoxItemInfo();
            Collection.Insert(index, info);
            return new RibbonSelectBoxItemBuilder(info);
        }
        public RibbonNumberBoxItemBuilder AddNumberBox()
        {
            Internal.RibbonNumberBoxItemInfo info = new Internal.RibbonNumberBoxItemInfo();
            Collection.Add(info);
            return new RibbonNumberBoxItemBuilder(info);
        }
        public RibbonNumberBoxItemBuilder InsertNumberBox(int index)
        {
            Internal.RibbonNumberBoxItemInfo info = new Internal.RibbonNumberBoxItemInfo();
            Collection.Insert(index, info);
            return new RibbonNumberBoxItemBuilder(info);
        }
        /// <summary>
        /// The int step is widened to the model's float Step; for example, AddNumberBox("Size",
        /// "size", false, 1, 72, 2, 80) stores Min 1, Max 72, Step 2.0 and Width 80.
        /// </summary>
        public TItemCollectionBuilder AddNumberBox(string text, string name, bool beginGroup, int min, int max, int step, int width)
        {
            Internal.RibbonNumberBoxItemInfo info = new Internal.RibbonNumberBoxItemInfo(text, name, beginGroup, min, max, step, width);
            Collection.Add(info);
            return (TItemCollectionBuilder)this;
        }
        public RibbonColorBoxItemBuilder AddColorBox()
        {
            Internal.RibbonColorBoxItemInfo info = new Internal.RibbonColorBoxItemInfo();
            Collection.Add(info);
            return new RibbonColorBoxItemBuilder(info);
        }
        public RibbonColorBoxItemBuilder InsertColorBox(int index)
        {
            Internal.RibbonColorBoxItemInfo info = new Internal.RibbonColorBoxItemInfo();
            Collection.Insert(index, info);
            return new RibbonColorBoxItemBuilder(info);
        }
        /// <summary>
        /// The color string is stored unchanged in the model's Value.
        /// </summary>
        public TItemCollectionBuilder AddColorBox(string text, string name, bool beginGroup, string color)
        {
            Internal.RibbonColorBoxItemInfo info = new Internal.RibbonColorBoxItemInfo(text, name, beginGroup, color);
            Collection.Add(info);
            return (TItemCollectionBuilder)this;
        }
        /// <summary>
        /// Out-of-range indexes, negative ones included, are ignored instead of throwing, unlike
        /// the Insert methods, so removing from an empty collection does nothing.
        /// </summary>
        public TItemCollectionBuilder RemoveAt(int index)
        {
            if (index >= 0 && index < Collection.Count)
            {
                Collection.RemoveAt(index);
            }
            return (TItemCollectionBuilder)this;
        }
        /// <summary>
        /// Empties the shared list; item builders obtained earlier still point at objects that are
        /// no longer in it, so their edits stop reaching the collection.
        /// </summary>
        public TItemCollectionBuilder Clear()
        {
            Collection.Clear();
            return (TItemCollectionBuilder)this;
        }
        /// <summary>
        /// These protected helpers let a subclass place an item it has already configured and still
        /// get the matching builder; the public button Add and Insert methods above go through the
        /// first two.
        /// </summary>
        protected RibbonButtonItemBuilder AddButtonByInfo(Internal.RibbonButtonItemInfo info)
        {
            Collection.Add(info);
            return new RibbonButtonItemBuilder(info);
        }
        protected RibbonButtonItemBuilder InsertButtonByInfo(int index, Internal.RibbonButtonItemInfo info)
        {
            Collection.Insert(index, info);
            return new RibbonButtonItemBuilder(info);
        }
        /// <summary>
        /// The menu, select box, number box and color box helpers repeat the same place-then-wrap
        /// pattern, and their Insert variants throw for the same index range as
        /// Collection&lt;T&gt;.Insert.
        /// </summary>
        protected RibbonMenuItemBuilder AddMenuByInfo(Internal.RibbonMenuItemInfo info)
        {
            Collection.Add(info);
            return new RibbonMenuItemBuilder(info);
        }
        protected RibbonMenuItemBuilder InsertMenuByInfo(int index, Internal.RibbonMenuItemInfo info)
        {
            Collection.Insert(index, info);
            return new RibbonMenuItemBuilder(info);
        }
        protected RibbonSelectBoxItemBuilder AddSelectBoxByInfo(Internal.RibbonSelectBoxItemInfo info)
        {
            Collection.Add(info);
            return new RibbonSelectBoxItemBuilder(info);
        }
        protected RibbonSelectBoxItemBuilder InsertSelectBoxByInfo(int index, Internal.RibbonSelectBoxItemInfo info)
        {
            Collection.Insert(index, info);
            return new RibbonSelectBoxItemBuilder(info);
        }
        protected RibbonNumberBoxItemBuilder AddNumberBoxByInfo(Internal.RibbonNumberBoxItemInfo info)
        {
            Collection.Add(info);
            return new RibbonNumberBoxItemBuilder(info);
        }
        protected RibbonNumberBoxItemBuilder InsertNumberBoxByInfo(int index, Internal.RibbonNumberBoxItemInfo info)
        {
            Collection.Insert(index, info);
            return new RibbonNumberBoxItemBuilder(info);
        }
        protected RibbonColorBoxItemBuilder AddColorBoxByInfo(Internal.RibbonColorBoxItemInfo info)
        {
            Collection.Add(info);
            return new RibbonColorBoxItemBuilder(info);
        }
        protected RibbonColorBoxItemBuilder InsertColorBoxByInfo(int index, Internal.RibbonColorBoxItemInfo info)
        {
            Collection.Insert(index, info);
            return new RibbonColorBoxItemBuilder(info);
        }
    }
}
