/*
 * Holds one recipe: an entity, layout bytes, labels and the settings for a real-time connection
 * session. It is saved with DataContractSerializer and loaded either as plain XML or as encrypted
 * Base64 text. Path, project, theme, service and URI queries are handed to the parent document
 * when one is set. Any change to a session setting re-registers the settings with
 * RealTimeConnectionManagerViewModel under SessionString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using DocumentManager.ComponentService;
using DocumentManager.ComponentService.Helpers;
using log4net;
using OPCUAViewModel;
using UFRecipeSettings.UFRecipeModel;
using LanroTix.ComponentService;
using Utilities.IO;
using ViewModelLib;

namespace UFRecipeSettings.Documents
{
	/// <summary>
	/// The contract name and namespace are matched against stored files, so changing them stops
	/// existing recipes from deserializing.
	/// </summary>
	[DataContract(Name = "UFReciperDocument", Namespace = "http://recipes.example")]
	public class UFRecipeDocument : ViewModelBase, IDocument
	{
		/// <summary>
		/// Stored together with the document. Its Document back-reference is restored in
		/// PostInitialize.
		/// </summary>
		[DataMember]
		private UFRecipeEntity recipeEntity;

		[DataMember]
		private byte[] layoutItems;

		[DataMember]
		private string[] labelItems;

		[DataMember]
		private bool isLayoutEmpty;

		[DataMember]
		private string sessionName;

		/// <summary>
		/// DataContractSerializer does not run field initializers or constructors, so PreInitialize
		/// assigns these defaults again before members are read.
		/// </summary>
		[DataMember]
		private int removeDisabledItemAfterSecs = 30;

		[DataMember]
		private int maxCleanCount = 2;

		[DataMember]
		private bool useAlwaysSecureConnections;

		[DataMember]
		private int slowSamplingInterval = 5000;

		[DataMember]
		private bool disableWhenNotUsed = true;

		[DataMember]
		private int publishingInterval = 1000;

		[DataMember]
		private int fastSamplingInterval = 500;

		[DataMember]
		private bool showInTaskbar = true;

		[DataMember]
		private double top;

		[DataMember]
		private double left;

		/// <summary>
		/// Compared with the parent's Id in IsBelongFromParent. An empty value accepts any parent.
		/// </summary>
		[DataMember]
		private Guid id;

		/// <summary>
		/// Not serialized: the location is rebuilt by the FullPath setter after loading.
		/// </summary>
		private string _Folder = "";

		private string _Filename;

		private string _TemporaryFilename = "";

		/// <summary>
		/// Static, so the temporary-name counter is shared by every instance in the process.
		/// </summary>
		private static string TempFilenamePreface;

		private static int TempFilenameCount;

		public static string DefaultRecipeName => Properties.Settings.Default.DefaultRecipeName;

		/// <summary>
		/// Runs before members are read, so a member missing from the stream keeps the value
		/// assigned here.
		/// </summary>
		[OnDeserializing]
		private void PreInitialize(StreamingContext context)
		{
			slowSamplingInterval = 5000;
			removeDisabledItemAfterSecs = 30;
			fastSamplingInterval = 500;
			disableWhenNotUsed = true;
			maxCleanCount = 2;
			showInTaskbar = true;
			useAlwaysSecureConnections = false;
			publishingInterval = 250;
		}

		[OnDeserialized]
		private void PostInitialize(StreamingContext context)
		{
			// Reading RecipeEntity creates a fresh entity if the stream held none, so this line
			// always leaves a back-reference set.
			RecipeEntity.Document = this;
		}

		/// <summary>
		/// Example: with a stored id of Guid.Empty the document belongs to any parent. Otherwise
		/// the id must equal parent.Id, which is itself Guid.Empty when that parent has no parent.
		/// </summary>
		private bool IsBelongFromParent(IDocument parent)
		{
			if (id != Guid.Empty)
			{
				return id == parent.Id;
			}
			return true;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void UpdateSessionSettings()
		{
			// Server URIs stay null when no ILanroTixManager is found, for example when there is
			// no Parent, because GetService returns null then.
			string[] serverArray = null;
			ILanroTixManager iLanroTixManager = GetService(typeof(ILanroTixManager)) as ILanroTixManager;
			if (iLanroTixManager != null)
			{
				serverArray = iLanroTixManager.GetServerUriArray(this);
			}
			// Nothing is registered while SessionName is empty. When it is set, SessionString
			// returns it as the key and Parent.Title is read, so Parent must be set.
			if (!string.IsNullOrEmpty(SessionName))
			{
				RealTimeConnectionManagerViewModel.AddSessionSettings(SessionString, new SessionSettings
				{
					ParentTitle = Parent.Title,
					RemoveDisabledItemAfterSecs = RemoveDisabledItemAfterSecs,
					MaxCleanCount = MaxCleanCount,
					UseAlwaysSecureConnections = UseAlwaysSecureConnections,
					SlowSamplingInterval = SlowSamplingInterval,
					DisableWhenNotUsed = DisableWhenNotUsed,
					PublishingInterval = PublishingInterval,
					FastSamplingInterval = FastSamplingInterval,
					ServerArray = serverArray
				});
			}
		}

		/// <summary>
		/// Any deserialization exception is swallowed and turned into null. Callers log the
		/// failure.
		/// </summary>
		private static UFRecipeDocument ReadFromStream(Stream stream)
		{
			UFRecipeDocument uFRecipeDocument = null;
			try
			{
				return new DataContractSerializer(typeof(UFRecipeDocument)).ReadObject(stream) as UFRecipeDocument;
			}
			catch (Exception)
			{
				uFRecipeDocument = null;
				return uFRecipeDocument;
			}
		}

		/// <summary>
		/// Example: a parent titled "Line1" and a document titled "RecipeA" give "Line1-RecipeA".
		/// </summary>
		public static string GetUniqueTitle(IDocument doc)
		{
			if (doc.Parent == null)
			{
				return doc.Title;
			}
			return $"{doc.Parent.Title}-{doc.Title}";
		}

		public static bool ExistFile(string fullPath)
		{
			return File.Exists(fullPath);
		}

		/// <summary>
		/// Returns null, without logging, when the file does not exist. Any exception, including a
		/// decryption or Base64 format error, is logged as a read error and gives null.
		/// </summary>
		public static UFRecipeDocument FromFile(string fullPath, IDocument parent)
		{
			try
			{
				UFRecipeDocument uFRecipeDocument = null;
				if (File.Exists(fullPath))
				{
					// Under a protected parent the encrypted path is taken even for an XML file.
					// Only the encrypted path checks ownership.
					if (!parent.Protected && FileSystem.IsXmlFile(fullPath))
					{
						using (FileStream fileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
						{
							uFRecipeDocument = ReadFromStream(fileStream);
							if (uFRecipeDocument == null)
							{
								LogManager.GetLogger(Assembly.GetEntryAssembly(), parent.Title).ErrorFormat(Properties.Resources.ErrorReadingDocument, fullPath);
							}
							else
							{
								// Setting FullPath also splits it into Folder and Filename and
								// renames the entity to the new Title.
								uFRecipeDocument.FullPath = fullPath;
							}
						}
						return uFRecipeDocument;
					}
					using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(Encryption.RijndaelCipher.Decrypt(File.ReadAllText(fullPath), null))))
					{
						uFRecipeDocument = ReadFromStream(memoryStream);
						if (uFRecipeDocument != null)
						{
							if (!uFRecipeDocument.IsBelongFromParent(parent))
							{
								// A document belonging to another parent is disposed, which raises
								// Disposing, and is rejected with a validation error.
								uFRecipeDocument.Dispose();
								LogManager.GetLogger(Assembly.GetEntryAssembly(), parent.Title).ErrorFormat(Properties.Resources.ErrorValidatingDocument, fullPath);
								return null;
							}
							else
							{
								uFRecipeDocument.FullPath = fullPath;
							}
						}
						else
						{
							LogManager.GetLogger(Assembly.GetEntryAssembly(), parent.Title).ErrorFormat(Properties.Resources.ErrorReadingDocument, fullPath);
						}
					}
				}
				return uFRecipeDocument;
			}
			catch
			{
				LogManager.GetLogger(Assembly.GetEntryAssembly(), parent.Title).ErrorFormat(Properties.Resources.ErrorReadingDocument, fullPath);
				return null;
			}
		}

		/// <summary>
		/// Repeats the field initializers so that a directly built document gets the same defaults.
		/// </summary>
		public UFRecipeDocument()
		{
			removeDisabledItemAfterSecs = 30;
			maxCleanCount = 2;
			slowSamplingInterval = 5000;
			disableWhenNotUsed = true;
			publishingInterval = 1000;
			fastSamplingInterval = 500;
			showInTaskbar = true;
			_Folder = "";
			_TemporaryFilename = "";
		}

		protected override void OnDispose()
		{
			// Disposing subscribers are notified before the base class cleans up.
			OnDisposing(this);
			base.OnDispose();
		}

		/// <summary>
		/// The new document shares the template's entity instance, whose Document still points at
		/// the template.
		/// </summary>
		private UFRecipeDocument(UFRecipeDocument template)
		{
			removeDisabledItemAfterSecs = 30;
			maxCleanCount = 2;
			slowSamplingInterval = 5000;
			disableWhenNotUsed = true;
			publishingInterval = 1000;
			fastSamplingInterval = 500;
			showInTaskbar = true;
			_Folder = "";
			_TemporaryFilename = "";
			if (template != null)
			{
				RecipeEntity = template.RecipeEntity;
			}
		}

		[Browsable(false)]
		public UFRecipeEntity RecipeEntity
		{
			get
			{
				// Lazily created with a new NodeId, so a document never exposes a null entity.
				if (recipeEntity == null)
				{
					recipeEntity = new UFRecipeEntity
					{
						NodeId = Guid.NewGuid(),
						Document = this
					};
				}
				return recipeEntity;
			}
			set
			{
				if (recipeEntity != value)
				{
					recipeEntity = value;
				}
			}
		}

		[Browsable(false)]
		public byte[] LayoutItems
		{
			get
			{
				return layoutItems;
			}
			set
			{
				if (layoutItems != value)
				{
					layoutItems = value;
				}
			}
		}

		[Browsable(false)]
		public string[] LabelItems
		{
			get
			{
				return labelItems;
			}
			set
			{
				if (labelItems != value)
				{
					labelItems = value;
				}
			}
		}

		[Browsable(false)]
		public bool IsLayoutEmpty
		{
			get
			{
				return isLayoutEmpty;
			}
			set
			{
				if (isLayoutEmpty != value)
				{
					isLayoutEmpty = value;
				}
			}
		}

		[Browsable(false)]
		public string SessionString
		{
			get
			{
				// Example: with no session name and a root parent titled "Plant", the key is
				// "Plant". With no parent, it is this document's own Title.
				if (!string.IsNullOrEmpty(sessionName))
				{
					return sessionName;
				}
				IDocument document = Parent;
				if (Parent != null)
				{
					document = DocumentHelper.GetRootParent(Parent, ignoreFolder: false);
				}
				if (document == null)
				{
					return Title;
				}
				return document.Title;
			}
		}

		public string SessionName
		{
			get
			{
				return sessionName;
			}
			set
			{
				if (value != sessionName)
				{
					sessionName = value;
				}
			}
		}

		public int RemoveDisabledItemAfterSecs
		{
			get
			{
				return removeDisabledItemAfterSecs;
			}
			set
			{
				if (removeDisabledItemAfterSecs != value)
				{
					removeDisabledItemAfterSecs = value;
					// Only a real change re-registers the session. The same holds for the other
					// session setters below. ShowInTaskbar does not re-register.
					UpdateSessionSettings();
				}
			}
		}

		public int MaxCleanCount
		{
			get
			{
				return maxCleanCount;
			}
			set
			{
				if (maxCleanCount != value)
				{
					maxCleanCount = value;
					UpdateSessionSettings();
				}
			}
		}

		public bool UseAlwaysSecureConnections
		{
			get
			{
				return useAlwaysSecureConnections;
			}
			set
			{
				if (useAlwaysSecureConnections != value)
				{
					useAlwaysSecureConnections = value;
					UpdateSessionSettings();
				}
			}
		}

		public int FastSamplingInterval
		{
			get
			{
				return fastSamplingInterval;
			}
			set
			{
				if (fastSamplingInterval != value)
				{
					fastSamplingInterval = value;
					UpdateSessionSettings();
				}
			}
		}

		public int SlowSamplingInterval
		{
			get
			{
				return slowSamplingInterval;
			}
			set
			{
				if (slowSamplingInterval != value)
				{
					slowSamplingInterval = value;
					UpdateSessionSettings();
				}
			}
		}

		public bool DisableWhenNotUsed
		{
			get
			{
				return disableWhenNotUsed;
			}
			set
			{
				if (disableWhenNotUsed != value)
				{
					disableWhenNotUsed = value;
					UpdateSessionSettings();
				}
			}
		}

		public int PublishingInterval
		{
			get
			{
				return publishingInterval;
			}
			set
			{
				if (publishingInterval != value)
				{
					publishingInterval = value;
					UpdateSessionSettings();
				}
			}
		}

		public bool ShowInTaskbar
		{
			get
			{
				return showInTaskbar;
			}
			set
			{
				if (showInTaskbar != value)
				{
					showInTaskbar = value;
				}
			}
		}

		[ReadOnly(true)]
		public string FullPath
		{
			get
			{
				// Filename already falls back to TemporaryFilename, so both branches give the same
				// result.
				if (!string.IsNullOrEmpty(Filename))
				{
					return Path.Combine(Folder, Filename);
				}
				return Path.Combine(Folder, TemporaryFilename);
			}
			set
			{
				// Path.GetDirectoryName returns null for a root path, so Folder can become null.
				Folder = Path.GetDirectoryName(value);
				Filename = Path.GetFileName(value);
				RecipeEntity.RecipeName = Title;
			}
		}

		[Browsable(false)]
		public string Folder
		{
			get
			{
				return _Folder;
			}
			set
			{
				if (_Folder != value)
				{
					_Folder = value;
				}
			}
		}

		[Browsable(false)]
		public string Filename
		{
			get
			{
				if (!string.IsNullOrEmpty(_Filename))
				{
					return _Filename;
				}
				return TemporaryFilename;
			}
			set
			{
				if (_Filename != value)
				{
					_Filename = value;
				}
			}
		}

		[Browsable(false)]
		public string TemporaryFilename
		{
			get
			{
				// Assigned once per instance on first read. The first instance to ask gets
				// "Recipe0" and the next gets "Recipe1".
				if (string.IsNullOrEmpty(_TemporaryFilename))
				{
					_TemporaryFilename = $"{TempFilenamePreface}" + TempFilenameCount;
					TempFilenameCount++;
				}
				return _TemporaryFilename;
			}
		}

		[Browsable(false)]
		public IDocument Parent { get; set; }

		[Browsable(false)]
		public IList<IDocument> Childs => null;

		[Browsable(false)]
		public string ProjectType
		{
			get
			{
				if (Parent != null)
				{
					return Parent.ProjectType;
				}
				return string.Empty;
			}
		}

		[Browsable(false)]
		public string Theme
		{
			get
			{
				if (Parent != null)
				{
					return Parent.Theme;
				}
				return string.Empty;
			}
		}

		public event EventHandler Disposing;

		public virtual void OnDisposing(object sender)
		{
			EventHandler handler = Disposing;
			if (handler != null)
			{
				handler(sender, EventArgs.Empty);
			}
		}

		public Uri GetSpecialFolder(SpecialFolders specialFolder)
		{
			if (Parent != null)
			{
				return Parent.GetSpecialFolder(specialFolder);
			}
			return null;
		}

		public Uri MakeAbosoluteUri(Uri relative)
		{
			if (relative != null)
			{
				if (Parent == null)
				{
					if (relative.IsAbsoluteUri)
					{
						return relative;
					}
					// The trailing backslash makes the directory act as the base, so "img/x.png"
					// next to "C:\r\a.xml" resolves to "C:\r\img\x.png".
					return new Uri(new Uri(Path.GetDirectoryName(FullPath) + "\\"), relative);
				}
				return Parent.MakeAbosoluteUri(relative);
			}
			return null;
		}

		public IDocument UpdateParentFromUri(Uri relative)
		{
			if (Parent != null)
			{
				return Parent.UpdateParentFromUri(relative);
			}
			// Without a parent this document is its own owner for the URI.
			return this;
		}

		public Uri MakeRelativeUri(Uri absolute)
		{
			if (absolute != null)
			{
				if (Parent == null)
				{
					if (absolute.IsAbsoluteUri)
					{
						// Uses the same base directory as MakeAbosoluteUri, so the two conversions
						// reverse each other for documents without a parent.
						return new Uri(Path.GetDirectoryName(FullPath) + "\\").MakeRelativeUri(absolute);
					}
					return absolute;
				}
				return Parent.MakeRelativeUri(absolute);
			}
			return null;
		}

		[Browsable(false)]
		public string rootBase
		{
			get
			{
				if (Parent != null)
				{
					return Parent.rootBase;
				}
				// A standalone recipe uses its own directory as the root.
				return Path.GetDirectoryName(FullPath);
			}
		}

		[Browsable(false)]
		public string rootBaseDB
		{
			get
			{
				if (Parent != null)
				{
					return Parent.rootBaseDB;
				}
				return string.Empty;
			}
		}

		[Browsable(false)]
		public bool Protected
		{
			get
			{
				if (Parent != null)
				{
					return Parent.Protected;
				}
				return false;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Guid Id
		{
			get
			{
				if (Parent != null)
				{
					// Guid.Empty when there is no parent. IsBelongFromParent compares the stored
					// id against this value.
					return Parent.Id;
				}
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Example: "C:\r\Mix.xml" gives "Mix", and an unsaved document gives "Recipe0".
		/// </summary>
		public string Title => Path.GetFileNameWithoutExtension(FullPath);

		[Browsable(false)]
		public string FilePath => FullPath;

		[Browsable(false)]
		public bool IsEmpty => RecipeEntity.GetFlatDataValuesCollection().Count == 0;

		[Browsable(false)]
		public bool IsRoot => false;

		public object GetService(Type type)
		{
			if (Parent != null)
			{
				return Parent.GetService(type);
			}
			return null;
		}

		static UFRecipeDocument()
		{
			// Temporary names start at "Recipe0" and count upward for the lifetime of the process.
			TempFilenamePreface = "Recipe";
			TempFilenameCount = 0;
		}
	}
}
