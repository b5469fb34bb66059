using System.IO;
using System.Linq;
using MySqlConnector;
using UFRecipeExecuter;
using UFRecipeSettings.Documents;
using Xunit;

namespace Recipes.Tests
{
    [Collection("Recipes")]
    public class DocumentTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ARecipeFileLoadsPlainOrEncrypted(bool encrypted)
        {
            using (var setup = new RecipeSetup(encrypted))
            {
                UFRecipeDocument document = setup.Load();
                Assert.NotNull(document);
                Assert.Equal(Path.GetFileNameWithoutExtension(setup.Path), document.RecipeEntity.RecipeName);
                Assert.Equal(new[] { "Speed", "Temp" }, document.RecipeEntity.GetFlatDataValuesCollection().Select(v => v.Name));
                Assert.Equal("G", document.RecipeEntity.GetFlatDataValuesCollection()[1].UFGroupAss.Name);
                Assert.Equal(setup.Server.Url, document.RecipeEntity.TagRecipeSave.EndpointUrl);
                // A protected project's files are all decrypted, a plain one fails; a file that is
                // not XML is decrypted under any project.
                string other = Path.Combine(setup.Folder, "Other.UFProject");
                File.Copy(setup.ProjectPath, other);
                RecipeSetup.SetProtected(other, !encrypted);
                Assert.Equal(encrypted, UFRecipeDocument.FromFile(setup.Path, RecipeSetup.Open(other)) != null);
            }
        }

        /// <summary>
        /// A recipe without a database of its own is kept in the one its project's server document
        /// names for history (the copy's own on the test MariaDB): the check makes it and its tables.
        /// </summary>
        [Fact]
        public void TheDatabaseIsCheckedAndItsTablesCreated()
        {
            Assert.SkipWhen(RecipeSetup.Connection == null, "PLATFORM_TEST_MYSQL is not set");
            using (var setup = new RecipeSetup(connection: ""))
            using (var executer = new UFRecipeExecuter.UFRecipeExecuter(setup.Load()))
            {
                Assert.Equal(RecipeCheckingStateEnum.NotChecked, executer.CheckState);
                executer.CheckAndVerifyDatabase();
                Assert.Equal(RecipeCheckingStateEnum.Checked, executer.CheckState);
                string recipe = executer.RecipeDocument.RecipeEntity.RecipeName;
                using (var db = new MySqlConnection(setup.Sample.Database))
                {
                    db.Open();
                    var command = new MySqlCommand("SELECT TABLE_NAME, COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME LIKE @p ORDER BY TABLE_NAME, ORDINAL_POSITION", db);
                    command.Parameters.AddWithValue("@p", recipe + "%");
                    var columns = new System.Collections.Generic.List<string>();
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            columns.Add(reader.GetString(0) + "." + reader.GetString(1));
                    Assert.Equal(new[] { recipe + "." + recipe + "_ID", recipe + "." + recipe, recipe + ".CreationDateTime", recipe + ".ActivationDateTime", recipe + ".Speed",
                        recipe + "_G." + recipe + "_ID", recipe + "_G.Temp" }, columns);
                }
            }

            // A database that cannot be reached fails the check, and the check says so.
            using (var setup = new RecipeSetup(connection: "Server=127.0.0.1;Port=1;User ID=x;Database=none;Connection Timeout=2"))
            using (var executer = new UFRecipeExecuter.UFRecipeExecuter(setup.Load()))
            {
                Assert.ThrowsAny<System.Exception>(() => executer.CheckAndVerifyDatabase());
                Assert.Equal(RecipeCheckingStateEnum.FailedDatabaseCheck, executer.CheckState);
            }
        }
    }
}
