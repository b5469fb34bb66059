using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
        /// The sample's recipe copied as Recipes/NAME.UFRecipe (tables of its own), with a group G
        /// holding one value, Speed, when asked; its tables checked as the recipe manager does.
        /// </summary>
        string Copy(string name, bool group = false)
        {
            string text = File.ReadAllText(System.IO.Path.Combine(hmi.Sample.Folder, Path));
            if (group)
            {
                string speed = Regex.Match(text, "<UFDataValueEntity>.*</UFDataValueEntity>", RegexOptions.Singleline).Value
                    .Replace("<Name>Temperature</Name>", "<Name>Speed</Name>").Replace("<NodeId>a0000000", "<NodeId>b0000000");
                text = text.Replace("</DataValues>", "</DataValues><Groups><UFGroupEntity><DataValues>" + speed + "</DataValues><Name>G</Name><NodeId>" + Guid.NewGuid() + "</NodeId></UFGroupEntity></Groups>");
            }
            string path = "Recipes/" + name + ".UFRecipe";
            File.WriteAllText(System.IO.Path.Combine(hmi.Sample.Folder, path), text);
            UFRecipeDocument loaded = UFRecipeDocument.FromFile(System.IO.Path.Combine(hmi.Sample.Folder, path), PlatformComponents.GetProjectDocument());
            loaded.Parent = PlatformComponents.GetProjectDocument();
            using (var executer = new UFRecipeExecuter.UFRecipeExecuter(loaded))
                executer.CheckAndVerifyDatabase(false);
            return path;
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

        /// <summary>
        /// A group shows the chosen recipe's own row, found by its key: a recipe saved with edits
        /// in its main values alone has no group row, so the group's rows are not in the main
        /// table's order.
        /// </summary>
        [Fact]
        public void AGroupShowsTheRowOfTheChosenRecipe()
        {
            Assert.SkipWhen(hmi.Sample.Database == null, "PLATFORM_TEST_MYSQL is not set");
            string path = Copy("Grouped", true);
            string a = "00000000-0000-0000-0000-000000000001", b = "00000000-0000-0000-0000-000000000002";
            Sql("INSERT INTO `Grouped` (`Grouped_ID`, `Grouped`, `Temperature`) VALUES (@a, 'A', 1), (@b, 'B', 2)", ("@a", a), ("@b", b));
            Sql("INSERT INTO `Grouped_G` (`Grouped_ID`, `Speed`) VALUES (@b, 5)", ("@b", b));

            using var recipe = new RecipeData(path, 1000);

            Assert.DoesNotContain(recipe.GetRecipeItems("A").items, item => item.GroupName == "G");
            Assert.Equal(5.0.ToString("0.0"), recipe.GetRecipeItems("B").items.Single(item => item.GroupName == "G").Value);
        }

        /// <summary>A recipe file with no stored recipe, opened with no name, shows no items.</summary>
        [Fact]
        public void ARecipeWithoutRowsShowsNoItems()
        {
            Assert.SkipWhen(hmi.Sample.Database == null, "PLATFORM_TEST_MYSQL is not set");
            using var recipe = new RecipeData(Copy("Empty"), 1000);

            Assert.Empty(recipe.GetRecipeItems(null).items);
        }

        /// <summary>A number stored as null shows as empty text.</summary>
        [Fact]
        public void ANullNumberShowsEmpty()
        {
            Assert.SkipWhen(hmi.Sample.Database == null, "PLATFORM_TEST_MYSQL is not set");
            string path = Copy("Unset");
            Sql("INSERT INTO `Unset` (`Unset_ID`, `Unset`, `Temperature`) VALUES (@id, 'Batch1', NULL)", ("@id", Guid.NewGuid().ToString()));

            using var recipe = new RecipeData(path, 1000);

            Assert.Equal("", recipe.GetRecipeItems("Batch1").items.Single().Value);
        }
    }
}
