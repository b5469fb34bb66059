/*
 * Turns framework actions into client-side command descriptions for a single-page UI. A toolbar
 * holder builds the Toolbar component. Each per-action item creates a Command, copies the action's
 * caption, icon, hint, shortcut, enabled and visible state onto it, and keeps it in step with the
 * action. CommandActionBaseItem holds the shared plumbing, and its subclasses choose the command
 * shape: parameterized actions become number or search inputs, and single-choice actions become a
 * button, a nested button menu or a drop-down list. Choice items are wrapped recursively into
 * child commands. Values sent back by the client go the other way through the static
 * SynchronizeActionWithClient methods, which may hold back a selection until matching items exist.
 */
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Localization;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Spa.Actions;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Templates.ActionContainers;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DevExpress.ExpressApp.Spa.Templates.ActionContainers
{
    /// <summary>
    /// Differs from its base only in the main Toolbar it builds, which also records the member name
    /// behind a property-bound list view.
    /// </summary>
    public class NestedToolbarActionContainerHolder : ToolbarActionContainerHolder
    {
        public NestedToolbarActionContainerHolder(string[] leftCategories, string[] centerCategories, string[] rightCategories) : base(leftCategories, centerCategories, rightCategories)
        {
        }

        protected override Component CreateMainComponent()
        {
            var result = new Toolbar() { Id = Id };
            // Both command lists start empty rather than null; this method puts nothing into them.
            result.SelectionDependent = new List<Command>();
            result.SelectionIndependent = new List<Command>();

            // propertyName stays null unless the view is a ListView whose collection source is a
            // PropertyCollectionSource, so any other view sends the toolbar without a property
            // name.
            string propertyName = null;
            var view = View as ListView;
            if (view != null)
            {
                var source = view.CollectionSource as PropertyCollectionSource;
                if (source != null)
                {
                    propertyName = source.MemberInfo.Name;
                }
            }
            result.PropertyName = propertyName;
            return result;
        }
    }

    public class ButtonCommandActionItem : CommandActionBaseItem
    {
        public ButtonCommandActionItem(ActionBase action) : base(action)
        {
        }

        /// <summary>
        /// The cast assumes Control is the ButtonCommand made by CreateControlCore; before
        /// CreateControl runs, Control is null and the call does nothing.
        /// </summary>
        protected override void SetButtonType(ButtonType buttonType)
        {
            if (Control != null) ((ButtonCommand)Control).ButtonType = buttonType;
        }

        protected override Command CreateControlCore()
        {
            return new ButtonCommand();
        }
    }

    /// <summary>
    /// Shared base for items that render an action as a Command. Every setter writes to the control
    /// field and does nothing while it is null, so values pushed before CreateControl are dropped;
    /// CreateControl therefore ends by synchronizing everything again.
    /// </summary>
    public abstract class CommandActionBaseItem : ActionBaseItem
    {
        private Command control;
        protected abstract Command CreateControlCore();

        public CommandActionBaseItem(ActionBase action) : base(action)
        {
            // Image is only the starting value; GetDefaultPaintStyle returns whatever
            // DefaultPaintStyle holds when it is asked, so the property can be changed after
            // construction.
            DefaultPaintStyle = ActionItemPaintStyle.Image;
        }

        /// <summary>
        /// For a selection-dependent action that is currently off, sets the two by-context
        /// selection keys of the given BoolList to true and returns the list converted to bool, so
        /// the result then depends only on its other keys. Example: Enabled is false only because a
        /// single object is required, so the call returns true; if another key is also false, it
        /// still returns false. Independent actions and any value that is already true pass through
        /// unchanged.
        /// </summary>
        private bool CalcStateValue(bool currentValue, BoolList actionState)
        {
            if (!currentValue && Action.SelectionDependencyType != SelectionDependencyType.Independent)
            {
                // The two writes are batched, and the finally block ends the update even if a
                // write throws.
                actionState.BeginUpdate();
                try
                {
                    actionState.SetItemValue("ByContext_RequireSingleObject", true);
                    actionState.SetItemValue("ByContext_RequireMultipleObjects", true);
                }
                finally
                {
                    actionState.EndUpdate();
                }
                return actionState;
            }
            return currentValue;
        }

        protected override void SetCaption(string caption)
        {
            if (control != null)
            {
                // A null or empty caption falls back to the action's own caption.
                control.Text = string.IsNullOrEmpty(caption) ? Action.Caption : caption;
            }
        }

        protected override void SetConfirmationMessage(string message)
        {
            if (control != null)
            {
                // The message is HTML-encoded before it is sent to the client.
                control.ConfirmationMessage = WebUtility.HtmlEncode(message);
            }
        }

        protected override void SetEnabled(bool enabled)
        {
            if (control != null)
            {
                // Passes the action's own Enabled list to CalcStateValue, which can write into
                // that list.
                enabled = CalcStateValue(enabled, Action.Enabled);
                control.Disabled = !enabled;                
            }
        }

        protected override void SetImage(ImageInfo imageInfo)
        {
            if (control != null)
            {
                // The image name becomes a base64 string via the helper; imageInfo is
                // dereferenced, so a null value throws.
                control.Icon = ImageToStringHelper.GetImageBase64(imageInfo.ImageName);
            }
        }

        protected override void SetShortcut(string shortcutString)
        {
            if (control != null)
            {
                control.Shortcut = shortcutString;
            }
        }

        protected override void SetToolTip(string toolTip)
        {
            if (control != null)
            {
                control.Hint = toolTip;
            }
        }

        protected override void SetVisible(bool visible)
        {
            if (control != null)
            {
                // Applies the same selection adjustment as SetEnabled, here to the Active list.
                visible = CalcStateValue(visible, Action.Active);
                control.Visible = visible;
            }
        }

        protected override ActionItemPaintStyle GetDefaultPaintStyle()
        {
            return DefaultPaintStyle;
        }

        protected virtual void SetButtonType(ButtonType buttonType)
        {
        }

        protected override void SynchronizeWithActionCore()
        {
            base.SynchronizeWithActionCore();
            // A value stored under "ButtonType" in Action.Data is applied after the base
            // synchronization; it must be a ButtonType or the cast throws.
            if (Action.Data.ContainsKey("ButtonType"))
                SetButtonType((ButtonType)Action.Data["ButtonType"]);
        }

        /// <summary>
        /// Exposed as Component, so subclasses cast it back to the command type they created.
        /// </summary>
        public Component Control => control;


        #region SynchronizeWithActionPaintStyleDependentProperties

        protected override void SetPaintStyle(ActionItemPaintStyle paintStyle)
        {
            base.SetPaintStyle(paintStyle);
            // Only CaptionAndImage also sets ShowText to "inMenu"; other styles leave ShowText as
            // it was.
            SynchronizeWithActionPaintStyleDependentPropertiesForLocateInMenu(paintStyle);
        }

        private void SynchronizeWithActionPaintStyleDependentPropertiesForLocateInMenu(ActionItemPaintStyle paintStyle)
        {
            if (control != null && paintStyle == ActionItemPaintStyle.CaptionAndImage)
            {
                control.ShowText = "inMenu";
            }
        }

        #endregion

        /// <summary>
        /// Must run before the setters have any effect. The control field is assigned first so that
        /// SynchronizeWithAction, called last, finds it and pushes every property. The controller's
        /// type name is sent only when the action has a controller.
        /// </summary>
        public virtual Command CreateControl()
        {
            control = CreateControlCore();
            control.Id = Action.Id.ToClientIdentifier();            
            if (Action.Controller != null)
            {
                control.ControllerFullName = Action.Controller.GetType().FullName;                
            }
            control.OnExecute = ActionsFunctionHelper.GetOnExecuteFunction(Action);
            SynchronizeWithAction();
            return control;
        }

        #region Props

        public ActionItemPaintStyle DefaultPaintStyle { get; set; }

        #endregion
    }

    /// <summary>
    /// Wraps one ChoiceActionItem as a Command. The abstract CreateControls is called from this
    /// constructor before any subclass constructor body runs, so overrides can rely only on base
    /// state such as ActionItem and Action.
    /// </summary>
    public abstract class CommandSingleChoiceActionItemWrapperBase : ChoiceActionItemWrapper
    {
        private Command commandItem;
        private ChoiceActionBase singleChoiceAction;
        protected abstract Command CreateControls();

        public CommandSingleChoiceActionItemWrapperBase(ChoiceActionItem choiceActionItem, ChoiceActionBase action) : base(choiceActionItem, action)
        {
            // Assigned before CreateControls because subclasses read it through Action while they
            // build.
            singleChoiceAction = action;            
            commandItem = CreateControls();
            // Runs after commandItem exists, since every setter dereferences it.
            SynchronizeWithItem();
        }

        public override void SetCaption(string caption)
        {
            commandItem.Text = caption;
        }

        public override void SetData(object data)
        {
        }

        public override void SetEnabled(bool enabled)
        {
        }

        public override void SetImageName(string imageName)
        {
            commandItem.Icon = ImageToStringHelper.GetImageBase64(imageName);
        }

        public override void SetShortcut(string shortcutString)
        {
            commandItem.Shortcut = shortcutString;
        }

        public override void SetToolTip(string toolTip)
        {
            commandItem.Hint = toolTip;
        }

        public override void SetVisible(bool visible)
        {
            commandItem.Visible = visible;
        }

        public ChoiceActionBase Action => singleChoiceAction;
        public Command CommandItem => commandItem;
    }

    public class ButtonCommandSingleChoiceActionItemWrapper : CommandSingleChoiceActionItemWrapperBase
    {
        public ButtonCommandSingleChoiceActionItemWrapper(ChoiceActionItem choiceActionItem, ChoiceActionBase action) : base(choiceActionItem, action)
        {
        }

        /// <summary>
        /// A leaf item becomes a ButtonCommand whose execute function carries both the action and
        /// this item. An item with children becomes a SingleChoiceActionCommand filled by wrapping
        /// each child recursively, so a tree of any depth maps to nested commands. Example: an item
        /// with children A and B yields a SingleChoiceActionCommand holding two ButtonCommands,
        /// each keyed by its own item Id.
        /// </summary>
        protected override Command CreateControls()
        {
            Command result = null;

            if (ActionItem.Items.Count == 0)
            {
                result = new ButtonCommand()
                {
                    OnExecute = ActionsFunctionHelper.GetOnExecuteFunction(Action, ActionItem)
                };
            }
            else
            {
                SingleChoiceActionCommand controlArea = new SingleChoiceActionCommand();
                controlArea.Items = new List<Command>();
                foreach (ChoiceActionItem actionItem in ActionItem.Items)
                {
                    ButtonCommandSingleChoiceActionItemWrapper commandItem = new ButtonCommandSingleChoiceActionItemWrapper(actionItem, Action);
                    controlArea.Items.Add(commandItem.CommandItem);
                }
                result = controlArea;
            }

            // Both shapes are keyed by the item's Id.
            result.Id = ActionItem.Id;
            return result;
        }
    }

    public class ListCommandSingleChoiceActionItemWrapper : CommandSingleChoiceActionItemWrapperBase
    {
        public ListCommandSingleChoiceActionItemWrapper(ChoiceActionItem choiceActionItem, ChoiceActionBase action) : base(choiceActionItem, action)
        {
        }

        /// <summary>
        /// Builds a flat list entry keyed by the item's id path; child items are not expanded here.
        /// </summary>
        protected override Command CreateControls()
        {
            return new ListCommandItem()
            {
                IdPath = ActionItem.GetIdPath()
            };
        }
    }

    /// <summary>
    /// Renders a ParametrizedAction as a value input. The Action property casts, and the
    /// constructor already reads it, so any other action type fails there with an invalid cast.
    /// </summary>
    public class ParameterizedCommandActionItem : CommandActionBaseItem
    {
        public ParameterizedCommandActionItem(ActionBase action) : base(action) 
        {
            // Stays subscribed until Dispose, so later value changes reach the client command.
            Action.ValueChanged += Action_CurrentValueChanged;
        }

        private void Action_CurrentValueChanged(object sender, EventArgs e)
        {
            // Changes made before CreateControl are ignored here; CreateControl's synchronization
            // copies the value as it is at that point.
            if (Control != null)
            {
                var parametrizedCommand = (ParameterizedCommand)Control;
                SynchronizeWithAction(parametrizedCommand, Action);
            }
        }

        /// <summary>
        /// Example: Int32 and Decimal return true; Single, the unsigned integer types and anything
        /// reported as Object return false and so get a search box.
        /// </summary>
        private static bool IsNumericType(Type valueType)
        {
            switch (Type.GetTypeCode(valueType))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Numeric value types get an IntegerCommand in "number" mode and all others a
        /// StringCommand in "search" mode; both show a clear button.
        /// </summary>
        protected override Command CreateControlCore()
        {
            ParameterizedCommand command = null;
            if (IsNumericType(Action.ValueType))
            {
                command = new IntegerCommand();
                command.Mode = "number";
            }
            else
            {
                command = new StringCommand();
                command.Mode = "search";
            }
            command.ShowClearButton = true;
            return command;
        }

        /// <summary>
        /// Replaces the base caption handling: the argument is ignored, Text is not set, and the
        /// action caption goes only into the menu location settings.
        /// </summary>
        protected override void SetCaption(string caption)
        {
            if (Control != null)
            {
                ((Command)Control).LocateInMenuOptions = new LocateInMenuOptionsSettings()
                {
                    Text = Action.Caption,
                };
            }
        }

        /// <summary>
        /// Runs the base synchronization first, then uses the null-value prompt as the placeholder
        /// and copies the current value; the cast assumes CreateControl has built the control.
        /// </summary>
        protected override void SynchronizeWithActionCore()
        {
            base.SynchronizeWithActionCore();
            var command = (ParameterizedCommand)Control;
            command.Placeholder = Action.NullValuePrompt;
            SynchronizeWithAction(command, Action);
        }

        public ParametrizedAction Action => (ParametrizedAction)base.Action;

        public override void Dispose()
        {
            if (Action != null)
            {
                // Removes the handler added in the constructor before the base cleanup runs.
                Action.ValueChanged -= Action_CurrentValueChanged;
            }

            base.Dispose();
        }

        private void SynchronizeWithAction(ParameterizedCommand command, ParametrizedAction Action)
        {
            command.Value = Action.Value;
        }

        /// <summary>
        /// Copies the client's "defaultValue" entry, if present, straight into Value; when the key
        /// is absent the value is left unchanged.
        /// </summary>
        internal static void SynchronizeActionWithClient(ParametrizedAction action, IDictionary<string, object> clientActionState)
        {
            object defaultValue;
            if (clientActionState.TryGetValue("defaultValue", out defaultValue))
            {
                action.Value = defaultValue;
            }
        }
    }

    public class SingleChoiceActionCommandItem : CommandActionBaseItem
    {
        public SingleChoiceActionCommandItem(ActionBase action) : base(action) 
        {
            // Only the drop-down shape acts on this event; buttons and nested menus ignore
            // selection changes.
            Action.SelectedItemChanged += SingleChoiceActionCommandItem_SelectedItemChanged;
        }

        private void SingleChoiceActionCommandItem_SelectedItemChanged(object sender, EventArgs e)
        {
            if (Control is ListCommand)
                SetSelectedItem((SingleChoiceAction)sender, (ListCommand)Control);
        }

        /// <summary>
        /// Example: with zero or one item the action is a plain button. Operation-style or
        /// hierarchical actions get recursive button wrappers. Any other case, such as three flat
        /// value items, becomes a ListCommand matched by "idPath" and shown by "text", with cancel,
        /// search and popup title turned off.
        /// </summary>
        protected override Command CreateControlCore()
        {
            var sAction = Action;
            if (sAction.Items.Count <= 1)
            {
                return new ButtonCommand();
            }
            if (sAction.ItemType == SingleChoiceActionItemType.ItemIsOperation || sAction.IsHierarchical())
            {
                return new SingleChoiceActionCommand()
                {
                    Items = sAction.Items.Select(item => new ButtonCommandSingleChoiceActionItemWrapper(item, sAction).CommandItem).ToList(),
                };
            }
            var result = new ListCommand() {
                Items = sAction.Items.Select(item => new ListCommandSingleChoiceActionItemWrapper(item, sAction).CommandItem).OfType<ListCommandItem>().ToList(),
                ValueExpr = "idPath",
                DisplayExpr = "text",
            };
            result.ShowCancelButton = false;
            result.SearchEnabled = false;
            result.ShowPopupTitle = false;
            // Seeds the list's default value from the current selection; when nothing is selected
            // it stays unset.
            SetSelectedItem(sAction, result);
            return result;
        }

        protected override void SetButtonType(ButtonType buttonType)
        {
            // Only the plain-button shape takes a ButtonType; for the other shapes the value is
            // dropped.
            if (Control != null && Control is ButtonCommand)
                ((ButtonCommand)Control).ButtonType = buttonType;
        }

        protected override void SetCaption(string caption)
        {
            base.SetCaption(caption);
            // The nested-menu shape also shows the caption as its action text, using the raw
            // argument without the fallback that the base applies to Text.
            if (Control is SingleChoiceActionCommand)
                ((SingleChoiceActionCommand)Control).ActionText = caption;
        }

        public SingleChoiceAction Action => (SingleChoiceAction)base.Action;

        public override void Dispose()
        {
            if (Action != null)
            {
                Action.SelectedItemChanged -= SingleChoiceActionCommandItem_SelectedItemChanged;
            }

            base.Dispose();
        }

        private void SetSelectedItem(SingleChoiceAction singleChoiceAction, ListCommand control)
        {
            if (singleChoiceAction.SelectedItem != null)
                control.DefaultValue = singleChoiceAction.SelectedItem.GetIdPath();
        }

        /// <summary>
        /// Treats the client's "defaultValue" as an id path and selects the matching item. If the
        /// action has no items yet, or none matches, the selection is deferred through
        /// DelayedItemSynchronizer. A value that is not a string makes the cast throw.
        /// </summary>
        internal static void SynchronizeActionWithClient(SingleChoiceAction action, IDictionary<string, object> clientActionState)
        {
            object defaultValue;
            if (clientActionState.TryGetValue("defaultValue", out defaultValue))
            {
                if (action.Items.Count == 0)
                {
                    DelayedItemSynchronizer(action, (string)defaultValue);
                }
                else
                {
                    var selectedItem = action.FindItemByIdPath((string)defaultValue);
                    if (selectedItem != null)
                    {
                        SetSelectedItem(action, selectedItem);
                    }
                    else
                    {
                        DelayedItemSynchronizer(action, (string)defaultValue);
                    }
                }
            }
        }

        private static void SetSelectedItem(SingleChoiceAction action, ChoiceActionItem selectedItem)
        {
            action.SetSelectedItemInternal(selectedItem);
        }

        /// <summary>
        /// Waits for an ItemsChanged event that brings an item with the given id path, selects it
        /// and unsubscribes. If no such item ever appears, the handler remains until Disposing
        /// removes both handlers.
        /// </summary>
        private static void DelayedItemSynchronizer(SingleChoiceAction action, string possibleValue)
        {
            // Declared as null first so that the lambda can refer to its own variable when it
            // unsubscribes.
            EventHandler<ItemsChangedEventArgs> action_ItemsChanged = null;
            action_ItemsChanged = (sender, e) =>
            {
                var chAction = action.FindItemByIdPath(possibleValue);
                if (chAction != null)
                {
                    action.ItemsChanged -= action_ItemsChanged;
                    SetSelectedItem(action, chAction);
                }
            };

            EventHandler action_Disposing = null;
            action_Disposing = (sender, e) =>
            {
                action.ItemsChanged -= action_ItemsChanged;
                action.Disposing -= action_Disposing;
            };

            action.Disposing += action_Disposing;
            action.ItemsChanged += action_ItemsChanged;
        }
    }
}
