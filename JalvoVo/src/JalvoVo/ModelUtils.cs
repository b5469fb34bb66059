/*
 * Builds display-name paths and derived NodeIds for OPC UA nodes by following BaseInstanceState
 * parent links. The four ConstructNameForComponent overloads all delegate to BuildComponentName,
 * which prepends each ancestor's display name and a separator, optionally stopping below a given
 * ancestor NodeId. ConstructIdForComponent uses only the immediate parent, joining its identifier
 * with the component's Guid or symbolic name.
 */
using Opc.Ua;
using System;
using System.Linq;
using System.Text;

namespace JalvoVo
{
	// Token: 0x02000001 RID: 1
	public abstract class ModelUtils
	{
		// Token: 0x06000001 RID: 1 RVA: 0x00002050 File Offset: 0x00000250
		public static string ConstructNameForComponent(NodeState component)
		{
			return BuildComponentName(component, '.', null);
		}

		// Token: 0x06000002 RID: 2 RVA: 0x00002070 File Offset: 0x00000270
		public static string ConstructNameForComponent(NodeState component, char separator)
		{
			return BuildComponentName(component, separator, null);
		}

		// Token: 0x06000003 RID: 3 RVA: 0x00002090 File Offset: 0x00000290
		public static string ConstructNameForComponent(NodeState component, NodeId nodeid)
		{
			return BuildComponentName(component, '.', nodeid);
		}

		// Token: 0x06000004 RID: 4 RVA: 0x000020B0 File Offset: 0x000002B0
		public static string ConstructNameForComponent(NodeState component, char separator, NodeId nodeid)
		{
			return BuildComponentName(component, separator, nodeid);
		}

		// Token: 0x06000005 RID: 5 RVA: 0x000020D0 File Offset: 0x000002D0
		private static string BuildComponentName(NodeState component, char separator = '.', NodeId nodeid = null)
		{
			if (component == null)
			{
				return string.Empty;
			}

			var baseInstanceState = component as BaseInstanceState;
			if (baseInstanceState == null || baseInstanceState.Parent == null)
			{
				return component.DisplayName.Text;
			}

			var result = component.DisplayName.Text;
			while (baseInstanceState != null && baseInstanceState.Parent != null)
			{
				// The matching ancestor and everything above it are left out. For example, with
				// the chain Root > A > B and nodeid set to Root's NodeId, B yields "A.B".
				if (nodeid != null && baseInstanceState.Parent.NodeId == nodeid)
				{
					break;
				}

				result = string.Format("{0}{1}{2}", baseInstanceState.Parent.DisplayName.Text, separator, result);
				baseInstanceState = baseInstanceState.Parent as BaseInstanceState;
			}

			return result;
		}

		// Token: 0x06000006 RID: 6 RVA: 0x00002150 File Offset: 0x00000350
		public static NodeId ConstructIdForComponent(NodeState component, ushort namespaceIndex)
		{
			if (component == null)
			{
				return null;
			}

			var baseInstanceState = component as BaseInstanceState;
			if (baseInstanceState == null || baseInstanceState.Parent == null)
			{
				return component.NodeId;
			}

			// Non-string identifiers fall back to their ToString() text.
			var text = baseInstanceState.Parent.NodeId.Identifier as string;
			if (text == null)
			{
				text = baseInstanceState.Parent.NodeId.Identifier.ToString();
			}

			var stringBuilder = new StringBuilder();
			stringBuilder.Append(text);

			// A '?' already in the parent id marks it as derived, so deeper levels are appended
			// with '/'. For example, parent "Pump" with name "Speed" gives "Pump?Speed", and a
			// child "Rpm" under that gives "Pump?Speed/Rpm".
			if (text.IndexOf('?') >= 0)
			{
				stringBuilder.Append('/');
			}
			else
			{
				stringBuilder.Append('?');
			}

			// Only a non-null Guid node id contributes its Guid; every other case uses
			// SymbolicName.
			if (!NodeId.IsNull(component.NodeId) && component.NodeId.IdType == IdType.Guid)
			{
				stringBuilder.Append((Guid)component.NodeId.Identifier);
			}
			else
			{
				stringBuilder.Append(component.SymbolicName);
			}

			return new NodeId(stringBuilder.ToString(), namespaceIndex);
		}
	}
}
