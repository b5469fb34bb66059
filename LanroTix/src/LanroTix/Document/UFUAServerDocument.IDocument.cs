using DevExpress.Xpo;
using DocumentManager.ComponentService;
using log4net;
using System;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using LanroTix.Helpers;
using System.Collections.Generic;
using UFUAModel;
using Utilities;

namespace LanroTix.Document

{
    public partial class UFUAServerDocument : ViewModelLib.ViewModelBase, IDocument
    {
        static UFUAServerDocument()
        {
            Log = log4net.LogManager.GetLogger(Assembly.GetEntryAssembly(), Properties.Resources.GeneralLog);
            defaultPathNames = new string[] { UFUAServerInfo.AssemblyInfo.Version, UFHistorian.AssemblyInfo.Version };
        }

        public event EventHandler Disposing
        {
            add { disposedHandler += value; }
            remove { disposedHandler -= value; }
        }

		#region Tasks Handler

        private void OnCleaningUnitOfWork(object sender, CleaningUnitOfWorkArgs e)
        {
            lock (lockObject)
            {
                // A task that is already gone is ignored, so a repeated or late cleanup for the
                // same task does nothing.
                if (pendingUnitOfWorks.ContainsKey(e.Task))
                    pendingUnitOfWorks.Remove(e.Task);
            }
        }

		#endregion

        /// <summary>
        /// Get the root item.  The root item is the parent of all components that are removed.  The root item cam be called upon every time an item is added or removed and that implemntor of this interface should keep track of the root item and return it every time this is called.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public IDocument Parent {
            get { 
                return this.parentDocument; }
            set { 
                this.parentDocument = value;
                // Without a parent, or before a session exists, there is no configuration to
                // update; the parent is stored anyway and the name is synced on a later
                // assignment.
                if (this.parentDocument == null || this.unitOfWork == null)
                    return;
                // The name is written only when it differs, so assigning the same parent again
                // does not mark the configuration as changed.
                if (GetConfiguration(false).ParentApplicationName != this.parentDocument.Title)
                    GetConfiguration(false).ParentApplicationName = this.parentDocument.Title;
            }
        }

        /// <summary>
        /// For System Documents which don't have a parent return all children that don't have a parent. More formally if (thisDocument.Parent == null) then thisDocument.Childs[index].Parent is null
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Collections.Generic.IList<IDocument> Childs {
            // This document has no child documents.
            get { return null; }
        }

        [System.ComponentModel.Browsable(false)]
        public string ProjectType {
            get
            {
                if (parentDocument != null)
                    return parentDocument.ProjectType;
                return string.Empty;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public string Theme {
            get
            {
                return parentDocument == null ? string.Empty : parentDocument.Theme;
            }
        }

        /// <summary>
        /// For System Documents which can load children return that children. 
        /// For child documents loaded from a system document which can load childs from a resource (say a file) return that children. 
        /// The children that don't have a parent are returned via childs property.
        /// Apply this property with the following method: GetParentFromUri()
        /// NOTE: return null if it is not supported
        /// </summary>
        /// <param name="specialFolder">property to return</param>
        /// <returns>the requested property representing the item, null if it is not supported.  Project managers should return the file itself for a file if the file property is requested.</returns>
        public Uri GetSpecialFolder(SpecialFolders specialFolder)
        {
            if (parentDocument != null)
                return parentDocument.GetSpecialFolder(specialFolder);
            return null;
        }

        public Uri MakeAbosoluteUri(Uri relative)
        {
            if (relative == null)
                return null;
            // With a parent, the parent's project decides how the path is resolved. Without one,
            // an absolute URI is returned unchanged and a relative one gives null, since there is
            // no base to resolve it against.
            if (parentDocument != null)
                return parentDocument.MakeAbosoluteUri(relative);
            if (relative.IsAbsoluteUri)
                return relative;
            return null;
        }

        public IDocument UpdateParentFromUri(Uri relative)
        {
            // Without a parent, this document is its own top-level document.
            return parentDocument != null ? parentDocument.UpdateParentFromUri(relative) : this;
        }

        public Uri MakeRelativeUri(Uri absolute)
        {
            if (absolute == null)
                return null;
            if (parentDocument != null)
                return parentDocument.MakeRelativeUri(absolute);
            // The mirror of MakeAbosoluteUri: without a parent, a relative URI is returned as is
            // and an absolute one gives null.
            if (!absolute.IsAbsoluteUri)
                return absolute;
            return null;
        }

        /// <summary>
        /// The base file name for the file (i.e. the path to the file) or conduit name.  This is used with relative search paths.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string rootBase {
            get { 
                // Without a parent, the base is the folder of this document's own file; otherwise
                // the project's base is used so relative search paths stay consistent.
                if (parentDocument == null) return Path.GetDirectoryName(documentFilePath);
                return parentDocument.rootBase;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public string rootBaseDB
        {
            get
            {
                return parentDocument == null ? string.Empty : parentDocument.rootBaseDB;
            }
        }

        /// <summary>
        /// A protectd document only expose their peoperties through a grid view and do not invoke any component model specific changes when those properties are modified and the modification is flushed
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool Protected {
            get { return parentDocument == null ? false : parentDocument.Protected; }
        }

        [System.ComponentModel.Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Guid Id {
            get {
                return parentDocument == null ? Guid.Empty : parentDocument.Id;
            }
        }

        public string Title {
            get {
                // The title is the file name with no folder or extension, and it is what the
                // parent setter compares with ParentApplicationName.
                return Path.GetFileNameWithoutExtension(documentFilePath);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public string FilePath {
            get {
                return documentFilePath;
            }
        }

        public object GetService(System.Type type)
        {
            if(parentDocument != null)
                return parentDocument.GetService(type);
            return null;
        }

        [Browsable(false)]
        public bool IsEmpty {
            get
            {
                // The document counts as empty only when it has no tags and no communication
                // drivers; the driver count is read only when the tag count is zero.
                return (GetTags().Count != 0)? false : (GetConfiguration(false).ComunicationDrivers.Count == 0);
            }
        }

        #region IDocument Implementation from IComponent

        [Browsable(false)]
        public bool IsRoot {
            get {
                // This document is never a root; root behaviour belongs to its parent project.
                return false;
            }
        }
        #endregion

        #region IDispose Implementation

        public virtual void OnDisposing(object sender)
        {
            EventHandler evt = disposedHandler;
            if (evt != null)
                evt(sender, EventArgs.Empty);
        }

        protected override void OnDispose()
        {
            // Dispose can be reached more than once; the flag makes the second call a no-op, so
            // Disposing subscribers are notified only once and nothing is disposed twice.
            if (bObjectDisposed) return;
            bObjectDisposed = true;
            // Subscribers are told before the session, data layer and caches are released, so they
            // can still read the configuration while handling the event.
            OnDisposing(this);
            base.OnDispose();

            // Finalize the disposing of the objects
            if (unitOfWork != null)
            {
                // Disconnect before Dispose so the session drops its link to the data layer, which
                // is disposed next; the order is session first, then the layer it uses.
                unitOfWork.Disconnect();
                unitOfWork.Dispose();
                unitOfWork = null;
            }
            if (dataLayer != null)
            {
                dataLayer.Dispose();
                dataLayer = null;
            }
            if (cachedUnitOfWorks != null)
                cachedUnitOfWorks.Dispose();

            // The same lock guards the pending work table in OnCleaningUnitOfWork, so a cleanup
            // arriving during dispose cannot touch the collections while they are being cleared.
            lock (lockObject)
            {
                threadNames.Clear();
                threadLabels.Clear();
                pendingUnitOfWorks.Clear();
                if (failedLookups != null)
                    failedLookups.Clear();
            }
        }
        #endregion // IDispose Implementation  
    }
}
