/*
 * Works out the server base address path for the calling thread and builds OPC UA entity
 * references for tags. ResolveDefaultPath reads the first configuration record, or a new one
 * filled by EnsureDefaultSettings, and picks a base address path. It stores the pick per thread in
 * threadNames under lockObject through SetThreadPath, so later calls on that thread return it
 * without a query. GetTagOPCUAEntityReference and BuildEntityReference both take their server path
 * from ResolveDefaultPath(false). Both then look up a tag prototype by name to fill in the
 * reference's type-definition fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;
using DevExpress.Xpo;
using LanroTix.Helpers;
using UFUAModel;
using DocumentManager.ComponentService;
using ViewModelLib;
using UFUAServerInfo;
using Utilities;
using OPCUAViewModel;
using Opc.Ua;
using UFUAModel.Helpers;

namespace LanroTix.Document
{
    public partial class UFUAServerDocument : ViewModelBase, IDocument
    {
        /// <summary>
        /// Replaces any path already stored for the calling thread; removing the key first means
        /// the Add never meets an existing entry.
        /// </summary>
        private void SetThreadPath(string server)
        {
            // The same lock guards the read in ResolveDefaultPath, so the check-and-replace cannot
            // interleave with a lookup.
            lock (lockObject)
            {
                if (threadNames.ContainsKey(Thread.CurrentThread))
                {
                    threadNames.Remove(Thread.CurrentThread);
                }
                threadNames.Add(Thread.CurrentThread, server);
            }
        }
        #region Infrastructure
        /// <summary>
        /// Returns the Path of each non-null base address of the first configuration; when none
        /// exists, a new configuration is created so that EnsureDefaultSettings can supply the
        /// defaults.
        /// </summary>
        internal List<string> GetBaseAddressPaths()
        {
            using (var unitOfWork = cachedUnitOfWorks.BeginUnitOfWork())
            {
                var Configs = new XPQuery<UFUAConfiguration>(unitOfWork.UnitOfWork, true);
                var config = Configs.Select(item => item).FirstOrDefault();
                if (config == null)
                {
                    config = new UFUAConfiguration(unitOfWork.UnitOfWork);
                }
                config.EnsureDefaultSettings(defaultAppName);
                return config.BaseAddresses.Where(address => address != null).Select(address => address.Path).ToList<string>();
            }
        }
        /// <summary>
        /// Returns the calling thread's stored path unless refresh is set; refresh skips only the
        /// read, and the new result is stored again.
        /// </summary>
        internal string ResolveDefaultPath(bool refresh = false)
        {
            string path = null;
            CachedUnitOfWork unitOfWork;
            if (!refresh)
            {
                lock (lockObject)
                {
                    if (threadNames.ContainsKey(Thread.CurrentThread))
                    {
                        path = threadNames[Thread.CurrentThread];
                        return path;
                    }
                }
            }
            // Opened before the try block; the finally disposes it on every return, including the
            // early return from inside the loop.
            unitOfWork = cachedUnitOfWorks.BeginUnitOfWork();
            try
            {
                var Configs = new XPQuery<UFUAConfiguration>(unitOfWork.UnitOfWork, true);
                var config = Configs.Select(item => item).FirstOrDefault();
                if (config == null)
                {
                    config = new UFUAConfiguration(unitOfWork.UnitOfWork);
                }
                config.EnsureDefaultSettings(defaultAppName);
                var baseAddresses = config.BaseAddresses.Where(address => address != null).ToList<AddressBase>();
                if (baseAddresses.Count > 0)
                {
                    int j = 0;
                    // The order of defaultPathNames sets priority, not the order of the addresses:
                    // with names ["A","B"] and addresses ending "/B" then "/A", the "/A" address
                    // wins because A is tried first.
                    for (; j < defaultPathNames.Length; j++)
                    {
                        var programUri = defaultPathNames[j];
                        var addresses = baseAddresses.Where(address => address.Path.EndsWith(programUri));
                        var filtered = addresses.ToList<AddressBase>();
                        if (filtered.Count > 0)
                        {
                            SetThreadPath(filtered[0].Path);
                            path = filtered[0].Path;
                            return path;
                        }
                    }
                    // No name matched, so the first configured address is taken.
                    SetThreadPath(baseAddresses[0].Path);
                    path = baseAddresses[0].Path;
                }
                else
                {
                    // With no configured addresses, the running application's own first base
                    // address is used.
                    var currentBaseAddresses = UFUAServerInfo.UFUAServerInfo.GetCurrentApplicationBaseAddresses();
                    if (currentBaseAddresses != null && currentBaseAddresses.Count > 0)
                    {
                        SetThreadPath(currentBaseAddresses[0]);
                        path = currentBaseAddresses[0];
                    }
                    else
                    {
                        // An empty result is not stored for the thread, so the next call queries
                        // again.
                        path = string.Empty;
                    }
                }
            }
            finally
            {
                if (unitOfWork != null)
                {
                    unitOfWork.Dispose();
                }
            }
            return path;
        }

        /// <summary>
        /// Removes the namespace and tag root portion from the beginning of the string address
        /// </summary>
        /// <param name="address">A tag's string address</param>
        /// <returns>The string address without the namespace and tag root prefix</returns>
        internal string RemoveNamespacePrefix(string address)
        {
            if (String.IsNullOrEmpty(address))
            {
                return string.Empty;
            }
            // The static namespace index is one more than the count of a fresh NamespaceTable;
            // GetTagOPCUAEntityReference computes it the same way.
            var staticNS = (ushort)(new NamespaceTable().Count + 1);
            var equipmentFolderPath = string.Format("ns={0};s={1}/Equipment/", staticNS, UFUAServerInfo.UFUAServerInfo.GetTagRootName());
            string path = address;
            // The equipment prefix is checked before the plain root prefix; in the other order,
            // stripping the root would leave "Equipment/..." without "ns=", and the equipment
            // check could no longer match. For example, with index N and root R,
            // "ns=N;s=R/Equipment/Pump/Speed" becomes "Pump\Speed". Both prefix checks ignore
            // case.
            if (path.StartsWith(equipmentFolderPath, true, CultureInfo.CurrentCulture))
            {
                path = path.Substring(equipmentFolderPath.Length);
            }

            string tagRootName = string.Format("ns={0};s={1}/", staticNS, UFUAServerInfo.UFUAServerInfo.GetTagRootName());
            if (path.StartsWith(tagRootName, true, CultureInfo.CurrentCulture))
            {
                path = path.Substring(tagRootName.Length);
            }
            string namespacePrefix = string.Format("ns={0};s=", staticNS);
            // Any "ns=N;s=" left anywhere in the string is removed, not only at its start.
            path = path.Replace(namespacePrefix, "");
            path = path.Replace("/", "\\");
            return path;

        }

        /// <summary>
        /// Builds the reference for tagFound alone, or for tagFound reached through member when
        /// member is given.
        /// </summary>
        public OPCUAEntityReference GetTagOPCUAEntityReference(UFUATag tagFound, UFUATag member = null)
        {
            string tagName = null;
            ushort namespaceIndex = (ushort)(new NamespaceTable().Count + 1);
            string humanReadable = tagFound.GetRelativeName(false).Replace('/', '\\');
            NodeId parentNode = null;
            
            // When member is given, the node id combines tagFound's NodeId with member's folder
            // path and NodeId. The name is member's relative path with its "ns=..;s=root/" prefix
            // cut off, then a backslash, then tagFound's relative path. Member's relative path
            // must be at least as long as that prefix, or Substring throws.
            if (member != null)
            {
                if (string.IsNullOrEmpty(member.FolderPath))
                {
                    parentNode = new NodeId(string.Format("ns={0}; i={1}", tagFound.NodeId, member.NodeId), namespaceIndex);
                }
                else
                {
                    parentNode = new NodeId(string.Format("ns={0}; i={1}\\{2}", tagFound.NodeId, member.FolderPath, member.NodeId), namespaceIndex);
                }
                tagName = string.Format(@"{0}\{1}",
                    member.GetRelativePath(namespaceIndex, false).Substring(string.Format("ns={0};s={1}/", namespaceIndex, UFUAServerInfo.UFUAServerInfo.GetTagRootName()).Length),
                    tagFound.GetRelativePath(namespaceIndex, false));
                humanReadable = string.Format(@"{0}\{1}", humanReadable, member.GetRelativeName(false).Replace('/', '\\'));
            }
            else
            {
                parentNode = new NodeId(tagFound.NodeId, namespaceIndex);
                tagName = tagFound.GetRelativePath(namespaceIndex, false);
            }
            string applicationName = GetApplicationName(false);

            OPCUAEntityReference reference = null;
            reference = new OPCUAEntityReference(null, applicationName, ResolveDefaultPath(false), tagName, parentNode, string.Format("{0} ({1})", humanReadable, applicationName), null, tagName, true);
            // Only the first prototype with a matching name is used; with no match, the reference
            // keeps the node ids set above. Parent and type definition both point to the
            // prototype's node.
            if (!string.IsNullOrEmpty(tagFound.PrototypeModel))
            {
                var prototypeName = tagFound.PrototypeName;
                // This lookup always opens and disposes its own unit of work, unlike
                // BuildEntityReference.
                using (var unitOfWork = cachedUnitOfWorks.BeginUnitOfWork())
                {
                    var nodes = (from item in new XPQuery<UFUATagPrototype>(unitOfWork.UnitOfWork, true).AsParallel()
                                 where item.Name == prototypeName
                                 select item).ToList();
                    if (nodes.Count > 0)
                    {
                        reference.ParentNodeId = new NodeId(nodes[0].NodeId, namespaceIndex);
                        reference.ParentTypeDefinitionNameList = new List<string> { prototypeName };
                        reference.TypeDefinitionNodeId = new NodeId(nodes[0].NodeId, namespaceIndex);
                        reference.TypeDefinitionName = prototypeName;
                    }

                }
            }
            return reference;
        }

        /// <summary>
        /// Builds the entity reference of a tag, including the type definition of its prototype
        /// </summary>
        internal OPCUAEntityReference BuildEntityReference(UFUATag tag, IList<UFUATag> path = null, bool inExecution = false)
        {
            string applicationName = GetApplicationName(false);
            TagComponentsHelper.UFUATagComponents uFUATagComponents = TagComponentsHelper.GetUFUATagComponents(applicationName, tag, path);
            ushort namespaceIndex = TagPathHelper.GetNS();

            OPCUAEntityReference reference = null;
            reference = new OPCUAEntityReference(null, applicationName, ResolveDefaultPath(false), uFUATagComponents.RelativePath, uFUATagComponents.NodeId, uFUATagComponents.HumanReadable, null, uFUATagComponents.RelativePath, inExecution ? tag.IsRedundancyEnabled.Value : true);
            // A parent with a prototype wins over the tag's own prototype. Only this branch sets
            // ParentNodeId and ParentTypeDefinitionNameList; the tag branch fills just the
            // type-definition fields.
            if (((uFUATagComponents.TagParent != null) && !string.IsNullOrEmpty(uFUATagComponents.TagParent.PrototypeModel)))
            {
                var prototypeName = uFUATagComponents.TagParent.PrototypeName;
                // A private unit of work is opened only when inExecution is set; otherwise the active
                // one is used, or the document's unitOfWork when no active one exists.
                CachedUnitOfWork work = activeUnitOfWork;
                if (inExecution)
                {
                    work = cachedUnitOfWorks.BeginUnitOfWork();
                }
                try
                {
                    var nodes = (from item in new XPQuery<UFUATagPrototype>((work == null) ? unitOfWork : work.UnitOfWork, true).AsParallel()
                                 where item.Name == prototypeName
                                 select item).ToList();
                    if (nodes.Count > 0)
                    {
                        reference.ParentNodeId = new NodeId(nodes[0].NodeId, namespaceIndex);
                        reference.ParentTypeDefinitionNameList = new List<string> { prototypeName };
                        reference.TypeDefinitionNodeId = new NodeId(nodes[0].NodeId, namespaceIndex);
                        reference.TypeDefinitionName = prototypeName;
                        reference.ParentTypeDefinitionName = uFUATagComponents.TagParent.PrototypeModel;
                    }
                }
                finally
                {
                    // Only a unit of work opened here is disposed. The active one, or the
                    // document's unitOfWork used when work is null, stays open for its owner.
                    if ((work != null) && !ReferenceEquals(work, activeUnitOfWork))
                    {
                        work.Dispose();
                    }
                }
            }
            else if ((tag != null) && !string.IsNullOrEmpty(tag.PrototypeModel))
            {
                var prototypeName = tag.PrototypeName;
                CachedUnitOfWork work = activeUnitOfWork;
                if (inExecution)
                {
                    work = cachedUnitOfWorks.BeginUnitOfWork();
                }
                try
                {
                    var nodes = (from item in new XPQuery<UFUATagPrototype>((work == null) ? unitOfWork : work.UnitOfWork, true).AsParallel()
                                 where item.Name == prototypeName
                                 select item).ToList();
                    if (nodes.Count > 0)
                    {
                        reference.TypeDefinitionNodeId = new NodeId(nodes[0].NodeId, namespaceIndex);
                        reference.TypeDefinitionName = prototypeName;
                        reference.ParentTypeDefinitionName = tag.PrototypeModel;
                    }
                }
                finally
                {
                    if ((work != null) && !ReferenceEquals(work, activeUnitOfWork))
                    {
                        work.Dispose();
                    }
                }
            }
            return reference;
        }
        #endregion Infrastructure
    }
}
