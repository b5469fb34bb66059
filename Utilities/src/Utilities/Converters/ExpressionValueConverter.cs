using System;
using System.Collections.Generic;
using System.Globalization;

namespace Utilities.Converters
{
    /// <summary>
    /// Converts a value through a formula, and back through a reverse formula. A formula is an
    /// expression over the value being converted, named x, and other variables: plain names
    /// (letters, digits, '_', '.') or any text in square brackets, such as [Area/Tank1.Level].
    /// It knows numbers, "text", true and false, + - * / %, comparisons (= == != &lt;&gt; &lt; &lt;= &gt; &gt;=),
    /// &amp;&amp; || ! (also and, or, not) and parentheses. Variable values come from the dictionary
    /// passed as the converter parameter.
    /// </summary>
    public class ExpressionValueConverter : IDisposable
    {
        public const string ValueName = "x";

        private Func<Func<string, object>, object> parsed;
        private string parsedFormula;
        private string parserError;
        private List<string> variables = new List<string>();

        public string Formula { get; set; }

        public string ReverseFormula { get; set; }

        /// <summary>
        /// Parses a formula; a syntax error is kept for GetParserError instead of being thrown.
        /// </summary>
        public void ParseFormula(string formula)
        {
            parsedFormula = formula;
            parsed = null;
            parserError = null;
            variables = new List<string>();
            try
            {
                parsed = new Parser(formula ?? string.Empty, variables).Parse();
            }
            catch (FormatException ex)
            {
                parserError = ex.Message;
            }
        }

        /// <summary>
        /// The syntax error of the last formula parsed, or null.
        /// </summary>
        public string GetParserError()
        {
            return parserError;
        }

        /// <summary>
        /// The names of the variables the last formula parsed uses, besides x.
        /// </summary>
        public List<string> GetAllParsedVariables()
        {
            return new List<string>(variables);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Evaluate(Formula, value, targetType, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Evaluate(ReverseFormula, value, targetType, parameter);
        }

        public void Dispose()
        {
            parsed = null;
            variables.Clear();
        }

        private object Evaluate(string formula, object value, Type targetType, object parameter)
        {
            try
            {
                if (parsed == null || parsedFormula != formula)
                    ParseFormula(formula);
                if (parserError != null)
                    throw new FormatException(parserError);
                IDictionary<string, object> values = parameter as IDictionary<string, object>;
                object result = parsed(name =>
                {
                    if (name == ValueName)
                        return value;
                    if (values != null && values.TryGetValue(name, out object found))
                        return found;
                    throw new KeyNotFoundException(string.Format("Variable '{0}' has no value.", name));
                });
                return targetType == null || targetType == typeof(object) ? result : System.Convert.ChangeType(result, targetType, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                throw new ExpressionValueConverterException(string.Format("'{0}': {1}", formula, ex.Message), ex);
            }
        }

        private sealed class Parser
        {
            private readonly string text;
            private readonly List<string> variables;
            private int position;

            public Parser(string text, List<string> variables)
            {
                this.text = text;
                this.variables = variables;
            }

            public Func<Func<string, object>, object> Parse()
            {
                var expression = Or();
                Skip();
                if (position < text.Length)
                    throw Error("Unexpected '" + text[position] + "'");
                return expression;
            }

            private Func<Func<string, object>, object> Or()
            {
                var left = And();
                while (Accept("||") || AcceptWord("or"))
                {
                    var l = left; var r = And();
                    left = v => ToBool(l(v)) || ToBool(r(v));
                }
                return left;
            }

            private Func<Func<string, object>, object> And()
            {
                var left = Comparison();
                while (Accept("&&") || AcceptWord("and"))
                {
                    var l = left; var r = Comparison();
                    left = v => ToBool(l(v)) && ToBool(r(v));
                }
                return left;
            }

            private Func<Func<string, object>, object> Comparison()
            {
                var left = Sum();
                foreach (string op in new[] { "==", "!=", "<>", "<=", ">=", "=", "<", ">" })
                {
                    if (!Accept(op))
                        continue;
                    var l = left; var r = Sum();
                    return v => Compare(op, l(v), r(v));
                }
                return left;
            }

            private Func<Func<string, object>, object> Sum()
            {
                var left = Product();
                while (true)
                {
                    var l = left;
                    if (Accept("+")) { var r = Product(); left = v => Add(l(v), r(v)); }
                    else if (Accept("-")) { var r = Product(); left = v => ToDouble(l(v)) - ToDouble(r(v)); }
                    else return left;
                }
            }

            private Func<Func<string, object>, object> Product()
            {
                var left = Unary();
                while (true)
                {
                    var l = left;
                    if (Accept("*")) { var r = Unary(); left = v => ToDouble(l(v)) * ToDouble(r(v)); }
                    else if (Accept("/")) { var r = Unary(); left = v => ToDouble(l(v)) / ToDouble(r(v)); }
                    else if (Accept("%")) { var r = Unary(); left = v => ToDouble(l(v)) % ToDouble(r(v)); }
                    else return left;
                }
            }

            private Func<Func<string, object>, object> Unary()
            {
                if (Accept("-")) { var operand = Unary(); return v => -ToDouble(operand(v)); }
                if (Accept("!") || AcceptWord("not")) { var operand = Unary(); return v => !ToBool(operand(v)); }
                return Primary();
            }

            private Func<Func<string, object>, object> Primary()
            {
                Skip();
                if (position >= text.Length)
                    throw Error("Unexpected end of formula");
                char c = text[position];
                if (Accept("("))
                {
                    var inner = Or();
                    if (!Accept(")"))
                        throw Error("')' expected");
                    return inner;
                }
                if (c == '"')
                {
                    int end = text.IndexOf('"', position + 1);
                    if (end < 0)
                        throw Error("Unclosed text");
                    string literal = text.Substring(position + 1, end - position - 1);
                    position = end + 1;
                    return v => literal;
                }
                if (c == '[')
                {
                    int end = text.IndexOf(']', position + 1);
                    if (end < 0)
                        throw Error("']' expected");
                    string name = text.Substring(position + 1, end - position - 1).Trim();
                    position = end + 1;
                    return Variable(name);
                }
                if (char.IsDigit(c) || c == '.')
                {
                    int start = position;
                    while (position < text.Length && (char.IsDigit(text[position]) || text[position] == '.'))
                        position++;
                    if (!double.TryParse(text.Substring(start, position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                        throw Error("Invalid number");
                    return v => number;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int start = position;
                    while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_' || text[position] == '.'))
                        position++;
                    string name = text.Substring(start, position - start);
                    if (string.Equals(name, "true", StringComparison.OrdinalIgnoreCase)) return v => true;
                    if (string.Equals(name, "false", StringComparison.OrdinalIgnoreCase)) return v => false;
                    return Variable(name);
                }
                throw Error("Unexpected '" + c + "'");
            }

            private Func<Func<string, object>, object> Variable(string name)
            {
                if (name != ValueName && !variables.Contains(name))
                    variables.Add(name);
                return v => v(name);
            }

            private void Skip()
            {
                while (position < text.Length && char.IsWhiteSpace(text[position]))
                    position++;
            }

            private bool Accept(string token)
            {
                Skip();
                if (string.CompareOrdinal(text, position, token, 0, token.Length) != 0)
                    return false;
                position += token.Length;
                return true;
            }

            private bool AcceptWord(string word)
            {
                Skip();
                int end = position + word.Length;
                if (end > text.Length || string.Compare(text, position, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0
                    || (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_')))
                    return false;
                position = end;
                return true;
            }

            private FormatException Error(string message)
            {
                return new FormatException(string.Format("{0} at position {1}.", message, position + 1));
            }
        }

        private static object Add(object left, object right)
        {
            if ((left is string && !IsNumber(left)) || (right is string && !IsNumber(right)))
                return string.Concat(left, right);
            return ToDouble(left) + ToDouble(right);
        }

        private static object Compare(string op, object left, object right)
        {
            int order = IsNumber(left) && IsNumber(right)
                ? ToDouble(left).CompareTo(ToDouble(right))
                : string.CompareOrdinal(System.Convert.ToString(left, CultureInfo.InvariantCulture), System.Convert.ToString(right, CultureInfo.InvariantCulture));
            switch (op)
            {
                case "<": return order < 0;
                case "<=": return order <= 0;
                case ">": return order > 0;
                case ">=": return order >= 0;
                case "!=":
                case "<>": return order != 0;
                default: return order == 0;
            }
        }

        private static bool IsNumber(object value)
        {
            return value is bool || (value is string text ? double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _) : value is IConvertible);
        }

        private static double ToDouble(object value)
        {
            return value is string text ? double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture) : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private static bool ToBool(object value)
        {
            return value is string text && !IsNumber(text) ? bool.Parse(text) : ToDouble(value) != 0d;
        }
    }

    /// <summary>
    /// A formula that could not be evaluated; the inner exception tells why.
    /// </summary>
    public class ExpressionValueConverterException : Exception
    {
        public ExpressionValueConverterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
