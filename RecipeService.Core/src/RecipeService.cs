using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Document;
using DocumentManager.ComponentService;
using log4net;
using UFInterfaces;
using UFInterfaces.CoreHostComponents;
using UFProjectManager;
using UFProjectManager.ComponentService;
using UFRecipeEditor.ComponentService;
using LanroTix.ComponentService;
using Utilities;
using Utilities.Logger;
using UriResolver.ComponentService;
using RecipeService.Core.Properties;

namespace RecipeService.Core
{
    /// <summary>
    /// Implements the Recipe Service
    /// </summary>
    public class RecipeService
    {
        private ComponentHost _componentHost;
        private PluginServices _pluginServices;
        private static readonly ILog log = Logger.GetDestinationLog(LoggerDestination.Service);
        
        private LanroTixManagerComponent uaEditorManagerComponent;
        private UFProjectManagerComponent projectManagerComponent;
        private RecipeEditorManagerComponent recipeEditorManagerComponent;
        private UriResolverComponent uriResolverComponent;

        private UFProjectDocument _projectDocument;
        private Thread recipeServiceThread;
        public bool _IsStarted;

        private string _balloonMessage;
        private ToolTipIcon _balloonIcon;

        /// <summary>
        /// Stop recipe services.
        /// </summary>
        public void StopService()
        {
            // Disposing the logger wraps the stop notification, so the stopping and stopped
            // entries bracket whatever the StoppingService handlers do, including when a handler
            // throws.
            using (new StopWatcherLogger(Resources.LoggerSource, LoggerDestination.Service, Resources.StoppingServer, Resources.StoppedServer))
            {
                OnStoppingService(new EventArgs());
                if (_projectDocument != null)
                    recipeEditorManagerComponent.Terminate(null, _projectDocument);
                IsStarted = false;
            }
        }

        /// <summary>
        /// Starts the service on the project the command line names first: the components join
        /// the host, the project opens (its own documents are not run), and the recipes among its
        /// startup logics that a service runs are run.
        /// </summary>
        public void StartService(string[] args)
        {
            // The start is timed from here; that it started is logged only when it did.
            StopWatcherLogger starting = new StopWatcherLogger(Resources.LoggerSource, LoggerDestination.Service, Resources.ServiceStarting, Resources.ServiceStarted);
            if (args == null || args.Length == 0)
            {
                log.Error(Resources.MissingCommandLine);
                return;
            }
            OnStartingService(new EventArgs());
            try
            {
                log.Info(Resources.InitializingServer);
                _componentHost.InternalComponents.Add(uriResolverComponent);
                _componentHost.InternalComponents.Add(uaEditorManagerComponent);
                _componentHost.Components.Add(projectManagerComponent);
                _componentHost.Components.Add(recipeEditorManagerComponent);
                log.Info(Resources.InitializedServer);

                Uri projectPath = new Uri(Path.GetFullPath(args[0]));
                projectManagerComponent.Execute(projectPath, null, ExecutionMode.Design, null);
                _projectDocument = (UFProjectDocument)projectManagerComponent.GetDocument(projectPath);

                log.Info(Resources.StartingRecipes);
                foreach (StartupLogic logic in _projectDocument.ListStartupLogics.Where(l => l.ExecuteAsService && string.Equals(Path.GetExtension(l.Uri.OriginalString), recipeEditorManagerComponent.FileType, StringComparison.OrdinalIgnoreCase)))
                    OpenRunProject(logic.Uri);
                log.Info(Resources.StartedRecipes);
                IsStarted = true;
                starting.Dispose();
            }
            catch (Exception ex)
            {
                log.Error(string.Format(Resources.CommunciationErrorOnStartingService, ex.Message), ex);
            }
        }

        /// <summary>
        ///     Get if the service has started.
        /// </summary>
        public bool IsStarted
        {
            // Only code in this assembly may change the started flag through the property, though
            // the public field behind it remains writable from outside.
            internal set
            {
                _IsStarted = value;
            }
            get
            {
                return _IsStarted;
            }
        }

        /// <summary>
        ///     The title of the component
        /// </summary>
        public string Title
        {
            get { return Resources.Server; }
        }

        /// <summary>
        /// Get the status of the RecipeService.
        /// </summary>
        public bool CommunicationStatus
        {
            get
            {
                // With no worker thread created yet this reports true, so an unstarted service
                // reads as healthy; only an existing thread in a state other than Running reads as
                // false.
                return (this.recipeServiceThread == null) || (this.recipeServiceThread.ThreadState == System.Threading.ThreadState.Running);
            }
        }

        /// <summary>
        /// Thread state of the service thread.
        /// </summary>
        public string StatusText 
        {
            get
            {
                // Falls back to Unstarted so the text is never empty or null before a thread
                // exists.
                System.Threading.ThreadState threadState = System.Threading.ThreadState.Unstarted;
                if (this.recipeServiceThread != null)
                    threadState = this.recipeServiceThread.ThreadState;
                return threadState.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the current state of service.
        /// This property is used to get or set what text to show when the ballon notification comes up
        /// </summary>
        public string BalloonMessage
        {
            get { return _balloonMessage; }
            set { _balloonMessage = value; }
        }

        /// <summary>
        /// Gets or sets the current state of the balloon icon.
        /// </summary>
        public ToolTipIcon BalloonIcon
        {
            get { return _balloonIcon; }
            set { _balloonIcon = value; }
        }

        /// <summary>
        ///     Called when the service starts.
        /// </summary>
        public event EventHandler StartingService;
        public virtual void OnStartingService(EventArgs ea)
        {
            // Copying the delegate first means a listener unsubscribing on another thread between
            // the check and the call cannot cause a null invocation.
            EventHandler handler = StartingService;
            if (handler != null)
            {
                handler.Invoke(this, ea);
            }
        }
        
        /// <summary>
        ///     Called when the service stops.
        /// </summary>
        public event EventHandler StoppingService;
        public virtual void OnStoppingService(EventArgs ea)
        {
            // Same local copy as the start event, so an unsubscribe racing this call cannot leave
            // a null handler to invoke.
            EventHandler handler = StoppingService;
            if (handler != null)
            {
                handler.Invoke(this, ea);
            }
        }

        /// <summary>
        ///     RecipeService constructor
        /// </summary>
        public RecipeService()
        {
            _componentHost = new ComponentHost();
            _pluginServices = new PluginServices();

            uaEditorManagerComponent = new LanroTixManagerComponent();
            projectManagerComponent = new UFProjectManagerComponent();
            recipeEditorManagerComponent = new RecipeEditorManagerComponent();
            uriResolverComponent = new UriResolverComponent();

            // Starts empty rather than null so a tray display can show the message before any
            // state has been set.
            _balloonMessage = String.Empty;
        }

        private void OpenRunProject(Uri projectPath)
        {
            // Passes the default execution mode and this service as the owner; the project
            // document is whatever was last assigned to the field, and may still be null.
            recipeEditorManagerComponent.Execute(projectPath, _projectDocument, default(ExecutionMode), this);
        }
    }
}
