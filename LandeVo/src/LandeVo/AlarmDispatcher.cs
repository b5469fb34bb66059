/*
 * Wraps the project's alarm dispatcher document and lets callers edit it: plugins, notifications,
 * folders and base addresses. The constructor loads the document once through a manager component,
 * and every other member works on that shared document field. When the field is null, each member
 * returns a "no document" result (NoDocument, null or false) and makes no change. Edits stay in
 * memory until Save writes them to disk. Dispose releases the document, so later calls behave as
 * if none had been loaded.
 */
namespace LandeVo
{
    using ADEditor;
    using ADEditor.ComponentService;
    using ADEditor.Document;
    using ADModel;
    using ADServerInfo;
    using OPCUAViewModel;
    using Opc.Ua;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UFUAModel;
    using GalvaTec;
    using Utilities;
    using ViewModelLib;

    public class AlarmDispatcher :
        IDisposable
    {
        /// <summary>
        /// Shared by every member; null when loading failed or after Dispose.
        /// </summary>
        ADEditorDocument ADDocument;
        ADEditorManagerComponent ADManagerComponent;

        /// <summary>
        /// Opens the alarm dispatcher settings of the project (made when it has none yet); when
        /// they cannot be read, every member answers as if no document were loaded.
        /// </summary>
        public AlarmDispatcher(DocumentManager.ComponentService.IDocument parent)
        {
            this.ADManagerComponent = new ADEditorManagerComponent();
            this.ADDocument = this.ADManagerComponent.GetDocument(parent);
        }
        /// <summary>
        /// Exposes the same manager instance that loaded the document.
        /// </summary>
        public ADEditorManagerComponent ADComponent => this.ADManagerComponent;
        public ADReturnCode AddPlugin(string name, string assemblyname, string description = null)
        {
            if (ADDocument == null)
                return ADReturnCode.NoDocument;
            // A duplicate needs both the name and the assembly to match, so the same name with a
            // different assembly is still added.
            if (this.ADDocument.GetConfiguration().ADPlugins.Where<ADPlugin>((plug) => { return plug.Name == name && plug.AssemblyName == assemblyname; }).ToList().Count != 0)
                return ADReturnCode.Exist;
            // The new plugin gets a fresh Guid, which notifications later store as their PluginID.
            ADPlugin pl = ADDocument.AddNewPlugin();
            pl.NodeId = Guid.NewGuid();
            pl.Name = name;
            pl.AssemblyName = assemblyname;
            if (description != null)
                pl.Description = description;
            this.ADDocument.GetConfiguration().ADPlugins.Add(pl);
            return ADReturnCode.Ok;
        }
        public ADReturnCode RemovePlugin(string name)
        {
            if (this.ADDocument == null)
                return ADReturnCode.NoDocument;
            // A plugin still referenced by name is refused before any lookup, so an in-use plugin
            // reports ObjectUsed even when other checks would pass.
            if (this.ADDocument.IsPluginNameUsed(name))
                return ADReturnCode.ObjectUsed;
            List<ADPlugin> lst = this.ADDocument.GetConfiguration().ADPlugins.Where((plug) => { return plug.Name == name; }).ToList();
            // Only the first plugin with this name is deleted; any later duplicates stay.
            if (lst.Count > 0)
            {
                lst[0].Delete();
                return ADReturnCode.Ok;
            }
            return ADReturnCode.NoObject;
        }
        public List<pluginDesc> GetAvailablePlugins()
        {
            // Any failure, such as a missing file or a plugin element lacking one of the three
            // attributes, discards the whole list and returns null rather than a partial list.
            try
            {
                return System.Xml.Linq.XElement.Load(ADServerInfo.GetPluginListFile()).Descendants("plugin").Select((item) =>
                {
                    return new pluginDesc()
                    {
                        Name = item.Attribute("name").Value,
                        Description = item.Attribute("pluginclass").Value,
                        AssemblyName = item.Attribute("file").Value,
                    };
                }).ToList();
            }
            catch (Exception ex) { }
            return null;
        }
        public ADNotification AddNotification(string name, NotificationTypes type, string pluginname, object usr, OPCUAEntityReference tag = null, UFUAArea area = null, ADFolder folder = null)
        {
            if (this.ADDocument == null)
                return null;
            // Each guard returns null before anything is created, so a rejected call leaves the
            // document unchanged.
            if (pluginname == null)
                return null;
            if (usr == null)
                return null;
            if (!(usr is UFUser) && !(usr is UFRole))
                return null;
            // User-type notifications need an area, because the alarm name is built from the
            // area's full name.
            if (type == NotificationTypes.User && area == null)
                return null;
            ADNotification n = this.ADDocument.AddNewNotification(folder);
            n.Name = name;
            n.NotificationType = type;
            if (tag != null)
            {
                // AlarmName is set before the name check below, so a User notification with a tag
                // is labelled from the tag's EndpointUrl, and any other type from its
                // ReadablePath.
                if (type == NotificationTypes.User && area != null)
                    n.AlarmName = ADEditorDocument.GetCompleteAreaName(area);
                n.NotificationItem = Utilities.XmlHelper.ToXml(tag);
                string filter;
                // The namespace index is the count of a new NamespaceTable plus one; for example,
                // a count of 1 gives 2 and the filter "ns=2;", which is then stripped from the
                // displayed path.
                ushort urn=(ushort)(new NamespaceTable().Count+2-1);
                filter = String.Format("ns={0};", urn);
                if (string.IsNullOrEmpty(n.AlarmName))
                    n.NotificationItemName = string.Format(ResourceStrings.ResourceStrings.hHR43FIiXQ(28), tag.ReadablePath.Replace(filter, ""), tag.AppName);
                else n.NotificationItemName = string.Format(ResourceStrings.ResourceStrings.hHR43FIiXQ(28), tag.EndpointUrl.Replace(filter, ""), tag.AppName);
            }
            List<ADPlugin> pls = this.ADDocument.GetConfiguration().ADPlugins.Where((plug) => { return plug.Name == pluginname; }).ToList();
            // If no plugin has this name, the notification is still returned, but its PluginID and
            // PluginName stay unset.
            if (pls.Count > 0)
            {
                n.PluginID = pls[0].NodeId;
                n.PluginName = pls[0].Name;
            }
            // The new recipient id is the current RecipientID text (empty when null), then a
            // resource string, the user's or role's NodeId, and another resource string, converted
            // back to a NodeId.
            n.RecipientID = (NodeId)(n.RecipientID?.ToString() + ResourceStrings.ResourceStrings.hHR43FIiXQ(50) + (usr is UFUser ? (usr as UFUser).NodeId : (usr as UFRole).NodeId).ToString() + ResourceStrings.ResourceStrings.hHR43FIiXQ(58));
            n.Recipient = usr is UFUser ? (usr as UFUser).Name : (usr as UFRole).Name;
            return n;
        }
        public ADNotification GetNotification(string name, ADFolder folder = null)
        {
            if (this.ADDocument != null)
                return this.ADDocument.GetNotification(name, folder);
            return null;
        }
        public bool DeleteNotification(string name, ADFolder folder = null)
        {
            if (this.ADDocument != null)
            {
                // The lookup is limited to the given folder; a null folder is passed through
                // unchanged.
                ADNotification n = (ADNotification)this.ADDocument.GetNotification(name, folder);
                if (n != null)
                    n.Delete();
                else
                    return false;
                return true;
            }
            return false;
        }
        public ADFolder AddFolder(string name, ADFolder folder = null)
        {
            ADFolder newfolder = null;
            if (this.ADDocument != null)
            {
                // Works as get-or-create: an existing folder with this name in the parent is
                // returned as is, not duplicated.
                newfolder = (ADFolder)this.ADDocument.GetFolder(name, folder);
                if (newfolder != null)
                    return newfolder;
                newfolder = (ADFolder)this.ADDocument.AddNewFolder(folder);
                newfolder.Name = name;
                return newfolder;
            }
            return null;
        }
        public ADFolder GetFolder(string name, ADFolder folder = null)
        {
            if (this.ADDocument != null)
                return (ADFolder)this.ADDocument.GetFolder(name, folder);
            return null;
        }
        public bool DeleteFolder(string name, ADFolder folder = null)
        {
            if (this.ADDocument != null)
            {
                ADFolder f = (ADFolder)this.ADDocument.GetFolder(name, folder);
                if (f != null)
                    f.Delete();
                else
                    return false;
                return true;
            }
            return false;
        }
        public ADGeneralSettings GetServerConfiguration()
        {
            if (this.ADDocument != null)
                return this.ADDocument.GetConfiguration();
            return null;
        }
        public ADBaseAddress AddBaseAddress(string transport = "net.pipe")
        {
            if (this.ADDocument != null)
                return this.ADDocument.AddNewBaseAddress(transport);
            return null;
        }
        public ADBaseAddress GetBaseAddress(string transport)
        {
            if (this.ADDocument != null)
                return this.ADDocument.GetBaseAddress(transport);
            return null;
        }
        public void Save()
        {
            if (this.ADDocument != null)
            {
                // Writes to disk only when there are unsaved edits, so repeated calls cost
                // nothing.
                if (this.ADDocument.NeedsSave)
                    this.ADDocument.SaveToFile(false, false, false);
            }
        }

        public void Dispose()
        {
            if (this.ADDocument != null)
            {
                this.ADDocument.Dispose();
                // Clearing the field makes a second Dispose do nothing and makes all other members
                // report no document.
                this.ADDocument = null;
            }
        }
    }
}
