/*
 * Internal contract with one parameterless Pack method that returns a byte array.
 */
namespace Framing
{
    internal interface IPackable
    {
        byte[] Pack();
    }
}
