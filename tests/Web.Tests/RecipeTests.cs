using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MySqlConnector;
using UFRecipeSettings.Documents;
using WebNExTHMI;
using WebNExTHMI.PlatformComponents;
using Xunit;
using Platform.Tests;

namespace Web.Tests
{
    /// <summary>
    /// The sample's recipe (Recipes/Recipe1.UFRecipe: Temperature, on the sample server's tag), its
    /// values stored in the sample's MariaDB database (the copy's own on PLATFORM_TEST_MYSQL), as a
    /// client reads and writes it through the hub (CoreHub's RecipeData).
    /// </summary>
    [Collection("Hmi")]
    public class RecipeTests
    {
        const string Path = "Recipes/Recipe1.UFRecipe";
        readonly HmiFixture hmi;

        public RecipeTests(HmiFixture hmi)
        {
            this.hmi = hmi;
        }

        object Sql(string sql, params (string Name, object Value)[] parameters)
        {
            using var db = new MySqlConnection(hmi.Sample.Database);
            db.Open();
            var command = new MySqlCommand(sql, db);
            foreach (var parameter in parameters)
                command.Parameters.AddWithValue(parameter.Name, parameter.Value);
            return command.ExecuteScalar();
        }

        /// <summary>
        /// A recipe stored in the database is listed by name and its items read, formatted with the
        /// value's decimal digits; written to the machine, its value reaches the tag and its
        /// activation time the database. (Saving from the web stops in the executer: its
        /// AcceptUpdateData filters the rows to write with a hidden string, GetResourceString(208).)
        /// </summary>
        [Fact]
        public void SampleRecipeIsReadFromItsDatabaseAndWrittenToTheMachine()
        {
            Assert.SkipWhen(hmi.Sample.Database == null, "PLATFORM_TEST_MYSQL is not set");
            // The recipe's tables are checked once, as the recipe manager does when the project
            // starts (the executer's own check and RecipeData's would otherwise race to create them).
            UFRecipeDocument loaded = UFRecipeDocument.FromFile(System.IO.Path.Combine(hmi.Sample.Folder, Path), PlatformComponents.GetProjectDocument());
            loaded.Parent = PlatformComponents.GetProjectDocument();
            using (var executer = new UFRecipeExecuter.UFRecipeExecuter(loaded))
                executer.CheckAndVerifyDatabase(false);
            string id = Guid.NewGuid().ToString();
            Sql("INSERT INTO `Recipe1` (`Recipe1_ID`, `Recipe1`, `Temperature`) VALUES (@id, @name, @value)", ("@id", id), ("@name", "Batch1"), ("@value", 42.5));
            hmi.Server[SampleServer.Temperature] = 21.5;

            using var recipe = new RecipeData(Path, 1000);

            Assert.Equal(new[] { "Batch1" }, recipe.GetRecipeNames()[Strings.DescriptionRecipeAttrName].Select(token => token.ToString()));
            RecipeItem temperature = recipe.GetRecipeItems("Batch1").items.Single();
            Assert.Equal("Temperature", temperature.Name);
            Assert.Equal(42.5.ToString("0.0"), temperature.Value);

            // RecipeData prepares its helpers without waiting: the connection to the server opens
            // and monitors the tag on OPCUAViewModel's idle work, and until the tag's monitored item is on the
            // recipe value's reference the write helper refuses (as a page opened just before).
            OPCUAViewModel.OPCUAEntityReference tag = recipe.RecipeDocument.RecipeEntity.GetFlatDataValuesCollection().Single().TagIODataValue;
            Assert.True(TestSupport.WaitFor(() => tag.MonitoredItemViewModel != null));
            recipe.RecipeDeviceSave(new Dictionary<string, object>(), id, "new_");
            Assert.True(TestSupport.WaitFor(() => Equals(hmi.Server[SampleServer.Temperature], 42.5)));
            Assert.IsType<DateTime>(Sql("SELECT `ActivationDateTime` FROM `Recipe1` WHERE `Recipe1_ID` = @id", ("@id", id)));
        }
    }
}
