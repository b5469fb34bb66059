using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DocumentManager.ComponentService;
using log4net.Appender;
using log4net.Config;
using UFRecipeEditor.ComponentService;
using UFRecipeExecuter;
using UFRecipeExecutionContext;
using Xunit;

namespace Recipes.Tests
{
    /// <summary>The recipe manager (UFRecipeEditor) behind its licence check, and the recipe service (RecipeService.Core).</summary>
    [Collection("Recipes")]
    public class ServiceTests
    {
        static readonly MemoryAppender log = new MemoryAppender();

        static ServiceTests()
        {
            BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Utilities.Logger.Logger).Assembly), log);
        }

        /// <summary>The recipe service's log since the last call.</summary>
        static string[] ServiceLog()
        {
            string[] messages = log.GetEvents().Where(e => e.LoggerName == "Service").Select(e => e.RenderedMessage).ToArray();
            log.Clear();
            return messages;
        }

        [Fact]
        public void TheManagerRunsNoRecipeUnlicensedAndShowsABalloonWhenARecipeEntersOrLeavesAnError()
        {
            Assert.SkipWhen(RecipeSetup.Connection == null, "PLATFORM_TEST_MYSQL is not set");
            using (var setup = new RecipeSetup(connection: ""))
            {
                var manager = (RecipeEditorManagerComponent)setup.Project.GetService(typeof(RecipeEditorManagerComponent));
                var balloons = new List<BalloonEventArgs>();
                manager.BalloonEvent += (sender, e) => balloons.Add(e);

                // The licence refuses the recipe editor: the recipe is loaded, no executer runs it.
                manager.Execute(new Uri(setup.Path), setup.Project, ExecutionMode.Interactive, new RecipeExecutionContext { CommandType = RecipeCommandType.Show, Index = "A" });
                Assert.Empty((IDictionary)typeof(RecipeEditorManagerComponent).GetField("executers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager));

                // Behind the check, the manager follows an executer's states.
                using (var executer = new UFRecipeExecuter.UFRecipeExecuter(setup.Load()))
                {
                    executer.StateChanged += (EventHandler<StateChangedArgs>)Delegate.CreateDelegate(typeof(EventHandler<StateChangedArgs>), manager, "OnExecuterStateChanged");
                    // An export without a file fails. A delete starts, which leaves that error, and,
                    // the recipe having no database of its own, reads the server document's historian
                    // database (the copy's), which no check of the recipe has made yet: it fails.
                    executer.Execute(executer.RecipeDocument, ExecutionMode.EquipmentExecute, new RecipeExecutionContext { CommandType = RecipeCommandType.ExportValues, Index = "A" });
                    executer.Execute(executer.RecipeDocument, ExecutionMode.EquipmentExecute, new RecipeExecutionContext { CommandType = RecipeCommandType.DeleteValues, Index = "A", IsSynchro = true, Timeout = 5000 });
                }
                Assert.Equal(new[] { ToolTipIcon.Error, ToolTipIcon.Info, ToolTipIcon.Error }, balloons.Select(b => b.Icon).ToArray());
                Assert.Contains(Path.GetFileNameWithoutExtension(setup.Path), balloons[0].Message);
                Assert.Contains(RecipeExecutionStateEnum.ErrorOnDeletingValues.ToString(), balloons[2].Message);
            }
        }

        [Fact]
        public void TheServiceStartsOnAProjectAndStops()
        {
            using (var setup = new RecipeSetup())
            {
                string project = Path.Combine(setup.Folder, "Recipes.UFProject");
                File.WriteAllText(project, "<UFProject xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://vendor.example\"><id>" + Guid.NewGuid() +
                    "</id><startupLogics><StartupLogic><ExecuteAsService>true</ExecuteAsService><ExecutionMode>Interactive</ExecutionMode><Uri>" + Path.GetFileName(setup.Path) +
                    "</Uri></StartupLogic></startupLogics></UFProject>");
                var service = new RecipeService.Core.RecipeService();
                int starting = 0, stopping = 0;
                service.StartingService += (sender, e) => starting++;
                service.StoppingService += (sender, e) => stopping++;

                service.StartService(new string[0]);
                Assert.False(service.IsStarted);
                Assert.DoesNotContain(ServiceLog(), m => m.StartsWith("Service started"));

                // Its recipe goes to the recipe manager, whose licence check refuses it.
                service.StartService(new[] { project });
                Assert.True(service.IsStarted);
                Assert.Contains(ServiceLog(), m => m.StartsWith("Service started ("));
                service.StopService();
                Assert.False(service.IsStarted);
                Assert.Equal(1, starting);
                Assert.Equal(1, stopping);
            }
        }

        /// <summary>A project that does not exist: the start fails, and no start is logged.</summary>
        [Fact]
        public void TheServiceLogsNoStartForAProjectThatDoesNotExist()
        {
            var service = new RecipeService.Core.RecipeService();
            ServiceLog();

            service.StartService(new[] { Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Nowhere.UFProject") });

            string[] messages = ServiceLog();
            Assert.False(service.IsStarted);
            Assert.Contains(messages, m => m.Contains("Cannot open"));
            Assert.DoesNotContain(messages, m => m.StartsWith("Service started"));
        }
    }
}
