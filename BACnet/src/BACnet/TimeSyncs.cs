/*
 * Lists three time-synchronisation choices; None is zero, so it is the default value.
 */
namespace BACnet
{
    public enum TimeSyncs
    {
        None, System_Time, UTC_Time
    }
}
