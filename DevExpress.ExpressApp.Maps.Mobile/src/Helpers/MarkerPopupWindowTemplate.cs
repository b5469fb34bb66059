/*
 * Builds the view config for the modal popup shown when a map marker is tapped. Create fills in
 * the view type and id, five typed parameters, a modal platform with an empty layout, auto size, a
 * show script and the components. The popup reads its marker, flags and ids from those parameters
 * through $model. The button caption is localized during Create and passed through
 * CustomizeLocalizedValue, so subscribers must attach before Create runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.ExpressApp.Maps.Mobile;
using DevExpress.ExpressApp.Maps.Mobile.Editors;
using DevExpress.ExpressApp.Mobile.Localization;
using DevExpress.ExpressApp.Mobile.MobileModel;
using DevExpress.ExpressApp.Utils;
using Newtonsoft.Json;

namespace DevExpress.ExpressApp.Maps.Mobile.Helpers {
    /// <summary>
    /// Extra properties are stored in the underlying config under their JSON names, so each getter
    /// reads back whatever was set under that key.
    /// </summary>
    public class MarkerPopupWindowTemplate : ViewConfig, ISupportLocalizationCustomization {
        [JsonProperty(PropertyName = "closeOnOutsideClick")]
        public bool CloseOnOutsideClick {
            get { return TryGetValue<bool>("closeOnOutsideClick"); }
            set { this["closeOnOutsideClick"] = value; }
        }
        [JsonProperty(PropertyName = "height")]
        public string Height {
            get { return TryGetValue<string>("height"); }
            set { this["height"] = value; }
        }
        [JsonProperty(PropertyName = "width")]
        public string Width {
            get { return TryGetValue<string>("width"); }
            set { this["width"] = value; }
        }

        /// <summary>
        /// Must be called before the config is used; the parameter names and types must match the
        /// values that the map's marker-click script passes.
        /// </summary>
        public void Create(string viewId) {
            Type = "view";
            Id = viewId;
            Params = new List<Parameter>();
            Params.Add(new Parameter() { Name = "marker", Type = "object" });
            Params.Add(new Parameter() { Name = "isShowDetailsEnabled", Type = "boolean" });
            Params.Add(new Parameter() { Name = "detailViewId", Type = "string" });
            Params.Add(new Parameter() { Name = "currentObjectId", Type = "string" });
            Params.Add(new Parameter() { Name = "keyPropertyName", Type = "string" });
            Platforms = new List<Platform>();
            Platforms.Add(new PlatformWithModalSupport() { Name = "PopupEmptyRule", Layout = "empty", Modal = true });
            CloseOnOutsideClick = true;
            AssignOnShow();
            Width = "auto";
            Height = "auto";
            Components = CreateComponents();
        }
        /// <summary>
        /// Schedules a repaint of the first overlay in the dxOverlay stack 50 ms after the view
        /// shows.
        /// </summary>
        protected virtual void AssignOnShow() {
            OnShow = @"setTimeout(function(){ DevExpress.ui.dxOverlay.prototype._overlayStack()[0].repaint(); }, 50);";
        }

        /// <summary>
        /// Builds one left-aligned stack panel that holds the title label above the details button,
        /// with a 15px top and bottom margin and a 25px left and right margin.
        /// </summary>
        protected virtual List<Component> CreateComponents() {
            Label titleLabel = CreateTitleLabel();
            Button goToDetailViewButton = CreateNavigateToDetailViewButton();
            var mainStackPanel = new StackPanel() { Id = "MarkerPopupStackPanel", HorizontalAlign = "left" };
            mainStackPanel.AddStyle("margin", "15px 25px 15px 25px");
            mainStackPanel.Components = new List<Component>();
            mainStackPanel.Components.Add(titleLabel);
            mainStackPanel.Components.Add(goToDetailViewButton);
            return new List<Component>() { mainStackPanel };
        }
        /// <summary>
        /// The label's text is bound to the title of the marker passed in as a view parameter.
        /// </summary>
        protected virtual Label CreateTitleLabel() {
            Label titleLabel = new Label() { Title = "Title", Id = "TitleLabel", Text = "$model.marker.title" };
            titleLabel.AddStyle("color", "#3C67BA");
            titleLabel.AddStyle("font-weight", "bold");
            titleLabel.AddStyle("font-size", "large");
            titleLabel.AddStyle("text-align", "left");
            return titleLabel;
        }
        /// <summary>
        /// The caption starts from the Messages/ShowDetailsMapMessage text, and subscribers may
        /// replace LocalizedValue before it is used. The button is visible only when
        /// isShowDetailsEnabled is true. It opens the detail view for editing with the object {
        /// [keyPropertyName]: currentObjectId }, for example { ID: '42' }.
        /// </summary>
        protected virtual Button CreateNavigateToDetailViewButton() {
            string text = CaptionHelper.GetLocalizedText("Messages", "ShowDetailsMapMessage");
            var mapMessageToDetails = new LocalizeModelValueByPathEventArgs("Messages", "ShowDetailsMapMessage", "Value", text);
            OnCustomizeLocalization(mapMessageToDetails);
            var result = new Button() { Title = "Title", Id = "ShowDetailsButton", Text = mapMessageToDetails.LocalizedValue };
            result.Visible = "$model.isShowDetailsEnabled";
            result.OnClick = "DevExpress.ExpressApp.Mobile.navigateToView({ viewId: $model.detailViewId, currentObjectEdit: { [$model.keyPropertyName]: $model.currentObjectId }, $model:$model, $global:$global, $functions:$functions });";
            result.AddStyle("marginTop", "10px");
            result.AddStyle("marginLeft", "0px");
            result.AddStyle("marginRight", "0px");
            result.AddStyle("width", "100%");
            return result;
        }
        public event EventHandler<LocalizeValueEventArgs> CustomizeLocalizedValue;

        protected virtual void OnCustomizeLocalization(LocalizeValueEventArgs args) {
            if(CustomizeLocalizedValue != null) { CustomizeLocalizedValue.Invoke(this, args); }
        }
    }
    /// <summary>
    /// Serialized with an extra 'modal' field, which Create sets to true.
    /// </summary>
    public class PlatformWithModalSupport : Platform {
        [JsonProperty(PropertyName = "modal")]
        public bool Modal { get; set; }
    }
}
