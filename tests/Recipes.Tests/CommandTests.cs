using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentManager.ComponentService;
using OPCUAViewModel;
using UFRecipeExecuter;
using UFRecipeExecutionContext;
using UFRecipeSettings.Helpers;
using UFRecipeSettings.UFRecipeModel;
using Xunit;
using static Platform.Tests.TestSupport;
using static Recipes.Tests.RecipeServer;

namespace Recipes.Tests
{
    /// <summary>Recipe values between the server's tags and MariaDB, through the executer's commands.</summary>
    [Collection("Recipes")]
    public class CommandTests
    {
        static void Run(UFRecipeExecuter.UFRecipeExecuter executer, RecipeCommandType command, string index, bool sync, string file = null)
        {
            executer.Execute(executer.RecipeDocument, ExecutionMode.EquipmentExecute,
                new RecipeExecutionContext { CommandType = command, Index = index, IsSynchro = sync, Timeout = 10000, FilePathName = file });
        }

        /// <summary>"Speed;Temp;activated" as stored for the recipe of that name, or null.</summary>
        static string Stored(UFRecipeExecuter.UFRecipeExecuter executer, string index)
        {
            UFRecipeEntity recipe = executer.RecipeDocument.RecipeEntity;
            using (DataSet data = executer.CreateDataSet(true))
            {
                DataRow row = data.Tables[recipe.TableName()].Select(string.Format("{0} = '{1}'", recipe.ColumnName(), index)).FirstOrDefault();
                DataRow group = row == null ? null : data.Tables[recipe.Groups[0].TableName()].Rows.Find(row[recipe.PrimaryKeyName()]);
                return row == null ? null : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0};{1};{2}", row["Speed"], group?["Temp"], !row.IsNull("ActivationDateTime"));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SaveShowWriteAndReadMoveTheValuesBetweenTagsAndDatabase(bool sync)
        {
            Assert.SkipWhen(RecipeSetup.Connection == null, "PLATFORM_TEST_MYSQL is not set");
            var states = new ConcurrentQueue<StateChangedArgs>();
            using (var setup = new RecipeSetup())
            using (var executer = setup.Start(states))
            {
                RecipeServer server = setup.Server;
                Assert.True(WaitFor(() => executer.CheckState == RecipeCheckingStateEnum.Checked));

                // Save: the value tags' values become the stored recipe A (the list tag names it).
                server["Speed"] = 12.5;
                server["Temp"] = 7;
                Run(executer, RecipeCommandType.SaveValues, "A", sync);
                Assert.True(WaitFor(() => Stored(executer, "A") == "12.5;7;False"));
                Assert.True(WaitFor(() => (string)server["List"] == "A"));

                // Show: the stored values go back to the value tags.
                server["Speed"] = 0d;
                server["Temp"] = 0;
                Run(executer, RecipeCommandType.ShowValues, "A", sync);
                Assert.True(WaitFor(() => Equals(server["Speed"], 12.5) && Equals(server["Temp"], 7)));

                // Write: the stored values go to the field tags; the recipe is activated.
                Run(executer, RecipeCommandType.Write, "A", sync);
                Assert.True(WaitFor(() => Equals(server["SpeedIO"], 12.5) && Equals(server["TempIO"], 7)));
                Assert.True(WaitFor(() => Stored(executer, "A") == "12.5;7;True"));

                // Read: the field tags' values (as the client holds them) come to the value tags.
                UFDataValueEntity[] values = executer.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().ToArray();
                using (new UseOPCUAEntityReference(server.Application, values[0].TagIODataValue, executer.RecipeDocument.RecipeEntity))
                using (new UseOPCUAEntityReference(server.Application, values[1].TagIODataValue, executer.RecipeDocument.RecipeEntity))
                {
                    server["SpeedIO"] = 3.5;
                    server["TempIO"] = 9;
                    Assert.True(WaitFor(() => values.All(v => v.TagIODataValue.MonitoredItemViewModel?.Value == (v.Name == "Speed" ? "3.5" : "9"))));
                    Run(executer, RecipeCommandType.ReadValues, "A", sync);
                    Assert.True(WaitFor(() => Equals(server["Speed"], 3.5) && Equals(server["Temp"], 9)));
                }

                // Each command told StateChanged, and the state tag, how it ended.
                foreach (RecipeExecutionStateEnum done in new[] { RecipeExecutionStateEnum.SuccessfullSaveValues, RecipeExecutionStateEnum.SuccessfullLoadingValues,
                    RecipeExecutionStateEnum.SuccessfullWriteValues, RecipeExecutionStateEnum.SuccessfullReadValues })
                    Assert.True(WaitFor(() => states.Any(s => (s.newState & done) != 0)), done.ToString());
                Assert.True(WaitFor(() => ((RecipeExecutionStateEnum)(int)server["State"] & RecipeExecutionStateEnum.SuccessfullReadValues) != 0));
            }
        }

        [Fact]
        public void ARecipeIsExportedToCsvAndImportedBackToTheTags()
        {
            Assert.SkipWhen(RecipeSetup.Connection == null, "PLATFORM_TEST_MYSQL is not set");
            using (var setup = new RecipeSetup())
            using (var executer = setup.Start())
            {
                RecipeServer server = setup.Server;
                string file = Path.Combine(setup.Folder, "export.csv");
                string recipe = executer.RecipeDocument.RecipeEntity.RecipeName;
                Assert.True(WaitFor(() => executer.CheckState == RecipeCheckingStateEnum.Checked));
                server["Speed"] = 2.25;
                server["Temp"] = 4;
                Run(executer, RecipeCommandType.SaveValues, "B", true);
                Assert.True(WaitFor(() => Stored(executer, "B") == "2.25;4;False"));

                Run(executer, RecipeCommandType.ExportValues, "B", true, file);
                Assert.Equal(new[] { "[UFRecipeExport]", "[UFRecipe:" + recipe + "]", "[UFRecipeExport]",
                    "", "[UFGroup:" + recipe + "]", "", "Speed", "2.25", "", "[UFGroup:" + recipe + "_G]", "", "Temp", "4", "", "[UFRecipeExport]" }, File.ReadAllLines(file));

                // The file's values (edited) go to the value tags.
                File.WriteAllText(file, File.ReadAllText(file).Replace("2.25", "6.5").Replace("\n4\n", "\n11\n"));
                Run(executer, RecipeCommandType.ImportValues, "B", true, file);
                Assert.True(WaitFor(() => Equals(server["Speed"], 6.5) && Equals(server["Temp"], 11)));

                // A file of another recipe is refused.
                File.WriteAllText(file, File.ReadAllText(file).Replace("[UFRecipe:", "[UFRecipe:Other"));
                Run(executer, RecipeCommandType.ImportValues, "B", true, file);
                Assert.True(WaitFor(() => State(server).HasFlag(RecipeExecutionStateEnum.ErrorOnImportingValues)));
            }
        }

        [Fact]
        public void ARecipeNamedWithAQuoteIsSavedAndShown()
        {
            Assert.SkipWhen(RecipeSetup.Connection == null, "PLATFORM_TEST_MYSQL is not set");
            var states = new ConcurrentQueue<StateChangedArgs>();
            using (var setup = new RecipeSetup())
            using (var executer = setup.Start(states))
            {
                RecipeServer server = setup.Server;
                Assert.True(WaitFor(() => executer.CheckState == RecipeCheckingStateEnum.Checked));
                server["Speed"] = 4.5;
                server["Temp"] = 6;
                Run(executer, RecipeCommandType.SaveValues, "Mix'A", true);
                Assert.True(WaitFor(() => states.Any(s => (s.newState & RecipeExecutionStateEnum.SuccessfullSaveValues) != 0)));

                server["Speed"] = 0d;
                server["Temp"] = 0;
                Run(executer, RecipeCommandType.ShowValues, "Mix'A", true);
                Assert.True(WaitFor(() => Equals(server["Speed"], 4.5) && Equals(server["Temp"], 6)));
            }
        }

        static RecipeExecutionStateEnum State(RecipeServer server) => (RecipeExecutionStateEnum)(int)server["State"];

        [Fact]
        public void TheCommandTagsRunTheSameCommands()
        {
            Assert.SkipWhen(RecipeSetup.Connection == null, "PLATFORM_TEST_MYSQL is not set");
            using (var setup = new RecipeSetup())
            using (var executer = setup.Start())
            // A screen shows the value tags, so the client holds their values.
            using (new UseOPCUAEntityReference(setup.Server.Application, setup.Server.Reference("Speed"), executer.RecipeDocument.RecipeEntity))
            using (new UseOPCUAEntityReference(setup.Server.Application, setup.Server.Reference("Temp"), executer.RecipeDocument.RecipeEntity))
            {
                RecipeServer server = setup.Server;
                Assert.True(WaitFor(() => executer.CheckState == RecipeCheckingStateEnum.Checked));
                // Selecting a recipe that is not stored shows its defaults.
                server["Index"] = "C";
                Assert.True(WaitFor(() => Equals(server["Speed"], 1.5) && Equals(server["Temp"], 20)));
                Assert.True(WaitFor(() => State(server).HasFlag(RecipeExecutionStateEnum.NotFoundOnLoadingValues)));

                server["Speed"] = 8.5;
                server["Temp"] = 3;
                Thread.Sleep(500);
                server["Save"] = 1;
                Assert.True(WaitFor(() => Stored(executer, "C") == "8.5;3;False"));
                Assert.True(WaitFor(() => Equals(server["Save"], 0)));

                server["Speed"] = 0d;
                server["Load"] = 1;
                Assert.True(WaitFor(() => Equals(server["Speed"], 8.5) && Equals(server["Load"], 0)));

                server["Write"] = 1;
                Assert.True(WaitFor(() => Equals(server["SpeedIO"], 8.5) && Equals(server["Write"], 0)));

                // Delete reaches its row filter by key, a hidden text (208) here: the row stays.
                server["Delete"] = 1;
                Assert.True(WaitFor(() => State(server).HasFlag(RecipeExecutionStateEnum.ErrorOnDeletingValues) && Equals(server["Delete"], 0)));
                Assert.Equal("8.5;3;True", Stored(executer, "C"));
            }
        }
    }
}
