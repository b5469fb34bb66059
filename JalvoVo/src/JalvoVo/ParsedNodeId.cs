/*
 * Splits a node id's identifier text into a root node id and an optional component path. Parse
 * reads the text once, treating '&' as an escape for the next character and the first unescaped
 * '?' as the separator. The text before it becomes RootId in the same namespace, as a Guid id if
 * it parses as one and as a string id otherwise; the text after it becomes ComponentPath.
 */
using System.Text;
using Opc.Ua;

namespace JalvoVo
{
    /// <summary>
    /// Stores information about a node id that was parsed from a string.
    /// </summary>
    public class ParsedNodeId
    {
        private ushort m_namespaceIndex;
        private NodeId m_rootId;
        private string m_componentPath;

        #region Public Properties
        /// <summary>
        /// The namespace index.
        /// </summary>
        public ushort NamespaceIndex
        {
            get => m_namespaceIndex;

            set
            {
                if (value != m_namespaceIndex)
                {
                    m_namespaceIndex = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the root id.
        /// </summary>
        /// <value>The root id.</value>
        public NodeId RootId
        {
            get => m_rootId;

            set
            {
                m_rootId = value;
            }
        }

        /// <summary>
        /// Gets or sets the component path.
        /// </summary>
        /// <value>The component path.</value>
        public string ComponentPath
        {
            get => m_componentPath;

            set
            {
                if (value != m_componentPath)
                {
                    m_componentPath = value;
                }
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Parses the specified node id.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        public static ParsedNodeId Parse(NodeId nodeId)
        {
            // A null node id yields null, not an empty result.
            if (NodeId.IsNull(nodeId))
            {
                return null;
            }

            string text = nodeId.Identifier as string;

            // Non-string identifiers fall back to their ToString text, so a numeric id 42 comes
            // back as the string root id "42".
            if (string.IsNullOrEmpty(text))
            {
                text = nodeId.Identifier.ToString();
            }

            ParsedNodeId parsedNodeId = new ParsedNodeId() { NamespaceIndex = nodeId.NamespaceIndex };

            StringBuilder buffer = new StringBuilder();

            int len = text.Length;
            int i;
            bool escaped = false;

            for (i = 0; i < len; i++)
            {
                char ch = text[i];

                // '&' makes the next character literal, so "A&?B" gives root "A?B" and no
                // component path; a trailing '&' is dropped.
                if (ch == '&' && !escaped)
                {
                    escaped = true;
                    continue;
                }

                if (escaped)
                {
                    buffer.Append(ch);
                    escaped = false;
                    continue;
                }

                if (ch == '?')
                {
                    // len becomes the start of the path: in "Pump?Speed" the '?' is at index 4,
                    // len becomes 5, and ComponentPath is "Speed".
                    len = i + 1;
                    break;
                }

                buffer.Append(ch);
            }

            if (System.Guid.TryParse(buffer.ToString(), out System.Guid guid))
            {
                parsedNodeId.RootId = new NodeId(guid, parsedNodeId.NamespaceIndex);
            }
            else
            {
                parsedNodeId.RootId = new NodeId(buffer.ToString(), parsedNodeId.NamespaceIndex);
            }

            // With no '?', or a '?' as the last character, len equals text.Length and
            // ComponentPath stays null.
            if (len < text.Length)
            {
                parsedNodeId.ComponentPath = text.Substring(len);
            }

            return parsedNodeId;
        }
        #endregion
    }
}
