/*
 * Extends ICommunicationDriverWpfEditing with a method taking dynamic settings and a tag,
 * returning a string.
 */
using UFInterfaces.Editors;

namespace DriverSettingsInterfaces
{
    public interface ICommunicationDriverWpfEditing2: ICommunicationDriverWpfEditing
    {
        string CheckDynamicAddress(string dynamicSettings, IDynamicSettingsEditing thisTag);
    }
}
