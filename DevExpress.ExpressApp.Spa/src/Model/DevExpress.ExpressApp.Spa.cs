using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Represents actions with the string or integer data type.
	/// </summary>
	/// <inheritdoc/>
	public class ParameterizedCommand : Command
	{
		/// <summary>
		/// Stored and serialized under "mode"; no default is set here.
		/// </summary>
		[JsonProperty("mode")]
		public string Mode
        {
            get { return GetPropertyValue<string>("mode"); }
            set { SetPropertyValue("mode", value); }
        }
		/// <summary>
		/// A string that is displayed when the text editor is empty. Only one-line hints are supported.
		/// </summary>
		[JsonProperty("placeholder")]
		public string Placeholder
		{
			get { return GetPropertyValue<string>("placeholder"); }
			set { SetPropertyValue("placeholder", value); }
		}
		/// <summary>
		/// Specifies whether the clear button is available.
		/// </summary>
		[JsonProperty("showClearButton")]
		public bool ShowClearButton
		{
			get { return GetPropertyValue<bool>("showClearButton"); }
			set { SetPropertyValue("showClearButton", value); }
		}
		/// <summary>
		/// Shares the key "defaultValue" with the JsonProperty on Value; renaming one without the
		/// other splits the getter/setter from the serialized name.
		/// </summary>
		public const string ValueKeyName = "defaultValue";
		/// <summary>
		/// Default value
		/// </summary>
		[JsonProperty("defaultValue")]
		public Object Value
		{
			get { return GetPropertyValue<Object>(ValueKeyName); }
			// The dynamic cast makes overload resolution of SetPropertyValue happen at run time on
			// the value's actual type, so a boxed int or string is stored as that type rather than
			// as object.
			set { SetPropertyValue(ValueKeyName, (dynamic)value); }
		}
	}

	// for string editing
	/// <summary>
	/// Represents actions with the string data. The string parameters of the initiated XAF action will be recognized as StringCommand.
	/// </summary>
	/// <inheritdoc/>
	public class StringCommand : ParameterizedCommand
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StringCommand"/> class.
		/// </summary>
		public StringCommand() : base()
		{
			Type = "command.string";
		}
	}

	/// <summary>
	/// Represents actions with the integer data. int parameters of the initiated XAF action will be recognized as IntegerCommand.
	/// </summary>
	/// <inheritdoc/>
	public class IntegerCommand : ParameterizedCommand
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IntegerCommand"/> class.
		/// </summary>
		public IntegerCommand() : base()
		{
			Type = "command.integer";
		}
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Corresponds to an existing SingleChoiceAction XAF action.
	/// </summary>
	public class SingleChoiceActionCommand : Command
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SingleChoiceActionCommand"/> class.
		/// </summary>
		public SingleChoiceActionCommand()
		{
			Type = "command.xafSingleChoiceAction";
		}
		/// <summary>
		/// Gets or sets the name of the specified SingleChoiceAction action, whose items are used as items of the current command.
		/// </summary>
		[JsonProperty(PropertyName = "actionText")]
		public string ActionText
        {
            get { return GetPropertyValue<string>("actionText"); }
            set { SetPropertyValue("actionText", value); }
        }
		/// <summary>
		/// Gets or sets the collection of items to display.
		/// </summary>
		[JsonProperty(PropertyName = "items")]
		public List<Command> Items
        {
            get { return GetPropertyValue<List<Command>>("items"); }
            set { SetPropertyValue("items", value); }
        }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Corresponds to the DevExtreme SelectBox widget.
	/// </summary>
	public class ListCommand : Command
	{
		/// <summary>
		/// Same key as the JsonProperty on DefaultValue below; the two must stay equal or the
		/// stored value and the JSON field drift apart.
		/// </summary>
		public const string SelectedItemIdKey = "defaultValue";
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ListCommand"/> class.
		/// </summary>
		public ListCommand()
		{
			Type = "command.list";
		}
		/// <summary>
		/// Gets or sets the name of the item property that is used as a value.
		/// </summary>
		[JsonProperty(PropertyName = "valueExpr")]
		public string ValueExpr
        {
            get { return GetPropertyValue<string>("valueExpr"); }
            set { SetPropertyValue("valueExpr", value); }
        }
		/// <summary>
		/// Gets or sets the name of the item property that is used as a display value.
		/// </summary>
		[JsonProperty(PropertyName = "displayExpr")]
		public string DisplayExpr
        {
            get { return GetPropertyValue<string>("displayExpr"); }
            set { SetPropertyValue("displayExpr", value); }
        }
		/// <summary>
		/// Gets or sets the identifier of the item that is selected by default.
		/// </summary>
		[JsonProperty(PropertyName = "defaultValue")]
		public string DefaultValue
		{
			get { return GetPropertyValue<string>(SelectedItemIdKey); }
			set { SetPropertyValue(SelectedItemIdKey, value); }
		}
		/// <summary>
		/// Gets or sets a value indicating whether the search box is displayed when the popup menu is opened.
		/// </summary>
		[JsonProperty(PropertyName = "searchEnabled")]
		public bool SearchEnabled
        {
            get { return GetPropertyValue<bool>("searchEnabled"); }
            set { SetPropertyValue("searchEnabled", value); }
        }
		/// <summary>
		/// Gets or sets a value indicating whether the title is enabled when the popup menu is open. Applies to phones and tablets.
		/// </summary>
		[JsonProperty(PropertyName = "showPopupTitle")]
		public bool ShowPopupTitle
        {
            get { return GetPropertyValue<bool>("showPopupTitle"); }
            set { SetPropertyValue("showPopupTitle", value); }
        }
		/// <summary>
		/// Gets or sets a value indicating whether the cancel button is enabled when the popup menu is open. Applies to phones and tablets.
		/// </summary>
		[JsonProperty(PropertyName = "showCancelButton")]
		public bool ShowCancelButton
        {
            get { return GetPropertyValue<bool>("showCancelButton"); }
            set { SetPropertyValue("showCancelButton", value); }
        }
		/// <summary>
		/// Specifies items to display.
		/// </summary>
		[JsonProperty(PropertyName = "items")]
		public List<ListCommandItem> Items
        {
            get { return GetPropertyValue<List<ListCommandItem>>("items"); }
            set { SetPropertyValue("items", value); }
        }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Represents an item displayed by ListCommand.
	/// </summary>
	public class ListCommandItem : Command
	{
		/// <summary>
		/// Gets or sets the identifier of the node including the current item.
		/// </summary>
		[JsonProperty(PropertyName = "idPath")]
		public string IdPath
        {
            get { return GetPropertyValue<string>("idPath"); }
            // Setting IdPath also overwrites Id, so the item's identifier always follows its path;
            // assigning Id afterwards breaks that link.
            set { SetPropertyValue("idPath", value); Id = value; }
        }
    }
}
namespace DevExpress.ExpressApp.Spa.Model
{
	public class XafUserInfoCommand : Command
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="XafUserInfoCommand"/> class.
		/// </summary>
		public XafUserInfoCommand()
		{
			Type = "command.xafUserInfo";
			// Each new user-info command gets its own options object, so NavigationItemOptions is
			// not null unless replaced.
			NavigationItemOptions = new NavigationItemOptions();
		}
		/// <summary>
		/// Stored under "locateInMenu" as a string.
		/// </summary>
		[JsonProperty("locateInMenu")]
		public string LocateInMenu
        {
            get { return GetPropertyValue<string>("locateInMenu"); }
            set { SetPropertyValue("locateInMenu", value); }
        }
		[JsonProperty("items")]
		public List<object> Items
        {
            get { return GetPropertyValue<List<object>>("items"); }
            set { SetPropertyValue("items", value); }
        }
		[JsonProperty("navigationItemOptions")]
		public NavigationItemOptions NavigationItemOptions
        {
            get { return GetPropertyValue<NavigationItemOptions>("navigationItemOptions"); }
            set { SetPropertyValue("navigationItemOptions", value); }
        }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Specifies where the XafUserInfoCommand item should be located within the Navigation component.
	/// </summary>
	public class NavigationItemOptions : Component
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NavigationItemOptions"/> class.
		/// </summary>
		public NavigationItemOptions()
		{
			// An empty type string, not null, so the "type" key is present with no value.
			Type = "";
		}
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// The base class for all DevExtreme components.
	/// </summary>
	/// <inheritdoc/>
	public class Component : BaseComponent
	{
		/// <summary>
		/// Gets or sets the component type.
		/// </summary>
		[JsonProperty(PropertyName = "type")]
		public string Type
        {
            get { return GetPropertyValue<string>("type"); }
            set { SetPropertyValue("type", value); }
        }
		/// <summary>
		/// Gets or sets a value indicating whether the component is visible. A function returning a boolean value can be specified.
		/// </summary>
		[JsonProperty(PropertyName = "visible")]
		public Object Visible
        {
            get { return GetPropertyValue<Object>("visible"); }
            // The dynamic cast lets a bool or a Function be stored under its own run-time type,
            // since the client accepts either.
            set { SetPropertyValue("visible", (dynamic)value); }
        }
		/// <summary>
		/// Gets or sets a value indicating whether the component is disabled.
		/// </summary>
		[JsonProperty(PropertyName = "disabled")]
		public Object Disabled
        {
            get { return GetPropertyValue<Object>("disabled"); }
            set { SetPropertyValue("disabled", (dynamic)value); }
        }
		/// <summary>
		/// This property allows you to apply a style to the widget, for example: <code>"{ backgroundColor:"red }</code>.
		/// </summary>
		[JsonProperty(PropertyName = "style")]
		public Dictionary<string, Object> Style
        {
            get { return GetPropertyValue<Dictionary<string, Object>>("style"); }
            set { SetPropertyValue("style", value); }
        }
		/// <summary>
		/// Applies a style with the specified <paramref name="key"/> to the element.
		/// </summary>
		/// <param name="key">The name of a CSS property, for example, <c>background-color</c>.</param>
		/// <param name="value">A value that is applied to the specified property.</param>
		public void SetStyle(String key, String value)
		{
			// Creates the dictionary on first use, so callers need not initialise Style before
			// adding entries.
			if (Style == null)
				Style = new Dictionary<string, object>();

			// The indexer replaces an existing entry for the same key instead of throwing on a
			// duplicate.
			Style[key] = value;
		}
		/// <summary>
		/// Sets a style that uses pixels as a unit of measurement.
		/// </summary>
		/// <param name="key">The name of a CSS property, for example, <c>border-width</c>.</param>
		/// <param name="value">A value that is to be converted to pixels. For example, if a value of 1 is specified, then the style will be <c>border-width: 1px</c>.</param>
		public void SetStyleInPixels(String key, Int32 value)
		{
			// For example, key "border-width" with value 1 stores "1px"; negative values pass
			// through unchanged, as "-2px".
			SetStyle(key, value + "px");
		}
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Describes a data source or its child items. This class is required when working with widgets that take hierarchical dataset as a source (for example, <see cref="DataGrid"/> or <see cref="TreeView"/>).
	/// </summary>
	public class DataSource : BaseComponent
	{
		/// <summary>
		/// Gets or sets grouping details for the current node.
		/// </summary>
		[JsonProperty(PropertyName = "group")]
		public Object Group
        {
            get { return GetPropertyValue<Object>("group"); }
            set { SetPropertyValue("group", (dynamic)value); }
        }
		/// <summary>
		/// Gets or sets the name of the property that defines the current property. This name will be displayed on its corresponding hierarchical node in a widget that uses hierarchical dataset as a source.
		/// </summary>
		[JsonProperty(PropertyName = "propertyName")]
		public string PropertyName
        {
            get { return GetPropertyValue<string>("propertyName"); }
            set { SetPropertyValue("propertyName", value); }
        }
		[JsonProperty(PropertyName = "store")]
		public Store Store
        {
            get { return GetPropertyValue<Store>("store"); }
            set { SetPropertyValue("store", value); }
        }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Plain auto-properties, unlike the components, which keep their values in the key store.
	/// </summary>
	public class DataSourceSorting
	{
		/// <summary>
		/// Name of the field the data is sorted by.
		/// </summary>
		[JsonProperty(PropertyName = "getter")]
		public String Getter { get; set; }
		/// <summary>
		/// True sorts in descending order, false in ascending.
		/// </summary>
		[JsonProperty(PropertyName = "desc")]
		public Boolean Desc { get; set; }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Represents a DetailView.
	/// </summary>
	public class DetailView : ViewConfig
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DetailView"/> class.
		/// </summary>
		public DetailView()
		{
			Type = "detailView";
		}
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Defines editing abilities of the text editor.
	/// </summary>
	public class Editor : TitledComponent
	{
		/// <summary>
		/// Gets or sets the text editor's default value.
		/// </summary>
		[JsonProperty(PropertyName = "value")]
		public Object Value
        {
            get { return GetPropertyValue<Object>("value"); }
            set { SetPropertyValue("value", (dynamic)value); }
        }
		/// <summary>
		/// Gets or sets a string that is displayed when the text editor is empty. Only one-line hints are supported.
		/// </summary>
		[JsonProperty(PropertyName = "placeholder")]
		public string Placeholder
		{
			get { return GetPropertyValue<string>("placeholder"); }
			set { SetPropertyValue("placeholder", value); }
		}
		/// <summary>
		/// Specifies whether the editor is read-only. A function returning a boolean value can be specified.
		/// </summary>
		[JsonProperty(PropertyName = "readOnly")]
		public Object ReadOnly
        {
            get { return GetPropertyValue<Object>("readOnly"); }
            set { SetPropertyValue("readOnly", (dynamic)value); }
        }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Represents a user-defined function.
	/// </summary>
	public class Function : BaseComponent
	{
		/// <summary>
		/// Gets or sets JavaScript code.
		/// </summary>
		[JsonProperty(PropertyName = "$code")]
		public String Code
        {
            get { return GetPropertyValue<String>("$code"); }
            set { SetPropertyValue("$code", value); }
        }
		/// <summary>
		/// Gets or sets the  action.
		/// </summary>
		[JsonProperty(PropertyName = "$action")]
		public Action Action
        {
            get { return GetPropertyValue<Action>("$action"); }
            // Id is taken from value.ActionId, so assigning null throws a NullReferenceException
            // after the "$action" entry has already been stored.
            set { SetPropertyValue("$action", value); Id = value.ActionId; }
        }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Describes a form that can be displayed within DataItem.
	/// </summary>
	public class Form : TitledComponent
	{
		public Form() : base()
		{
			Type = "xaf-form";
			// Scrolling is on by default for every new form; callers must set it to false
			// explicitly to turn it off.
			this.ScrollingEnabled = true;
		}
		/// <summary>
		/// Gets or sets a value determining whether to display a colon after each form field label.
		/// </summary>
		[JsonProperty(PropertyName = "showColonAfterLabel")]
		public Object ShowColonAfterLabel
        {
            get { return GetPropertyValue<Object>("showColonAfterLabel"); }
            set { SetPropertyValue("showColonAfterLabel", (dynamic)value); }
        }
		/// <summary>
		/// Specifies the location of the labels within the form.
		/// </summary>
		[JsonProperty(PropertyName = "labelLocation")]
		public string LabelLocation
        {
            get { return GetPropertyValue<string>("labelLocation"); }
            set { SetPropertyValue("labelLocation", value); }
        }
		/// <summary>
		/// Fixes the number of columns in the form by specifying the number of columns or an array of the  objects containing the size of the screen that should be occupied by a specified number of columns.
		/// </summary>
		[JsonProperty(PropertyName = "colCount")]
		public int ColCount
        {
            get { return GetPropertyValue<int>("colCount"); }
            set { SetPropertyValue("colCount", value); }
        }
		/// <summary>
		/// Gets or sets an array of components.
		/// </summary>
		[JsonProperty(PropertyName = "items")]
		public List<Component> Items
        {
            get { return GetPropertyValue<List<Component>>("items"); }
            set { SetPropertyValue("items", value); }
        }
		/// <summary>
		/// Gets or sets a value indicating whether this form can have a scrollbar or not.
		/// </summary>
		[JsonProperty(PropertyName = "scrollingEnabled")]
		public Boolean ScrollingEnabled
        {
            get { return GetPropertyValue<Boolean>("scrollingEnabled"); }
            set { SetPropertyValue("scrollingEnabled", value); }
        }
		/// <summary>
		/// Gets an array of components.
		/// </summary>
		public List<Component> Components { get { return Items; } }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Represents a  component that can contain multiple components.
	/// </summary>
	/// <inheritdoc/>
	public class GroupItem : TitledComponent
	{
		/// <summary>
		/// A  component that can contain multiple components.
		/// </summary>
		public GroupItem() : base()
		{
			// itemType is set without a typed property, so it reaches the JSON only through the
			// stored property values; there is no member to change it afterwards.
			SetPropertyValue("itemType", "group");
		}
		/// <summary>
		/// Gets or sets the caption displayed on the group block.
		/// </summary>
		[JsonProperty(PropertyName = "caption")]
		public string Caption
        {
            get { return GetPropertyValue<string>("caption"); }
            set { SetPropertyValue("caption", value); }
        }
		/// <summary>
		/// Gets or sets the number of columns that a component occupies on the . The default value is <c>1</c>.
		/// </summary>
		[JsonProperty(PropertyName = "colCount")]
		public int ColCount
        {
            get { return GetPropertyValue<int>("colCount"); }
            set { SetPropertyValue("colCount", value); }
        }
		/// <summary>
		/// Gets or sets the components to display within this group.
		/// </summary>
		[JsonProperty(PropertyName = "items")]
		public List<Component> Items
        {
            get { return GetPropertyValue<List<Component>>("items"); }
            set { SetPropertyValue("items", value); }
        }
		/// <summary>
		/// Gets components to display within this group.
		/// </summary>
		public List<Component> Components { get { return Items; } }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// A component that can contain multiple pages placed in tabs.
	/// </summary>
	/// <inheritdoc/>
	public class TabbedItem : Component
	{
		/// <summary>
		/// A component that can contain multiple pages placed in tabs.
		/// </summary>
		public TabbedItem() : base()
		{
			// Like GroupItem, marks the item kind through the raw "itemType" entry rather than
			// Type.
			SetPropertyValue("itemType", "tabbed");
		}
		/// <summary>
		/// Gets or sets the components to display within this Tabbed item.
		/// </summary>
		[JsonProperty(PropertyName = "tabs")]
		public List<SpaTab> Tabs
        {
            get { return GetPropertyValue<List<SpaTab>>("tabs"); }
            set { SetPropertyValue("tabs", value); }
        }
		/// <summary>
		/// Gets tabs to display within this tabbed item.
		/// </summary>
		public List<Component> Components { get { return new List<Component>(Tabs); } }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Describes a single tab in <see cref="TabbedItem"/> item.
	/// </summary>
	public class SpaTab : TitledComponent
	{
		/// <summary>
		/// Gets or sets a list of components that are displayed within this tab.
		/// </summary>
		[JsonProperty(PropertyName = "items")]
		public List<Component> Items
        {
            get { return GetPropertyValue<List<Component>>("items"); }
            set { SetPropertyValue("items", value); }
        }
		/// <summary>
		/// Gets or sets a path to this tab thumbnail.
		/// </summary>
		[JsonProperty(PropertyName = "icon")]
		public String Icon
        {
            get { return GetPropertyValue<String>("icon"); }
            set { SetPropertyValue("icon", value); }
        }
		/// <summary>
		/// Gets components to display within this tabbed item.
		/// </summary>
		public List<Component> Components { get { return new List<Component>(Items); } }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// A single-line text editor.
	/// </summary>
	public class Input : Editor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Input"/> class.
		/// </summary>
		public Input() : base()
		{
			Type = "input";
		}
		/// <summary>
		/// Gets or sets the maximum length of a String.
		/// </summary>
		[JsonProperty(PropertyName = "maxLength")]
		public int MaxLength
        {
            get { return GetPropertyValue<int>("maxLength"); }
            set { SetPropertyValue("maxLength", value); }
        }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Corresponds to the DevExtreme Label widget.
	/// </summary>
	/// <inheritdoc/>
	public class Label : TitledComponent
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Label"/> class.
		/// </summary>
		public Label()
		{
			Type = "label";
		}
		/// <summary>
		/// Gets or sets the text to display within the label.
		/// </summary>
		[JsonProperty(PropertyName = "text")]
		public String Text
        {
            get { return GetPropertyValue<String>("text"); }
            set { SetPropertyValue("text", value); }
        }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Represents a ListView.
	/// </summary>
	/// <inheritdoc/>
	public class ListView : ViewConfig
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ListView"/> class.
		/// </summary>
		public ListView()
		{
			Type = "listView";
		}
 	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	public class Navigation : BaseComponent
	{
		public Navigation()
		{
			// Starts with an empty list so items can be added without a null check.
			Items = new List<NavigationItem>();
		}
		/// <summary>
		/// Identifier of the item selected when no other is chosen; expected to match the Id of one
		/// of Items.
		/// </summary>
		[JsonProperty("defaultItemId")]
		public string DefaultItemId
        {
            get { return GetPropertyValue<string>("defaultItemId"); }
            set { SetPropertyValue("defaultItemId", value); }
        }
		[JsonProperty("items")]
		public List<NavigationItem> Items
        {
            get { return GetPropertyValue<List<NavigationItem>>("items"); }
            set { SetPropertyValue("items", value); }
        }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	public class NavigationItem : TitledComponent
	{
		/// <summary>
		/// Used both as the JsonProperty name and as the storage key for IsActive, so the two
		/// always match.
		/// </summary>
		public const string ActiveItemKeyName = "isActive"; 
		
		public NavigationItem() { }

		[JsonProperty("icon")]
    	public string Icon 
        {
            get { return GetPropertyValue<string>("icon"); }
            set { SetPropertyValue("icon", value); }
        }
	    [JsonProperty("items")]
        public List<NavigationItem> Items 
        {
            get { return GetPropertyValue<List<NavigationItem>>("items"); }
            set { SetPropertyValue("items", value); }
        }
    	[JsonProperty("onExecute")]
		public Function OnExecute 
        {
            get { return GetPropertyValue<Function>("onExecute"); }
            set { SetPropertyValue("onExecute", value); }
        }
        [JsonProperty(ActiveItemKeyName)]
        public bool IsActive 
        {
            get { return GetPropertyValue<bool>(ActiveItemKeyName); }
            set { SetPropertyValue(ActiveItemKeyName, value); }
        }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// Plain serializable pair of name and type, with no key store behind it.
	/// </summary>
	public class Parameter
	{
		public Parameter()
		{
		}

		[JsonProperty("name")]
		public string Name { get; set; }
		[JsonProperty("type")]
		public string Type { get; set; }
	}
}
namespace DevExpress.ExpressApp.Spa.Model
{
	/// <summary>
	/// A text editor from which a user cannot copy text.
	/// </summary>
	/// <inheritdoc/>
	public class Passbox : Input
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Passbox"/> class.
		/// </summary>
		public Passbox() : base()
		{
			Type = "passbox";
		}
	}
}
