using System;
using System.Windows;

namespace Utilities.WPF
{
    /// <summary>
    /// The properties the host application keeps in Application.Current.Properties (folders of
    /// screen types, toolbox, ...).
    /// </summary>
    public static class ApplicationPropertiesHelper
    {
        /// <summary>
        /// The property converted to T; the default of T without an application or property.
        /// </summary>
        public static T GetProperty<T>(string name)
        {
            Application application = Application.Current;
            if (application == null || !application.Properties.Contains(name))
                return default(T);
            object value = application.Properties[name];
            return value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
