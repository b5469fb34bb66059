namespace DriverSettingsInterfaces
{
    /// <summary>
    /// Marks a driver whose settings are edited in the WPF designer; ICommunicationDriverWpfEditing2
    /// adds the check of a tag's dynamic address.
    /// </summary>
    public interface ICommunicationDriverWpfEditing
    {
    }
}
