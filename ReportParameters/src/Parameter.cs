using System;
using System.Runtime.Serialization;
using OPCUAViewModel;

namespace ReportParameters
{
    /// <summary>
    /// A report parameter: a name and a typed value, either fixed or taken from a server tag
    /// (TagRef) while the report runs (see <see cref="ParameterCollection.PrepareExecution"/>).
    /// StringRef names a text of the project's string table that describes the parameter.
    /// </summary>
    [DataContract(Name = "ReportParameter", Namespace = "http://zalsabex.com")]
    public class Parameter : IDisposable
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ParameterType Type { get; set; }

        [DataMember]
        public object Value { get; set; }

        [DataMember]
        public OPCUAEntityReference TagRef { get; set; }

        [DataMember]
        public string StringRef { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>The value converted to the parameter's type (invariant culture); null stays null.</summary>
        public object GetTypedValue()
        {
            if (Value == null)
                return null;
            switch (Type)
            {
                case ParameterType.Boolean: return Convert.ToBoolean(Value, System.Globalization.CultureInfo.InvariantCulture);
                case ParameterType.Integer: return Convert.ToInt32(Value, System.Globalization.CultureInfo.InvariantCulture);
                case ParameterType.Decimal: return Convert.ToDecimal(Value, System.Globalization.CultureInfo.InvariantCulture);
                case ParameterType.DateTime: return Convert.ToDateTime(Value, System.Globalization.CultureInfo.InvariantCulture);
                default: return Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Drops the tag binding; a disposed parameter keeps its last value.</summary>
        public void Dispose()
        {
            TagRef = null;
        }
    }
}
