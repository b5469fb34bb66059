using System;
using OPCUAViewModel;
using Utilities.Converters;

namespace WebNExTHMI.PlatformComponents
{
    /// <summary>
    /// What an expression bucket reports: the reference and its converter, and the parser error,
    /// or the evaluated value (convertBack: the result of the reverse formula, to be written).
    /// </summary>
    public class ExpressionEvent : EventArgs
    {
        public OPCUAEntityReference reference;
        public ExpressionValueConverter converter;
        public string error;
        public object value;
        public bool convertBack;
    }
}
