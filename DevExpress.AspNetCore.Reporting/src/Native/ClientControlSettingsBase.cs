/*
 * Holds the common settings for a client-side reporting control: its name, CSS class, size, text
 * direction, auto-binding and a client-side model settings object.
 */
using DevExpress.XtraReports.Web.ClientControls;

namespace DevExpress.AspNetCore.Reporting.Native
{
    public class ClientControlSettingsBase
    {
        public string Name { get; set; }
        public string CssClassName { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }

        /// <summary>
        /// Created once in the constructor and only readable from outside, so callers change its
        /// contents rather than replace it.
        /// </summary>
        public ClientSideModelSettings ClientSideModelSettings { get; private set; }

        public bool RightToLeft { get; set; }
        public bool AutoBind { get; set; }

        /// <summary>
        /// By default the control fills its container ("100%" wide and high), binds automatically
        /// and lays out left to right.
        /// </summary>
        public ClientControlSettingsBase()
        {
            this.ClientSideModelSettings = new ClientSideModelSettings();
            AutoBind = true;
            RightToLeft = false;
            Width = "100%";
            Height = "100%";
        }
    }
}
