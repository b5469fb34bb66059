namespace Opc.Ua.Utilities
{
    /// <summary>
    /// A tag's value as the server sent it (value, status and time stamps), kept by a recipe
    /// command for the data value it belongs to.
    /// </summary>
    public class WrappedDataValue
    {
        public WrappedDataValue(DataValue dataValue)
        {
            DataValue = dataValue;
        }

        public DataValue DataValue { get; }

        public override string ToString()
        {
            return DataValue?.Value?.ToString();
        }
    }
}
