using System.Windows;
using ScreenSettings.Entities;

namespace LandeVo
{
    /// <summary>
    /// An element placed on or found on a screen, with its settings entry; both are null when the
    /// element could not be placed or found.
    /// </summary>
    public class ScreenElement
    {
        public UIElement Element { get; set; }

        public ScreenEntity Entity { get; set; }
    }
}
