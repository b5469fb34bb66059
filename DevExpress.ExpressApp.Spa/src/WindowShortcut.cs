/*
 * Encodes a window id as a view id and an edit mode joined by '$', and FromString parses such an
 * id back. The edit mode is kept as a string entry in the ViewShortcut dictionary, and the
 * object-key slot is passed as null.
 */
using System;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.AspNetCore;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Spa.Templates;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.Base.General;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Spa.AspNetCore.Mvc;

namespace DevExpress.ExpressApp.Spa {
    public class WindowShortcut : ViewShortcut {
        public const char WindowIdDelimiter = '$';
        public WindowShortcut(string viewId, ViewEditMode viewEditMode) : base(viewId, null) {
            ViewEditMode = viewEditMode;
        }
        public static WindowShortcut FromString(string windowId) {
            // An id without '$' defaults to View mode, so "Contact_ListView" gives View and
            // "X$Edit" gives Edit. Parts after the second are ignored, and an unknown mode name
            // makes Enum.Parse throw.
            String[] parts = windowId.Split(WindowIdDelimiter);
            string viewId = parts[0];
            ViewEditMode viewEditMode = (parts.Length > 1) ? (ViewEditMode)Enum.Parse(typeof(ViewEditMode), parts[1]) : ViewEditMode.View;
            return new WindowShortcut(viewId, viewEditMode);
        }
        public override string ToString() {
            return ViewId + WindowIdDelimiter + ViewEditMode;
        }
        public ViewEditMode ViewEditMode {
            // Parses the stored string on every read. ToString uses this getter too.
            get { return (ViewEditMode)Enum.Parse(typeof(ViewEditMode), this["ViewEditMode"]); }
            set { this["ViewEditMode"] = value.ToString(); }
        }
    }
}
