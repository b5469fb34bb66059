// Stand-in for the OPC UA .NET stack: the where clause of an event filter. Its elements are
// evaluated from the first one, operands being literals, event fields or other elements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Opc.Ua
{
    public enum FilterOperator
    {
        Equals = 0,
        IsNull = 1,
        GreaterThan = 2,
        LessThan = 3,
        GreaterThanOrEqual = 4,
        LessThanOrEqual = 5,
        Like = 6,
        Not = 7,
        Between = 8,
        InList = 9,
        And = 10,
        Or = 11,
        Cast = 12,
        InView = 13,
        OfType = 14,
        RelatedTo = 15,
        BitwiseAnd = 16,
        BitwiseOr = 17
    }

    public class FilterOperand { }

    public class LiteralOperand : FilterOperand
    {
        public LiteralOperand() { }
        public LiteralOperand(object value) { Value = new Variant(value); }

        public Variant Value { get; set; }
    }

    public class ElementOperand : FilterOperand
    {
        public ElementOperand() { }
        public ElementOperand(uint index) { Index = index; }

        public uint Index { get; set; }
    }

    public class ContentFilterElement
    {
        public FilterOperator FilterOperator { get; set; }
        public List<FilterOperand> FilterOperands { get; set; } = new List<FilterOperand>();
    }

    public class ContentFilter
    {
        public List<ContentFilterElement> Elements { get; set; } = new List<ContentFilterElement>();

        /// <summary>Adds an element; operands that are not FilterOperands become literals.</summary>
        public ContentFilterElement Push(FilterOperator op, params object[] operands)
        {
            var element = new ContentFilterElement { FilterOperator = op };
            foreach (object operand in operands ?? new object[0])
                element.FilterOperands.Add(operand as FilterOperand ?? (operand is ContentFilterElement e ? new ElementOperand((uint)Elements.IndexOf(e)) : new LiteralOperand(operand)));
            Elements.Add(element);
            return element;
        }

        /// <summary>True when the filter is empty or its first element holds for the target.</summary>
        public bool Evaluate(FilterContext context, IFilterTarget target)
        {
            if (Elements == null || Elements.Count == 0)
                return true;
            return ToBool(Evaluate(context, target, 0, 0));
        }

        private object Evaluate(FilterContext context, IFilterTarget target, int index, int depth)
        {
            if (index < 0 || index >= Elements.Count || depth > Elements.Count)
                return null;
            ContentFilterElement element = Elements[index];
            List<FilterOperand> operands = element.FilterOperands ?? new List<FilterOperand>();
            Func<int, object> value = i => i < operands.Count ? Operand(context, target, operands[i], depth) : null;
            switch (element.FilterOperator)
            {
                case FilterOperator.And: return ToBool(value(0)) && ToBool(value(1));
                case FilterOperator.Or: return ToBool(value(0)) || ToBool(value(1));
                case FilterOperator.Not: return !ToBool(value(0));
                case FilterOperator.IsNull: return value(0) == null;
                case FilterOperator.Equals: return Compare(value(0), value(1)) == 0;
                case FilterOperator.GreaterThan: return Compare(value(0), value(1)) > 0;
                case FilterOperator.LessThan: return Compare(value(0), value(1)) < 0;
                case FilterOperator.GreaterThanOrEqual: return Compare(value(0), value(1)) >= 0;
                case FilterOperator.LessThanOrEqual: return Compare(value(0), value(1)) <= 0;
                case FilterOperator.Between:
                    object x = value(0);
                    return Compare(x, value(1)) >= 0 && Compare(x, value(2)) <= 0;
                case FilterOperator.InList:
                    object item = value(0);
                    return Enumerable.Range(1, Math.Max(0, operands.Count - 1)).Any(i => Compare(item, value(i)) == 0);
                case FilterOperator.Like:
                    string text = Convert.ToString(value(0), CultureInfo.InvariantCulture);
                    string pattern = Convert.ToString(value(1), CultureInfo.InvariantCulture);
                    if (text == null || pattern == null)
                        return false;
                    string regex = "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
                    return Regex.IsMatch(text, regex);
                case FilterOperator.OfType:
                    object typeId = value(0);
                    return target.IsTypeOf(context, typeId as NodeId ?? (typeId is ExpandedNodeId e ? e.ToNodeId() : null));
                case FilterOperator.BitwiseAnd: return Convert.ToInt64(value(0)) & Convert.ToInt64(value(1));
                case FilterOperator.BitwiseOr: return Convert.ToInt64(value(0)) | Convert.ToInt64(value(1));
                case FilterOperator.Cast: return value(0);
            }
            return null;
        }

        private object Operand(FilterContext context, IFilterTarget target, FilterOperand operand, int depth)
        {
            switch (operand)
            {
                case LiteralOperand literal: return literal.Value.Value;
                case ElementOperand element: return Evaluate(context, target, (int)element.Index, depth + 1);
                case SimpleAttributeOperand field:
                    return target.GetAttributeValue(context, field.TypeDefinitionId, field.BrowsePath, field.AttributeId, field.ParsedIndexRange);
            }
            return null;
        }

        private static bool ToBool(object value) => value is bool b && b;

        /// <summary>Numbers compare by value, other values by their invariant text; null sorts first.</summary>
        private static int Compare(object a, object b)
        {
            if (a == null || b == null)
                return a == null && b == null ? 0 : a == null ? -1 : 1;
            if (IsNumber(a) && IsNumber(b))
                return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
            if (a is DateTime da && b is DateTime db)
                return da.CompareTo(db);
            if (a is IComparable comparable && a.GetType() == b.GetType())
                return comparable.CompareTo(b);
            if (Utils.IsEqual(a, b))
                return 0;
            return string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
        }

        private static bool IsNumber(object value) => value is sbyte || value is byte || value is short || value is ushort || value is int
            || value is uint || value is long || value is ulong || value is float || value is double || value is decimal;
    }
}
