/*
 * Plain data models describe an office-editor ribbon: RibbonSettings holds tabs and context tab
 * categories, tabs hold RibbonItemInfo entries, and menus and select boxes hold their own nested
 * sub-item lists. Each item subclass reports a fixed Type string, so Button, Menu, SelectBox,
 * NumberBox and ColorBox entries can share one Collection<RibbonItemInfo> and still be told apart.
 * The public builders create these objects and change them in place. The models themselves only
 * set defaults in their constructors and, through ShouldSerialize methods, report whether a
 * property holds a non-default value.
 */
using System.Collections.ObjectModel;

namespace DevExpress.AspNetCore.Office.Internal {
    /// <summary>
    /// Constructing with a message sets Enabled to true, so the confirmation is switched on unless
    /// Enabled is cleared afterwards.
    /// </summary>
    public class ConfirmOnLosingChangesSettings {
        public bool Enabled { get; set; }
        public string Message { get; set; }
        public ConfirmOnLosingChangesSettings(string message) {
            Enabled = true;
            Message = message;
        }
    }
    public class RibbonSettings {
        public bool Visible { get; set; }
        public int ActiveTabIndex { get; set; }
        public Collection<RibbonTabInfo> Tabs { get; set; }
        public Collection<RibbonContextTabCategoryInfo> ContextTabCategories { get; set; }
        /// <summary>
        /// Visible starts as true, and both collections are stored by reference, not copied, so
        /// later changes to the passed lists show through.
        /// </summary>
        public RibbonSettings(int activeTabIndex, Collection<RibbonTabInfo> tabs, Collection<RibbonContextTabCategoryInfo> contextTabCategories) {
            Visible = true;
            ActiveTabIndex = activeTabIndex;
            Tabs = tabs;
            ContextTabCategories = contextTabCategories;
        }
    }

    /// <summary>
    /// Shared base for the tab, category, item and sub-item models; no constructor here assigns
    /// LocalizationId, so it stays null unless a caller sets it.
    /// </summary>
    public abstract class LocalizedRibbonInfo {
        public string LocalizationId { get; set; }
        protected LocalizedRibbonInfo() {
        }
    }
    public class RibbonTabInfo : LocalizedRibbonInfo {
        public string Title { get; set; }
        public Collection<RibbonItemInfo> Items { get; set; }
        public RibbonTabInfo(string title, Collection<RibbonItemInfo> items) {
            Title = title;
            Items = items;
        }
    }
    public class RibbonContextTabCategoryInfo : LocalizedRibbonInfo {
        public string Name { get; set; }
        public Collection<RibbonTabInfo> Items { get; set; }
        /// <summary>
        /// Leaves Name and Items null; the two-argument constructor chains here first and then
        /// stores both values.
        /// </summary>
        public RibbonContextTabCategoryInfo() {
        }
        public RibbonContextTabCategoryInfo(string name, Collection<RibbonTabInfo> items) : this() {
            Name = name;
            Items = items;
        }
    }

    public abstract class RibbonItemInfo : LocalizedRibbonInfo {
        /// <summary>
        /// Abstract and get-only, so each concrete subclass fixes its own discriminator string, and
        /// no single instance can change it.
        /// </summary>
        public abstract string Type { get; }
        public string Name { get; set; }
        public bool BeginGroup { get; set; }
        /// <summary>
        /// Leaves Name null and BeginGroup false.
        /// </summary>
        public RibbonItemInfo() {
        }
        /// <summary>
        /// Chains to the two-argument constructor with beginGroup false.
        /// </summary>
        public RibbonItemInfo(string name) : this(name, false) {
        }
        public RibbonItemInfo(string name, bool beginGroup) {
            Name = name;
            BeginGroup = beginGroup;
        }

        /// <summary>
        /// Returns false for a null or empty Name, so a serializer that honors the ShouldSerialize
        /// naming convention can leave the property out; BeginGroup below is likewise reported only
        /// when it is true.
        /// </summary>
        public bool ShouldSerializeName() {
            return !string.IsNullOrEmpty(Name);
        }
        public bool ShouldSerializeBeginGroup() {
            return BeginGroup;
        }
    }
    public abstract class RibbonButtonItemBaseInfo : RibbonItemInfo {
        public string Text { get; set; }
        public string Icon { get; set; }
        public bool AlwaysShowText { get; set; }
        public RibbonButtonItemBaseInfo(string text, string name, bool beginGroup, string icon, bool alwaysShowText) : base(name, beginGroup) {
            Text = text;
            Icon = icon;
            AlwaysShowText = alwaysShowText;
        }

        /// <summary>
        /// Icon is reported only when non-empty; Text and AlwaysShowText have no such method here.
        /// </summary>
        public bool ShouldSerializeIcon() {
            return !string.IsNullOrEmpty(Icon);
        }
    }
    public class RibbonButtonItemInfo : RibbonButtonItemBaseInfo {
        public override string Type => "Button";
        public bool IsToggleMode { get; set; }
        public RibbonButtonItemInfo() : this(false) {
        }
        /// <summary>
        /// Both shorter constructors end in the full one with empty Text, Name and Icon and
        /// AlwaysShowText false, so only the toggle flag varies; ShouldSerializeIsToggleMode
        /// reports that flag only when it is true.
        /// </summary>
        public RibbonButtonItemInfo(bool isToggleMode) : this("", "", false, "", false, isToggleMode) {
        }
        public RibbonButtonItemInfo(string text, string name, bool beginGroup, string icon, bool alwaysShowText, bool isToggleMode) : base(text, name, beginGroup, icon, alwaysShowText) {
            IsToggleMode = isToggleMode;
        }

        public bool ShouldSerializeIsToggleMode() {
            return IsToggleMode;
        }
    }
    public class RibbonMenuItemInfo : RibbonButtonItemBaseInfo {
        public override string Type => "Menu";
        public Collection<RibbonMenuSubItemInfo> Items { get; set; }
        /// <summary>
        /// The full constructor gives every menu a fresh empty Items list, so sub-item builders can
        /// add to it without a null check.
        /// </summary>
        public RibbonMenuItemInfo() : this("", "", false, "", false) {
        }
        public RibbonMenuItemInfo(string text, string name, bool beginGroup, string icon, bool alwaysShowText) : base(text, name, beginGroup, icon, alwaysShowText) {
            Items = new Collection<RibbonMenuSubItemInfo>();
        }
    }
    /// <summary>
    /// Sub-items nest recursively through Items; ShouldSerializeItems reports the list only when it
    /// has at least one entry, so leaf entries carry no empty child list.
    /// </summary>
    public class RibbonMenuSubItemInfo : LocalizedRibbonInfo {
        public string Text { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public bool BeginGroup { get; set; }
        public Collection<RibbonMenuSubItemInfo> Items { get; set; }
        public RibbonMenuSubItemInfo() : this("", "", "", false) {
        }
        public RibbonMenuSubItemInfo(string text, string name, string icon, bool beginGroup) {
            Text = text;
            Name = name;
            Icon = icon;
            BeginGroup = beginGroup;
            Items = new Collection<RibbonMenuSubItemInfo>();
        }

        public bool ShouldSerializeItems() {
            return Items.Count > 0;
        }
        public bool ShouldSerializeBeginGroup() {
            return BeginGroup;
        }
    }
    public class RibbonSelectBoxItemInfo : RibbonItemInfo {
        public override string Type => "SelectBox";
        public string Icon { get; set; }
        public int Width { get; set; }
        public Collection<RibbonSelectBoxSubItemInfo> DataSource { get; set; }
        /// <summary>
        /// These are fixed strings that cannot be set, and they match the Text and Value members of
        /// RibbonSelectBoxSubItemInfo by name apart from case.
        /// </summary>
        public string DisplayExpr => "text";
        public string ValueExpr => "value";
        /// <summary>
        /// Defaults are an empty name, no group break, an empty icon and width 100, plus an empty
        /// DataSource created by the full constructor.
        /// </summary>
        public RibbonSelectBoxItemInfo() : this("", false, "", 100) {
        }
        public RibbonSelectBoxItemInfo(string name, bool beginGroup, string icon, int width) : base(name, beginGroup) {
            Icon = icon;
            Width = width;
            DataSource = new Collection<RibbonSelectBoxSubItemInfo>();
        }
    }
    public class RibbonSelectBoxSubItemInfo : LocalizedRibbonInfo {
        public string Text { get; set; }
        public object Value { get; set; }
        /// <summary>
        /// The default entry has empty Text and an empty string, not null, as its Value.
        /// </summary>
        public RibbonSelectBoxSubItemInfo() : this("", "") {
        }
        public RibbonSelectBoxSubItemInfo(string text, object value) {
            Text = text;
            Value = value;
        }
    }
    public class RibbonNumberBoxItemInfo : RibbonItemInfo {
        public override string Type => "NumberBox";
        public string Text { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        /// <summary>
        /// Step is a float, but the constructor takes an int and widens it implicitly.
        /// </summary>
        public float Step { get; set; }
        public int Width { get; set; }
        /// <summary>
        /// Defaults trace to Text "", Name "", BeginGroup false, Min 0, Max 100, Step 1.0 and Width
        /// 100; Min and Max are stored as given.
        /// </summary>
        public RibbonNumberBoxItemInfo() : this("", "", false, 0, 100, 1, 100) {
        }
        public RibbonNumberBoxItemInfo(string text, string name, bool beginGroup, int min, int max, int step, int width) : base(name, beginGroup) {
            Text = text;
            Min = min;
            Max = max;
            Step = step;
            Width = width;
        }
    }
    public class RibbonColorBoxItemInfo : RibbonItemInfo {
        public override string Type => "ColorBox";
        public string Text { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// The default Value is the string "#000", which is stored as text without parsing.
        /// </summary>
        public RibbonColorBoxItemInfo() : this("", "", false, "#000") {
        }
        public RibbonColorBoxItemInfo(string text, string name, bool beginGroup, string value) : base(name, beginGroup) {
            Text = text;
            Value = value;
        }
    }
}
