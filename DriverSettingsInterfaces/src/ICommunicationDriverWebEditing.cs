namespace DriverSettingsInterfaces
{
    /// <summary>
    /// The interface that must be implemented by driver to provide 
    /// the editors of driver settings
    /// </summary>
    public interface ICommunicationDriverWebEditing
    {
        object GeneralSettingsEditor { get; }
        /// <summary>
        /// Builds an editor for one tag's dynamic settings string; GetDynamicSettings turns the
        /// edited value back into that string.
        /// </summary>
        object DynamicSettingsEditor(string dynamicSettings);
        string GetDynamicSettings(object value);
        /// <summary>
        /// Editor used to import tags into the driver.
        /// </summary>
        object ImportTagsEditor { get; }
    }
}
