/*
 * Lists three data-logging modes; None is zero, so it is the default value.
 */
namespace BACnet
{
    public enum DataLogModes {
        None, On_new_data, On_data_change
    }
}
