namespace IEC60870_5_104
{
    /// <summary>One frame the channel received from the outstation.</summary>
    public class ReceiveItem
    {
        public ReceiveItem(APDU apdu)
        {
            Apdu = apdu;
        }

        public APDU Apdu { get; private set; }
    }
}
