/*
 * Defines four filter values, All, Alarms, Drivers and System, numbered from zero.
 */
using System.Runtime.CompilerServices;
namespace HistoricalEventControl
{
    public enum Filters
    {
        All,
        Alarms,
        Drivers,
        System
    }
}
