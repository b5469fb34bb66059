namespace Privero.Components.Common
{
    /// <summary>
    /// Which set of joints a skeleton configuration tracks.
    /// </summary>
    public enum SkeletonProfileEnum
    {
        Invalid,   // Unknown Config
        None,      // No Joints
        All,       // All Joints
        Upper,     // All Upper Joints
        Lower,     // All Lower Joints
        HeadAndHands // Head-and-Hands Mode
    }
}
