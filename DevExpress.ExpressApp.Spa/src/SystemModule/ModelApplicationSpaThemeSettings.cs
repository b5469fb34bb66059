/*
 * Application model settings for the SPA theme. A skin choice appears in the Appearance category,
 * while the colors and the appearance name are hidden from property grids by Browsable(false).
 * Each color default is a hex string that the Color type converter parses, and DefaultValue
 * supplies the value used when nothing is set.
 */
using System.ComponentModel;
using System.Drawing;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;

namespace DevExpress.ExpressApp.Spa.SystemModule { 
    public interface IModelApplicationSpaThemeSettings {
        [Category("Appearance")]
        [DefaultValue(SpaSkin.Light)]
        SpaSkin Skin { get; set; }
        [Browsable(false)]
        [Category("Appearance")]
        [DefaultValue(typeof(Color), "0xFF8D4D")]
        Color PrimaryColor { get; set; }
        [Browsable(false)]
        [Category("Appearance")]
        [DefaultValue(typeof(Color), "0xFFFFFF")]
        Color OnPrimaryColor { get; set; }
        [Browsable(false)]
        [Category("Appearance")]
        [DefaultValue(typeof(Color), "0xFFFFFF")]
        Color BackgroundColor { get; set; }
        [Browsable(false)]
        [Category("Appearance")]
        [DefaultValue(typeof(Color), "0x333333")]
        Color TextColor { get; set; }
        [Browsable(false)]
        [Category("Appearance")]
        [DefaultValue("generic")]
        string Appearance { get; set; }
    }
    /// <summary>
    /// Skin choices for the Skin setting, where Light is the default.
    /// </summary>
    public enum SpaSkin {
        Light,
        LightCompact
    }
}
