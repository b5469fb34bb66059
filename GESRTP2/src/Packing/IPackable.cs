/*
 * Contract for objects that produce a byte array representation of themselves.
 */
namespace Packing
{
    interface IPackable
    {
        byte[] Pack();
    }
}
