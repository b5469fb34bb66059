/*
 * Expand takes the buffer and offset by reference, so an implementer may replace either.
 */
using System;


namespace Buffers
{
    internal interface IBufferExpander
    {
        void Expand(ref byte[] Buffer, ref int MsgOffset);
    }
}
