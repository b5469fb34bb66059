// Stand-in for DevExpress XPO: the parser of "Name=Value;..." connection strings. Values may be
// quoted ('...' or "...", a doubled quote standing for itself); parts without '=' are kept as
// they are.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DevExpress.Xpo.DB.Helpers
{
    public class ConnectionStringParser
    {
        private readonly List<KeyValuePair<string, string>> parts = new List<KeyValuePair<string, string>>();

        public ConnectionStringParser(string connectionString)
        {
            foreach (string part in Split(connectionString ?? string.Empty))
            {
                int equals = part.IndexOf('=');
                if (equals < 0)
                {
                    if (part.Trim().Length > 0)
                        parts.Add(new KeyValuePair<string, string>(null, part.Trim()));
                    continue;
                }
                parts.Add(new KeyValuePair<string, string>(part.Substring(0, equals).Trim(), Unquote(part.Substring(equals + 1).Trim())));
            }
        }

        /// <summary>The value of the part, or an empty string when there is none.</summary>
        public string GetPartByName(string partName)
        {
            int index = IndexOf(partName);
            return index < 0 ? string.Empty : parts[index].Value;
        }

        public void AddPart(string partName, string partValue)
        {
            parts.Add(new KeyValuePair<string, string>(partName, partValue));
        }

        /// <summary>Sets the part's value, adding the part when it is missing.</summary>
        public void UpdatePartByName(string partName, string partValue)
        {
            int index = IndexOf(partName);
            if (index < 0)
                AddPart(partName, partValue);
            else
                parts[index] = new KeyValuePair<string, string>(parts[index].Key, partValue);
        }

        public void RemovePartByName(string partName)
        {
            parts.RemoveAll(p => p.Key != null && string.Equals(p.Key, partName, StringComparison.OrdinalIgnoreCase));
        }

        public string GetConnectionString()
        {
            return string.Join(";", parts.Select(p => p.Key == null ? p.Value : p.Key + "=" + Quote(p.Value)));
        }

        private int IndexOf(string partName)
        {
            return parts.FindIndex(p => p.Key != null && string.Equals(p.Key, partName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Splits on ';' outside quoted values.</summary>
        internal static IEnumerable<string> Split(string connectionString)
        {
            var current = new StringBuilder();
            char quote = '\0';
            bool inValue = false, valueEmpty = false;
            for (int i = 0; i < connectionString.Length; i++)
            {
                char c = connectionString[i];
                if (quote != '\0')
                {
                    current.Append(c);
                    if (c == quote)
                    {
                        if (i + 1 < connectionString.Length && connectionString[i + 1] == quote)
                            current.Append(connectionString[++i]);
                        else
                            quote = '\0';
                    }
                    continue;
                }
                if (c == ';')
                {
                    yield return current.ToString();
                    current.Clear();
                    inValue = false;
                    continue;
                }
                if (inValue && valueEmpty && (c == '"' || c == '\''))
                    quote = c;
                if (inValue && !char.IsWhiteSpace(c))
                    valueEmpty = false;
                if (!inValue && c == '=')
                    inValue = valueEmpty = true;
                current.Append(c);
            }
            if (current.Length > 0)
                yield return current.ToString();
        }

        private static string Unquote(string value)
        {
            if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
            {
                string quote = value[0].ToString();
                return value.Substring(1, value.Length - 2).Replace(quote + quote, quote);
            }
            return value;
        }

        private static string Quote(string value)
        {
            value = value ?? string.Empty;
            if (value.IndexOfAny(new[] { ';', '"', '\'' }) < 0 && value.Trim() == value)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
