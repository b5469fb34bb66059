/*
 * Prevents incoming folder trees from reusing node IDs already stored in the session. Guids loads
 * the existing NodeId values once per instance, for the kinds selected by folderType.
 * AssignFolderIds then walks a folder recursively and gives a fresh Guid to any folder or variable
 * whose ID is already taken. Newly generated IDs are not added to the list.
 */
using DevExpress.Xpo;
using ojxZgkVkVrWCj8PrgQ;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NodeIdAssignment
{
	internal class TempVariableNodeIdAssigner
	{
		#region Fields
		readonly Session uowSession;
		readonly n57AIaBIlasGvEwqSf folderType;
		List<Guid> newGuid;
		#endregion

		public TempVariableNodeIdAssigner(Session session, n57AIaBIlasGvEwqSf folderType)
		{
			this.uowSession = session;
			this.folderType = folderType;
		}

		public bool ContainsGuid(Guid Id)
		{
			if (Guids.Contains(Id))
				return true;

			return false;
		}

		public void AssignFolderIds(TempVariablesModel.Folder cf)
		{
			if (Guids.Contains(cf.NodeId))
				cf.NodeId = Guid.NewGuid();

			foreach (var folder in cf.Folders)
			{
				AssignFolderIds(folder);
			}

			foreach (var var in cf.Variables)
			{
				AssignVariableId(var);
			}
		}

		public void AssignVariableId(TempVariablesModel.Variable cf)
		{
			if (Guids.Contains(cf.NodeId))
			{
				cf.NodeId = Guid.NewGuid();
			}
		}

		public List<Guid> Guids
		{
			get
			{
				// The list is cached after first access, so later changes in the session are not
				// seen.
				if (this.newGuid == null)
				{
					newGuid = new List<Guid>();

					// The bitwise tests allow variables, folders or both to be loaded.
					if ((this.folderType & n57AIaBIlasGvEwqSf.Variable) == n57AIaBIlasGvEwqSf.Variable)
					{
						newGuid.AddRange(from var in new XPQuery<TempVariablesModel.Variable>(uowSession, true).AsParallel() select var.NodeId);
					}
					if ((this.folderType & n57AIaBIlasGvEwqSf.Folder) == n57AIaBIlasGvEwqSf.Folder)
					{
						newGuid.AddRange(from folder in new XPQuery<TempVariablesModel.Folder>(uowSession, true).AsParallel() select folder.NodeId);
					}
				}

				return newGuid;
			}
		}
    }
}
