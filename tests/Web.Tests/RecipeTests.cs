using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MySqlConnector;
using OPCUAViewModel;
using UFRecipeSettings.Documents;
using UFRecipeSettings.UFRecipeModel;
using UFUAModel;
using WebNExTHMI;
using WebNExTHMI.PlatformComponents;
using Xunit;

namespace Web.Tests
{
    /// <summary>
    /// A recipe file of the project, stored in MariaDB (PLATFORM_TEST_MYSQL, database
    /// web_recipes_test), as a client edits it: a new recipe saved, then read back by name.
    /// </summary>
    [Collection("Hmi")]
    public class RecipeTests : IDisposable
    {
        static readonly string Connection = Environment.GetEnvironmentVariable("PLATFORM_TEST_MYSQL");
        readonly string name = "Web" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string database;
        readonly string path;

        public RecipeTests(HmiFixture hmi)
        {
            Assert.False(string.IsNullOrEmpty(Connection), "PLATFORM_TEST_MYSQL names the test database server");
            database = new MySqlConnectionStringBuilder(Connection) { Database = "web_recipes_test" }.ConnectionString;
            path = "Recipes/" + name + ".UFRecipe";
            OPCUAEntityReference Tag(Guid id) => new OPCUAEntityReference(null, "SampleServer", hmi.Server.Url, null, new Opc.Ua.NodeId(id, hmi.Server.NamespaceIndex), id.ToString(), null, null, true);

            var document = new UFRecipeDocument();
            UFRecipeEntity recipe = document.RecipeEntity;
            recipe.DataProvider = "MySql";
            recipe.ConnectionString = database;
            recipe.MaxLength = 32;
            recipe.DataValues.Add(new UFDataValueEntity { NodeId = Guid.NewGuid(), Name = "Speed", DataType = DataType.Double, DefaultValue = "1.5", DecimalDigits = 2, AllowNull = true, TagType = DataValueTypeEnum.Tag, TagDataValue = Tag(SampleServer.Temperature), TagIODataValue = Tag(SampleServer.Temperature) });
            using (var stream = File.Create(Path.Combine(hmi.Sample.Folder, path)))
                new DataContractSerializer(typeof(UFRecipeDocument)).WriteObject(stream, document);

            // The recipe's tables are checked once, as the recipe manager does when the project
            // starts (the executer's own check and RecipeData's would otherwise race to create them).
            UFRecipeDocument loaded = UFRecipeDocument.FromFile(Path.Combine(hmi.Sample.Folder, path), WebNExTHMI.PlatformComponents.PlatformComponents.GetProjectDocument());
            loaded.Parent = WebNExTHMI.PlatformComponents.PlatformComponents.GetProjectDocument();
            using (var executer = new UFRecipeExecuter.UFRecipeExecuter(loaded))
                executer.CheckAndVerifyDatabase(false);
        }

        public void Dispose()
        {
            using var db = new MySqlConnection(database);
            db.Open();
            new MySqlCommand(string.Format("DROP TABLE IF EXISTS `{0}`", name), db).ExecuteNonQuery();
        }

        /// <summary>
        /// A recipe stored in the database is listed by name and its items read, formatted with
        /// the value's decimal digits. (Saving from the web stops in the executer: its
        /// AcceptUpdateData filters the rows to write with a hidden string, GetResourceString(208).)
        /// </summary>
        [Fact]
        public void StoredRecipeIsListedAndItsItemsRead()
        {
            using (var db = new MySqlConnection(database))
            {
                db.Open();
                var insert = new MySqlCommand(string.Format("INSERT INTO `{0}` (`{0}_ID`, `{0}`, `Speed`) VALUES (@id, @name, @speed)", name), db);
                insert.Parameters.AddWithValue("@id", Guid.NewGuid().ToString());
                insert.Parameters.AddWithValue("@name", "Batch1");
                insert.Parameters.AddWithValue("@speed", 2.5);
                insert.ExecuteNonQuery();
            }

            using var recipe = new RecipeData(path, 1000);

            Assert.Equal(new[] { "Batch1" }, recipe.GetRecipeNames()[Strings.DescriptionRecipeAttrName].Select(token => token.ToString()));
            RecipeItem speed = recipe.GetRecipeItems("Batch1").items.Single();
            Assert.Equal("Speed", speed.Name);
            Assert.Equal(2.5.ToString("0.00"), speed.Value);
            Assert.True(speed.IsDecimal);
        }
    }
}
