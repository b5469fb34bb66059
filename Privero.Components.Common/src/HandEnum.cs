/*
 * Identifies a hand side; HelloWave arguments map their right-hand flag onto it.
 */
namespace Privero.Components.Common
{
    public enum HandEnum
    {
        Left = 0,
        Right = 1
    }
}
