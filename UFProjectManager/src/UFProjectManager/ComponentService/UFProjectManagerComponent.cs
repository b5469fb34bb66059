/*
 * Loads project documents by file path, runs them together with the other installed document
 * managers, and stops them again. Execute loads a project on first use, raises its Starting flag,
 * configures its session and starts the data sink interfaces. Outside Design mode it also runs
 * every other document manager against the project folder and then the startup logics, and it
 * always starts child projects recursively last. Terminate runs in reverse order: child projects,
 * then the other managers, then the data sinks and the project itself. Both directions share the
 * path-keyed document maps.
 */
#region Using Directives

using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Utilities;
using UFInterfaces;
using UriResolver.ComponentService;

using OPCUAViewModel;
using UFInterfaces.CoreHostComponents;


#endregion

namespace UFProjectManager.ComponentService {
	public class UFProjectManagerComponent : ComponentBase<UFInterfaces.IUFProjectManager>, UFInterfaces.IUFProjectManager, IUFInterfaceBase, DocumentManager.ComponentService.IDocumentManager, IDisposable {
		readonly object _DocumentsLock = new object();
		/// <summary>
		/// Keys ignore case, so "C:\P\a.prj" and "c:\p\A.PRJ" share one document. CurDocList maps
		/// each document back to its path and is filled at the same points.
		/// </summary>
		readonly Dictionary<string, UFProjectManager.UFProjectDocument> OpenDocuments = new Dictionary<string, UFProjectManager.UFProjectDocument>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<UFProjectManager.UFProjectDocument, string> CurDocList = new Dictionary<UFProjectManager.UFProjectDocument, string>();
		/// <summary>
		/// Only the first instance to run Initialize is stored here; later instances leave it
		/// unchanged.
		/// </summary>
		public static UFProjectManagerComponent projectManagerComponent { get; protected set; }
		readonly Dictionary<string, string> TempFileDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		static readonly ILog _LicenseLog = LogManager.GetLogger(Assembly.GetEntryAssembly(), Properties.Resources.LicenseManager);
		static readonly ILog _Log = LogManager.GetLogger(Assembly.GetEntryAssembly(), Properties.Resources.GeneralLog);

		void IUFInterfaceBase.Initialize() {
			if(projectManagerComponent == null)
				projectManagerComponent = this;

			INITIALIZERE_THREADPOOL();
		}
		/// <summary>
		/// Returns the dictionary's live key view, so enumerating it while Execute or GetDocument
		/// adds a project throws InvalidOperationException.
		/// </summary>
		public IEnumerable<string> GetActiveProjects() {
			return OpenDocuments.Keys;
		}

		/// <summary>
		/// Matches the project path ignoring case. Unlike GetDocument, an unknown path returns null
		/// and nothing is loaded.
		/// </summary>
		public Uri GetStartupScreen(string project) {
			if(OpenDocuments.ContainsKey(project))
				return OpenDocuments[project].GetStartupScreen();
			return null;
		}

		internal object ResolveService(Type serviceType) {
			return GetService(serviceType);
		}

		void INITIALIZERE_THREADPOOL() {
		}

		UriResolver.ComponentService.IUriRisolver _uriRisolver;
		/// <summary>
		/// Resolved lazily. If GetService yields null or another type, the field stays null and the
		/// lookup repeats on the next access.
		/// </summary>
		public UriResolver.ComponentService.IUriRisolver UriRisolver {
			get {
				if(_uriRisolver == null)
					_uriRisolver = GetService(typeof(UriResolver.ComponentService.IUriRisolver)) as UriResolver.ComponentService.IUriRisolver;
				return _uriRisolver;
			}
		}

		public void Execute(Uri uri, DocumentManager.ComponentService.IDocument parent, DocumentManager.ComponentService.ExecutionMode mode, object Context) {
			UFProjectDocument project;
			// A path that is already open reuses the same document instance, so a repeated Execute
			// restarts it without reloading it, and Parent keeps its first value.
			if(!OpenDocuments.TryGetValue(uri.GetPathString(), out project)) {
				project = UFProjectDocument.FromFile(uri.GetPathString(), this);
				if(project == null)
					throw new ArgumentException(string.Format(Properties.Resources.CannotOpen, uri.GetPathString()));
				project.Parent = parent;

				OpenDocuments.Add(uri.GetPathString(), project);
				CurDocList.Add(project, uri.GetPathString());
			}

			// Starting is cleared only at the end of this method. An exception that escapes, for
			// example from a startup logic's Execute, leaves Starting true and Running unchanged.
			project.ProjectStatus.Starting = true;
			if(mode != DocumentManager.ComponentService.ExecutionMode.Design) {
				project.SetCurrentLogFileName();
			}

			_Log.Info(string.Format(Properties.Resources.StartingProject, project.Title));

			#region Configure Session

			project.UpdateSessionSettings();

			#endregion

			// The document parent is set before the data sinks start.
			OPCUAEntityReference.SetDocumentParent(project);
			OPCUAEntityReference.StartDataSinkInterfaces();

			if(mode != DocumentManager.ComponentService.ExecutionMode.Design) {
				// Managers of this same type are excluded so the project is not re-executed
				// through itself. The others run in descending TypeScheme order, and a failure in
				// one is logged without stopping the rest.
				using(List<DocumentManager.ComponentService.IDocumentManager>.Enumerator withBlock = this.UriRisolver.GetListInstalledDocumentManagers().Where(c => c.GetType() != this.GetType()).OrderByDescending(c => c.TypeScheme).ToList().GetEnumerator()) {
					while(withBlock.MoveNext()) {
						DocumentManager.ComponentService.IDocumentManager editor = withBlock.Current;
						try {
							editor.Execute(new System.Uri(project.ProjectFolder, System.UriKind.RelativeOrAbsolute), project, DocumentManager.ComponentService.ExecutionMode.iMagPRO1, null);
						}
						catch(Exception ex) {
							_Log.Error(ex.Message, ex);
						}
					}
				}

				// Only logics with ExecuteAsService false run here. A URI that does not resolve to
				// a document manager is logged and skipped.
				System.Collections.Generic.List<Document.StartupLogic> list = project.ListStartupLogics.Where(c => !c.ExecuteAsService).ToList();
				list.ForEach(logic => {
					DocumentManager.ComponentService.IDocumentManager docManager = this.UriRisolver.ResolveUri(logic.Uri) as DocumentManager.ComponentService.IDocumentManager;
					if(docManager == null) {
						_Log.Error(string.Format(Properties.Resources.StartupLogicInvalid, logic.Uri.GetPathString()));
						return;
					}
					docManager.Execute(logic.Uri, project, logic.ExecutionMode, project);
				});
			}

			// Children go through this same method. A child that is not startable runs in Design
			// mode, so it gets no log file switch, manager pass or startup logics. Each child's
			// failure is logged on its own.
			project.ListChildProjectPaths.ForEach(childProject => {
				try {
					UFChildProjectData data = project.GetChildProjectData(childProject, false);
					Execute(childProject, project, data.IsStartable ? DocumentManager.ComponentService.ExecutionMode.iMagPRO1 : DocumentManager.ComponentService.ExecutionMode.Design, Context);
				}
				catch(Exception exception) {
					_Log.Error(exception.Message, exception);
				}
			});

			_Log.Info(string.Format(Properties.Resources.ProjectStarted, project.Title));

			if(project.IsComeFromHigherVersion())
				_Log.Info(string.Format(Properties.Resources.ProjectComeFromHigherVersion, project.Title));

			project.ProjectStatus.Running = true;
			project.ProjectStatus.Starting = false;
		}

		public void PreTerminate(Uri uri, DocumentManager.ComponentService.IDocument parent) {
			
		}

		/// <summary>
		/// An unknown path is ignored. The document stays in OpenDocuments after termination, so a
		/// later Execute reuses it.
		/// </summary>
		public void Terminate(Uri uri, DocumentManager.ComponentService.IDocument parent) {

			if(OpenDocuments.TryGetValue(uri.GetPathString(), out var project)) {
				project.ProjectStatus.Terminating = true;
				_Log.Info(string.Format(Properties.Resources.StoppingProject, project.Title));

				// Children stop before the parent's managers, and each is passed this call's
				// parent rather than the project.
				project.ListChildProjectPaths.ForEach(childProject => {
					try {
						this.Terminate(childProject, parent);
					}
					catch(Exception exception) {
						_Log.Error(exception.Message, exception);
					}
				});

				// Only managers reporting isMultipleResource take part; this class reports false.
				// Every listed manager gets PreTerminate before any gets Terminate.
				IList<DocumentManager.ComponentService.IDocumentManager> managerList = this.UriRisolver.GetListInstalledDocumentManagers().Where(c => c.GetType() != this.GetType() && (c.isMultipleResource)).OrderByDescending(c => c.TypeScheme).ToList();
				PreTerminateDocumentManagers(project, managerList);
				TerminateDocumentManagers(project, managerList);

				OPCUAEntityReference.StopDataSinkInterfaces();
				project.Terminate();
				project.ProjectStatus.Running = false;
				project.ProjectStatus.Terminating = false;
				_Log.Info(string.Format(Properties.Resources.ProjectStopped, project.Title));
				project.RestoreCurrentLogFileName();
			}
		}

		/// <summary>
		/// There is no catch here, so an exception from one manager ends Terminate before the data
		/// sinks and the project are stopped.
		/// </summary>
		void PreTerminateDocumentManagers(UFProjectDocument project, IList<DocumentManager.ComponentService.IDocumentManager> managerList) {
			foreach(DocumentManager.ComponentService.IDocumentManager docManager in managerList) {
				docManager.PreTerminate(new Uri(project.ProjectFolder, UriKind.RelativeOrAbsolute), project);
			}
		}

		/// <summary>
		/// Exceptions are discarded so each remaining manager still gets Terminate.
		/// </summary>
		void TerminateDocumentManagers(UFProjectDocument project, IList<DocumentManager.ComponentService.IDocumentManager> managerList) {
			foreach(DocumentManager.ComponentService.IDocumentManager docManager in managerList) {
				try {
					docManager.Terminate(new Uri(project.ProjectFolder,UriKind.RelativeOrAbsolute), project);
				} catch(Exception) { 
				}
			}
		}

		public DocumentManager.ComponentService.IDocument GetDocument(Uri uri) {
			if(!OpenDocuments.ContainsKey(uri.GetPathString())) {
				// Loads on demand like Execute but leaves Parent unset. A path that fails to load
				// returns null and is not cached.
				var doc = UFProjectManager.UFProjectDocument.FromFile(uri.GetPathString(), this);
				if(doc==null) {
					return null;
				} else
				OpenDocuments.Add(uri.GetPathString(), doc);
				// Runs only for a loaded document, because the null branch has already returned.
				CurDocList.Add(doc, uri.GetPathString());
			}

			return OpenDocuments[uri.GetPathString()];
		}

		public DocumentManager.ComponentService.IDocument GetChildDocument(Uri uri) {
			return null;
		}

		#region IDocumentManager member

		public string TypeTitle {
			get { return Properties.Resources.TypeTitle; }
		}

		public string TypeLabel {
			get { return Properties.Settings.Default.TypeLabel; }
		}

		/// <summary>
		/// Returns the executing assembly's file name without its extension, e.g. "…\Foo.dll" gives
		/// "Foo". Execute sorts managers by this value.
		/// </summary>
		public string TypeScheme {
			get { return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location); }
		}

		public string FileType {
			get { return Properties.Settings.Default.DefaultFileExt; }
		}
		public string FileName {
			get { return Properties.Settings.Default.DefaultProjectName; }
		}

		public string[] SaveAsFileExtensions {
			get { return null; }
		}

		public bool isMultipleResource {
			get { return false; }
        }

		public bool IsStartupControllerAware {
			get { return true; }
		}

		public Type DocumentType {
			get { return typeof(UFProjectDocument); }
		}

		#endregion

		/// <summary>
		/// Empties both maps only. It neither terminates the running projects nor resets
		/// projectManagerComponent.
		/// </summary>
		void IDisposable.Dispose() {
			this.OpenDocuments.Clear();
			this.CurDocList.Clear();
		}

	}
}
