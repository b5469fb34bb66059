/*
 * Declares a contract for filling an object from bytes at an offset, defaulting to zero.
 */
namespace Expansion
{
    interface IExpandable
    {
        int Expand(byte[] data, int offset = 0);
    }
}
