namespace Privero.Components.Common.Gestures
{
    /// <summary>
    /// Values are 0, 1, 2 and 4, with no value 3.
    /// </summary>
    public enum RawHandGestureEnum
    {
        None = 0,
        Wave = 1,

        Click = 2,
        RaiseHand = 4,
    }
}
