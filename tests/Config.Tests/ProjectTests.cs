using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentManager.ComponentService;
using log4net;
using log4net.Appender;
using log4net.Config;
using UFProjectManager;
using UFRecipeEditor.ComponentService;
using UFUserEditor.ComponentService;
using Xunit;

namespace Config.Tests
{
    [Collection("Data sinks")]
    public class ProjectTests : IDisposable
    {
        static readonly MemoryAppender log = new MemoryAppender();

        static ProjectTests()
        {
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Utilities.Logger.Logger).Assembly), log);
        }

        /// <summary>What the recipe manager logged since the last call.</summary>
        static string[] RecipeLog()
        {
            string[] entries = log.GetEvents().Where(e => e.LoggerName == "RecipeErrors" || e.LoggerName == "StateChange").Select(e => e.Level + " " + e.RenderedMessage).ToArray();
            log.Clear();
            return entries;
        }

        readonly RecipeEditorManagerComponent recipes = new RecipeEditorManagerComponent();
        readonly UFUserEditorManagerComponent users = new UFUserEditorManagerComponent();
        readonly SampleProject sample;

        public ProjectTests()
        {
            sample = new SampleProject(users, recipes);
            RecipeLog();
        }

        public void Dispose()
        {
            sample.Dispose();
        }

        UFProjectDocument Child => (UFProjectDocument)sample.Manager.GetDocument(new Uri(Path.Combine(sample.Folder, "Child", "Child.UFProject")));

        [Fact]
        public void ExecuteRunsTheManagersTheStartupLogicsAndTheChildrenThenTerminateStopsThem()
        {
            sample.Manager.Execute(sample.ProjectUri, null, ExecutionMode.Interactive, null);

            Assert.True(sample.Project.ProjectStatus.Running);
            Assert.False(sample.Project.ProjectStatus.Starting);
            Assert.True(Child.ProjectStatus.Running);
            Assert.NotNull(users.GetDocument(new Uri(sample.Folder)));
            // The recipe manager is handed the project's folder (no recipe there), the recipe of
            // the startup logic, whose licence check refuses it (no executer runs it), then the
            // child's folder.
            Assert.Equal(new[] {
                $"ERROR The recipe {Path.GetFileName(sample.Folder)} was not found.",
                "WARN No licence for the recipe editor: recipes are not run.",
                "ERROR The recipe Child was not found." }, RecipeLog());
            Assert.Equal(2, sample.Manager.GetActiveProjects().Count());
            Assert.Equal(Path.Combine(sample.Folder, "Screens", "Main.xaml"), sample.Manager.GetStartupScreen(sample.ProjectUri.LocalPath).LocalPath);

            sample.Manager.Terminate(sample.ProjectUri, null);

            Assert.False(sample.Project.ProjectStatus.Running);
            Assert.False(sample.Project.ProjectStatus.Terminating);
            Assert.False(Child.ProjectStatus.Running);
            Assert.Null(users.GetDocument(new Uri(sample.Folder)));
            // The recipe manager's Terminate finds no executer to stop.
            Assert.Empty(RecipeLog());
        }

        [Fact]
        public void InDesignModeOnlyAStartableChildRuns()
        {
            sample.Manager.Execute(sample.ProjectUri, null, ExecutionMode.Design, null);

            Assert.True(sample.Project.ProjectStatus.Running);
            Assert.Null(users.GetDocument(new Uri(sample.Folder)));
            Assert.Equal(new[] { "ERROR The recipe Child was not found." }, RecipeLog());
        }

        [Fact]
        public void ProjectResolvesPathsAgainstItsFolder()
        {
            Uri absolute = sample.Project.MakeAbosoluteUri(new Uri("Screens\\Main.xaml", UriKind.Relative));
            Assert.Equal(Path.Combine(sample.Folder, "Screens", "Main.xaml"), absolute.LocalPath);
            Assert.Equal("Screens/Main.xaml", sample.Project.MakeRelativeUri(absolute).OriginalString.Replace('\\', '/'));
            Assert.Same(sample.Project, sample.Project.UpdateParentFromUri(new Uri("Screens/Main.xaml", UriKind.Relative)));
        }
    }
}
