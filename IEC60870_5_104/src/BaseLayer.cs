namespace IEC60870_5_104
{
    /// <summary>A piece of a frame that is written to bytes and read back from them.</summary>
    public interface IBaseLayer
    {
        byte[] Pack();

        void Expand(ref byte[] DataArray, ref int Offset);
    }

    /// <summary>Base of the information objects and time tags of a frame.</summary>
    public abstract class BaseLayer
    {
        /// <summary>Resets the layer; the base holds nothing to reset.</summary>
        public void Init()
        {
        }
    }
}
