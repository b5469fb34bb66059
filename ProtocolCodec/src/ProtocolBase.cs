namespace ProtocolCodec
{
    /// <summary>Something a protocol writes to a frame.</summary>
    public interface IPackable
    {
        byte[] Pack();
    }

    /// <summary>The pieces protocols are built from.</summary>
    public abstract class ProtocolBase
    {
        /// <summary>A header or field of a protocol's frame (e.g. the ASDU's data unit identifier).</summary>
        public abstract class ProtocolElement
        {
        }
    }
}
