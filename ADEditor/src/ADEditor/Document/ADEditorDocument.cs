namespace ADEditor.Document
{
    using ADEditor.Properties;
    using ADModel;
    using DevExpress.Xpo;
    using DevExpress.Xpo.DB;
    using DevExpress.Xpo.Metadata;
    using DocumentManager.ComponentService;
    using Encryption;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using UFUAModel;

    /// <summary>
    /// The alarm dispatcher settings of a project: one XPO store, kept in memory and saved as
    /// XML (or, for a protected project or a file found encrypted, as cipher text over the
    /// Base64 of that XML, as the other settings documents do).
    /// </summary>
    public class ADEditorDocument : ViewModelLib.ViewModelBase
    {
        private UnitOfWork xpoSession;
        private IDataLayer xpoLayer;
        private InMemoryDataStore inMemoryDataStore;
        private string filePath;
        private IDocument parent;
        private bool bObjectDisposed;

        internal static string GetFile(string path)
        {
            return string.Format("{0}/{1}/{2}{3}", path, Settings.Default.TypeLabel, Settings.Default.DefaultProjectName, Settings.Default.DefaultFileExt);
        }

        /// <summary>
        /// Opens the settings kept under the project folder path; with bCreateNew a missing file
        /// gives an empty document, saved on the first SaveToFile. Null when the file cannot be read.
        /// </summary>
        public static ADEditorDocument FromFile(string path, IDocument parent, bool bCreateNew = true)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            string file = GetFile(path);
            if (!bCreateNew && !File.Exists(file))
                return null;
            try
            {
                ADEditorDocument document = new ADEditorDocument { filePath = file, parent = parent };
                document.NewDataLayerDesignerModel();
                return document;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void NewDataLayerDesignerModel()
        {
            XPDictionary dictionary = new ReflectionDictionary();
            dictionary.GetDataStoreSchema(typeof(ADGeneralSettings).Assembly);
            inMemoryDataStore = new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema, true);
            if (File.Exists(filePath))
            {
                if (Protected || !Utilities.IO.FileSystem.IsXmlFile(filePath))
                {
                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(RijndaelCipher.DecryptString(File.ReadAllText(filePath), null))))
                    using (XmlReader reader = XmlReader.Create(stream))
                        inMemoryDataStore.ReadXml(reader);
                }
                else
                    inMemoryDataStore.ReadXml(filePath);
            }
            xpoLayer = new ThreadSafeDataLayer(dictionary, inMemoryDataStore);
            xpoSession = new UnitOfWork(xpoLayer);
        }

        public bool Protected => parent != null && parent.Protected;

        public bool IsDisposed => bObjectDisposed;

        /// <summary>True while changes made in the document are not saved.</summary>
        public bool NeedsSave => xpoSession != null && (xpoSession.GetObjectsToSave().Count > 0 || xpoSession.GetObjectsToDelete().Count > 0);

        /// <summary>The settings row; a new one (saved with the document) when there is none.</summary>
        public ADGeneralSettings GetConfiguration()
        {
            ADGeneralSettings settings = new XPQuery<ADGeneralSettings>(xpoSession, true).FirstOrDefault();
            return settings ?? new ADGeneralSettings(xpoSession);
        }

        /// <summary>A new plug-in, not yet in the settings' plug-in list.</summary>
        public ADPlugin AddNewPlugin()
        {
            return new ADPlugin(xpoSession);
        }

        /// <summary>True when a notification is delivered by the plug-in of this name.</summary>
        public bool IsPluginNameUsed(string name)
        {
            return new XPQuery<ADNotification>(xpoSession, true).Any(n => n.PluginName == name);
        }

        /// <summary>A new notification in the folder (at the root for null).</summary>
        public ADNotification AddNewNotification(ADFolder folder)
        {
            return new ADNotification(xpoSession) { ADFolderAss = folder };
        }

        public ADNotification GetNotification(string name, ADFolder folder = null)
        {
            IEnumerable<ADNotification> notifications = folder == null ? new XPQuery<ADNotification>(xpoSession, true).Where(n => n.ADFolderAss == null) : folder.ADNotifications;
            return notifications.FirstOrDefault(n => n.Name == name);
        }

        /// <summary>A new folder in the folder given (at the root for null).</summary>
        public ADFolder AddNewFolder(ADFolder folder)
        {
            return new ADFolder(xpoSession) { ADFolderAss = folder };
        }

        public ADFolder GetFolder(string name, ADFolder folder = null)
        {
            IEnumerable<ADFolder> folders = folder == null ? new XPQuery<ADFolder>(xpoSession, true).Where(f => f.ADFolderAss == null) : folder.ADFolders;
            return folders.FirstOrDefault(f => f.Name == name);
        }

        /// <summary>The area's name with the names of the areas above it: "Plant.Line1".</summary>
        public static string GetCompleteAreaName(UFUAArea area)
        {
            return area.Parent == null ? area.Name : GetCompleteAreaName(area.Parent) + UFUAArea.AreaSeparator + area.Name;
        }

        public ADBaseAddress AddNewBaseAddress(string transport)
        {
            ADBaseAddress address = new ADBaseAddress(xpoSession)
            {
                Enabled = true,
                Transport = transport,
                Server = "None",
                Port = GetConfiguration().GetDefaultPort(transport)
            };
            GetConfiguration().BaseAddresses.Add(address);
            return address;
        }

        public ADBaseAddress GetBaseAddress(string transport)
        {
            return new XPQuery<ADBaseAddress>(xpoSession, true).SingleOrDefault(a => a.Transport == transport);
        }

        /// <summary>
        /// Commits the changes and writes the store to the file: encrypted when asked, when the
        /// project is protected or when the file was encrypted before; with backup the previous
        /// file is kept as "&lt;file&gt;.bak"; with runtime the copy the service reads
        /// ("&lt;file&gt;.runtime") is written too.
        /// </summary>
        public void SaveToFile(bool encrypt, bool backup, bool runtime)
        {
            xpoSession.CommitChanges();
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            bool encrypted = encrypt || Protected || (File.Exists(filePath) && !Utilities.IO.FileSystem.IsXmlFile(filePath));
            if (backup && File.Exists(filePath))
                File.Copy(filePath, filePath + ".bak", true);
            WriteStore(filePath, encrypted);
            if (runtime)
                WriteStore(filePath + Settings.Default.RuntimeDBExt, encrypted);
        }

        private void WriteStore(string path, bool encrypted)
        {
            if (!encrypted)
            {
                inMemoryDataStore.WriteXml(path);
                return;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream))
                    inMemoryDataStore.WriteXml(writer);
                File.WriteAllText(path, RijndaelCipher.EncryptString(Convert.ToBase64String(stream.ToArray()), null));
            }
        }

        protected override void OnDispose()
        {
            if (bObjectDisposed)
                return;
            bObjectDisposed = true;
            base.OnDispose();
            if (xpoSession != null)
            {
                xpoSession.Disconnect();
                xpoSession.Dispose();
                xpoSession = null;
            }
            if (xpoLayer != null)
            {
                xpoLayer.Dispose();
                xpoLayer = null;
            }
        }
    }
}
