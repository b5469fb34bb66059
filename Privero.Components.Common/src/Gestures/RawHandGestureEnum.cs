namespace Privero.Components.Common.Gestures
{
    /// <summary>
    /// Values are powers of two after None, with no value 3.
    /// </summary>
    public enum RawHandGestureEnum
    {
        None = 0,
        Wave = 1,

        Click = 2,
        RaiseHand = 4,
        Idle = 8,
        Unknown = 16,
    }
}
