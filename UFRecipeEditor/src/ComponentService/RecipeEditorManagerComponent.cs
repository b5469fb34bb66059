/*
 * Runs recipe documents as executable resources for a document host. Execute resolves the URI
 * against the root parent document, reuses an executer already filed under that root or loads the
 * recipe file, and checks the recipe licence. It then creates or reuses a UFRecipeExecuter, files
 * it both by document and under the root, and starts it. Terminate undoes this, either for every
 * executer under a root when the URI is null or for one path once its replace-execution count
 * falls to zero. Executer state changes become balloon notifications when the error bits are
 * entered or left, and every change is written to the state log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UFInterfaces;
using UFInterfaces.CoreHostComponents;
using DocumentManager.ComponentService;
using DocumentManager.ComponentService.Helpers;
using System.IO;
using Utilities;
using ViewModelLib;
using log4net;
using Utilities.Logger;
using MSZ;
using System.Reflection;
using UFRecipeSettings.Documents;
using UFRecipeExecuter;
using System.Windows.Forms;

namespace UFRecipeEditor.ComponentService
{
    public class RecipeEditorManagerComponent : ComponentBase<IRecipeEditorManager>, IRecipeEditorManager, IUFInterfaceBase, IDocumentManager, IDisposable
    {
        private readonly object syncRoot = new object();

        /// <summary>
        /// Path lookup read by GetDocument; keys compare case-insensitively, so paths that differ
        /// only in letter case find the same entry.
        /// </summary>
        private readonly Dictionary<string, UFRecipeDocument> documents = new Dictionary<string, UFRecipeDocument>(
            StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<UFRecipeDocument, string> documentNames = new Dictionary<UFRecipeDocument, string>();
        readonly Dictionary<string, string> pathNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// One executer per recipe document instance, so repeated Execute calls for the same
        /// document reuse its executer instead of creating another.
        /// </summary>
        private readonly Dictionary<UFRecipeDocument, UFRecipeExecuter.UFRecipeExecuter> executers = new Dictionary<UFRecipeDocument, UFRecipeExecuter.UFRecipeExecuter>();
        /// <summary>
        /// Executers grouped by the root document of the caller; Execute searches this group by
        /// path before touching the file, and a null-URI Terminate disposes the whole group.
        /// </summary>
        private readonly Dictionary<IDocument, List<UFRecipeExecuter.UFRecipeExecuter>> parentExecuters = new Dictionary<IDocument, List<UFRecipeExecuter.UFRecipeExecuter>>();
        /// <summary>
        /// Counts ReplaceExecution calls per path string with the default, case-sensitive comparer;
        /// Terminate decrements it and tears the executer down only when it reaches zero.
        /// </summary>
        private readonly Dictionary<string, int> executionCounts = new Dictionary<string, int>();

        /// <summary>
        /// Log for non standard application messages.
        /// </summary>
        private static readonly ILog log = Logger.GetDestinationLog(LoggerDestination.RecipeErrors);

        /// <summary>
        /// Log for state change messages.
        /// </summary>
        private static readonly ILog stateLog = Logger.GetDestinationLog(LoggerDestination.StateChange);

        private EventHandler<BalloonEventArgs> balloonEvent;

        #region IUFInterfaceBase

        void IUFInterfaceBase.Initialize()
        {
        }

        /// <summary>
        /// Subscribe and unsubscribe without a lock: each accessor builds a new delegate from the
        /// value it read and retries until CompareExchange confirms no other thread replaced the
        /// field in between.
        /// </summary>
        public event EventHandler<BalloonEventArgs> BalloonEvent
        {
            add
            {
                EventHandler<BalloonEventArgs> eventHandler = balloonEvent;
                EventHandler<BalloonEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<BalloonEventArgs> value2 = (EventHandler<BalloonEventArgs>)Delegate.Combine(eventHandler2, value);
                    // CompareExchange returns the field's previous value, so a mismatch with
                    // eventHandler2 means another thread changed the field and the loop rebuilds
                    // from that newer value.
                    eventHandler = Interlocked.CompareExchange(ref balloonEvent, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<BalloonEventArgs> eventHandler = balloonEvent;
                EventHandler<BalloonEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<BalloonEventArgs> value2 = (EventHandler<BalloonEventArgs>)Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange(ref balloonEvent, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        public void OnBalloonEvent(string message, ToolTipIcon icon)
        {
            // Copying the field first keeps a handler removed between the null check and the call
            // from causing a null reference.
            EventHandler<BalloonEventArgs> handler = balloonEvent;
            if (handler != null)
            {
                handler(this, new BalloonEventArgs
                {
                    Message = message,
                    Icon = icon
                });
            }
        }

        /// <summary>
        /// Only the Error bits of the states are compared. For example, an old state with no Error
        /// bit and a new state with one raises an error balloon. If both states have Error bits
        /// set, no balloon is raised and only the log line is written.
        /// </summary>
        private void OnExecuterStateChanged(object sender, StateChangedArgs args)
        {
            RecipeExecutionStateEnum oldErrorState = args.oldState & RecipeExecutionStateEnum.Error;
            RecipeExecutionStateEnum newErrorState = args.newState & RecipeExecutionStateEnum.Error;
            if (oldErrorState == 0 && newErrorState != 0)
            {
                string message = string.Format(Properties.Resources.RecipeErrorStateEntered, args.recipeName, newErrorState);
                OnBalloonEvent(message, ToolTipIcon.Error);
            }
            else if (oldErrorState != 0 && newErrorState == 0)
            {
                string message2 = string.Format(Properties.Resources.RecipeErrorStateExited, args.recipeName, oldErrorState);
                OnBalloonEvent(message2, ToolTipIcon.Info);
            }
            stateLog.Info(string.Format(Properties.Resources.RecipeChangeStateEventLog, args.recipeName, args.oldState, args.newState));
        }


        #endregion

        #region IDocumentManager

        #region Private Methods
        private string GetDocumentName(Uri uri) => Path.GetFileNameWithoutExtension(uri.GetPathString());
        private string GetFileName(string path) => Path.GetFileNameWithoutExtension(path);
        #endregion

        public void Execute(Uri uri, IDocument parent, ExecutionMode mode, object Context)
        {
            // The root is resolved before the null check, and every later lookup in
            // parentExecuters is keyed by this root rather than by the direct parent.
            IDocument rootDocument = DocumentHelper.GetRootParent(parent, false);
            if (uri == null)
                return;

            // Relative URIs are made absolute against the root so the same recipe reached from
            // different places yields one path string.
            uri = rootDocument.MakeAbosoluteUri(uri);
            IDocument updatedParent = parent.UpdateParentFromUri(uri);
            UFRecipeDocument recipeDocument = null;
            UFRecipeExecuter.UFRecipeExecuter existingExecuter = null;
            if (parentExecuters.ContainsKey(rootDocument))
            {
                // Matching is an exact, case-sensitive string comparison of FullPath with the path
                // string, and only the first match is used.
                List<UFRecipeExecuter.UFRecipeExecuter> source = parentExecuters[rootDocument].Where(x => x.RecipeDocument.FullPath == uri.GetPathString()).ToList();
                if (source.Count > 0)
                    existingExecuter = source[0];
            }

            if (existingExecuter != null)
            {
                recipeDocument = existingExecuter.RecipeDocument;
            }
            else
            {
                // A missing file is logged under the state log and nothing is registered or
                // executed.
                if (UFRecipeDocument.ExistFile(uri.GetPathString()) == false)
                {
                    stateLog.ErrorFormat(Properties.Resources.DocNotFound, GetDocumentName(uri));
                    return;
                }
                recipeDocument = UFRecipeDocument.FromFile(uri.GetPathString(), updatedParent);
                if (recipeDocument == null)
                    return;
                // The document is loaded with the updated parent but then re-parented to the root,
                // the same key under which its executer is filed below.
                recipeDocument.Parent = rootDocument;
            }

            // The licence check comes after loading, so without a licence a freshly loaded
            // document is simply dropped, since nothing has been registered yet.
            if (MSZView.GetModules(ExternalSingletons.MSZ_LicenceRecipeEditor, null) == false)
            {
                log.Warn(Properties.Resources.NoRecipeLicense);
                return;
            }

            UFRecipeExecuter.UFRecipeExecuter recipeExecuter;
            if (executers.TryGetValue(recipeDocument, out recipeExecuter) == false)
            {
                recipeExecuter = new UFRecipeExecuter.UFRecipeExecuter(recipeDocument);
                // Subscribing before Initialize lets any state change raised during initialization
                // reach OnExecuterStateChanged too.
                recipeExecuter.StateChanged += OnExecuterStateChanged;
                recipeExecuter.Initialize();
                executers.Add(recipeDocument, recipeExecuter);
            }

            if (parentExecuters.ContainsKey(rootDocument) == false)
                parentExecuters.Add(rootDocument, new List<UFRecipeExecuter.UFRecipeExecuter>());
            if (parentExecuters[rootDocument].Contains(recipeExecuter) == false)
                parentExecuters[rootDocument].Add(recipeExecuter);
            // Only ReplaceExecution is counted. For example, two such calls for one path give a
            // count of 2, so the first Terminate leaves 1 and returns and the second removes the
            // entry and disposes the executer.
            if (mode == ExecutionMode.ReplaceExecution)
            {
                string text = uri.GetPathString();
                if (executionCounts.ContainsKey(text) == false)
                    executionCounts.Add(text, 0);
                int num = executionCounts[text];
                executionCounts[text] = num + 1;
            }
            // The executer gets the updated parent, not the root used for bookkeeping.
            recipeExecuter.Execute(updatedParent, mode, Context);
        }

        public void PreTerminate(Uri uri, IDocument parent)
        {
        }

        public void Terminate(Uri uri, IDocument parent)
        {
            IDocument rootDocument = DocumentHelper.GetRootParent(parent, false);
            // With no URI, everything filed under this root is torn down regardless of counts.
            if (uri == null)
            {
                if (parentExecuters.ContainsKey(rootDocument))
                {
                    parentExecuters[rootDocument].ForEach(executer =>
                    {
                        executer.StateChanged -= OnExecuterStateChanged;
                        executer.Dispose();
                        // Executers are keyed by document, so finding an executer's document takes
                        // a linear scan of the values.
                        List<UFRecipeDocument> executerDocuments = executers.Where(pair => pair.Value == executer).Select(pair => pair.Key).ToList();
                        if (executerDocuments.Count > 0)
                        {
                            executers.Remove(executerDocuments[0]);
                            ((ViewModelBase)executerDocuments[0]).Dispose();
                        }
                    });
                    parentExecuters.Remove(rootDocument);
                }
                // The counts of all paths are cleared, not only those under this root, and the
                // checked-recipes state is reset with no argument.
                executionCounts.Clear();
                UFRecipeExecuter.UFRecipeExecuter.ClearCheckedRecipes();
                return;
            }

            uri = rootDocument.MakeAbosoluteUri(uri);
            parent = parent.UpdateParentFromUri(uri);
            int num = 0;
            string pathString = uri.GetPathString();
            if (executionCounts.ContainsKey(pathString))
            {
                // An existing count is decremented and stored while it stays above 0, and removed
                // once it reaches 0. If no count was ever recorded, num stays 0 and the executer is
                // torn down on the first call.
                num = executionCounts[pathString] - 1;
                if (num > 0)
                    executionCounts[pathString] = num;
                else
                    executionCounts.Remove(pathString);
            }
            // A count still above zero means other ReplaceExecution calls remain outstanding, so
            // the executer stays alive.
            if (num != 0)
                return;

            if (parentExecuters.ContainsKey(rootDocument) == false)
                return;
            List<UFRecipeExecuter.UFRecipeExecuter> matchingExecuters = parentExecuters[rootDocument].Where(x => x.RecipeDocument.FullPath == uri.GetPathString()).ToList();
            if (matchingExecuters.Count <= 0)
                return;
            // Unhook before Dispose so the disposed executer can no longer raise balloons or log
            // entries through this component.
            matchingExecuters[0].StateChanged -= OnExecuterStateChanged;
            matchingExecuters[0].Dispose();
            parentExecuters[rootDocument].Remove(matchingExecuters[0]);
            List<UFRecipeDocument> recipeDocuments = executers.Where(pair => pair.Value == matchingExecuters[0]).Select(pair => pair.Key).ToList();
            if (recipeDocuments.Count > 0)
            {
                executers.Remove(recipeDocuments[0]);
                ((ViewModelBase)recipeDocuments[0]).Dispose();
                // Unlike the null-URI branch, only the checked-recipes state of this one document
                // is cleared.
                UFRecipeExecuter.UFRecipeExecuter.ClearCheckedRecipes(recipeDocuments[0]);
            }
        }

        public IDocument GetDocument(Uri uri)
        {
            // Returns null for an unknown path instead of throwing.
            if (documents.ContainsKey(uri.GetPathString()))
                return documents[uri.GetPathString()];

            return null;
        }

        public IDocument GetChildDocument(Uri uri)
        {
            return null;
        }

        public string TypeTitle => Properties.Resources.TypeTitle;

        public string TypeLabel
        {
            get
            {
                return Properties.Settings.Default.TypeLabel;
            }
        }

        /// <summary>
        /// The scheme is the file name of the assembly holding this component, without extension.
        /// </summary>
        public string TypeScheme => Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);

        public string FileType => Properties.Settings.Default.DefaultFileExt;

        public string FileName => string.Empty;

        public string[] SaveAsFileExtensions
        {
            get
            {
                // An empty or whitespace setting yields null rather than an empty array; otherwise
                // the extensions are lower-cased and split on semicolons.
                if (string.IsNullOrWhiteSpace(Properties.Settings.Default.SaveAsFileExtensions))
                    return null;
                return
                    Properties.Settings.Default.SaveAsFileExtensions.ToLower()
                        .Split(';');
            }
        }

        public bool isMultipleResource
        {
            get
            {
                return true;
            }
        }

        public bool IsStartupControllerAware
        {
            get { return false; }
        }

        public Type DocumentType => typeof(UFRecipeDocument);
        #endregion

        /// <summary>
        /// Each executer is unhooked and disposed as in Terminate before the maps are emptied.
        /// </summary>
        void IDisposable.Dispose()
        {
            documents.Clear();
            documentNames.Clear();
            foreach (UFRecipeExecuter.UFRecipeExecuter current in executers.Values)
            {
                current.StateChanged -= OnExecuterStateChanged;
                current.Dispose();
            }
            executers.Clear();
            parentExecuters.Clear();
        }
    }
}
