using System;
using System.IO;
using System.Runtime.Serialization;
using CommandManager;
using DocumentManager.ComponentService;
using UFRecipeExecutionContext;
using Xunit;

namespace Core.Tests
{
    public class CommandTests
    {
        static System.Xml.Linq.XName XName(string name)
        {
            return System.Xml.Linq.XName.Get(name, "http://zalsabex.com");
        }

        static T RoundTrip<T>(T command)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, command);
                stream.Position = 0;
                // Saved commands are read by their contract name and namespace.
                var root = System.Xml.Linq.XElement.Load(stream);
                Assert.Equal(XName(typeof(T).Name), root.Name);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void ARecipeCommandIsSavedAndReadBack()
        {
            var command = new RecipeCommand { RecipeName = new Uri("Recipes/Mix.UFRecipe", UriKind.Relative), CommandType = RecipeCommandType.Save, Synchronous = true };
            Assert.Equal(10000, command.SyncTimeout);
            RecipeCommand read = RoundTrip(command);
            Assert.Equal(command.RecipeName, read.RecipeName);
            Assert.Equal(RecipeCommandType.Save, read.CommandType);
            Assert.True(read.Synchronous);
            Assert.Equal(10000, read.SyncTimeout);
            Assert.Equal("Recipe", read.Name);
        }

        [Fact]
        public void ASystemCommandIsSavedAndReadBack()
        {
            var command = new SystemCommand { CommandType = SystemCommandType.RunApp, Parameter = "notepad.exe", ExecutionMode = ExecutionMode.Interactive };
            SystemCommand read = RoundTrip(command);
            Assert.Equal(SystemCommandType.RunApp, read.CommandType);
            Assert.Equal("notepad.exe", read.Parameter);
            Assert.Equal(ExecutionMode.Interactive, read.ExecutionMode);
            Assert.Equal("System", read.Name);
        }

        [Fact]
        public void AUserCommandIsSavedAndReadBack()
        {
            UserCommand read = RoundTrip(new UserCommand { CommandType = UserCommandType.ChangePassword });
            Assert.Equal(UserCommandType.ChangePassword, read.CommandType);
            Assert.Equal("User", read.Name);
        }

        [Fact]
        public void ACallMethodCommandIsSavedAndReadBack()
        {
            var command = new CallMethodCommand { InputParameters = new Opc.Ua.VariantCollection { new Opc.Ua.Variant(5), new Opc.Ua.Variant("on") } };
            CallMethodCommand read = RoundTrip(command);
            Assert.Equal(new object[] { 5, "on" }, new[] { read.InputParameters[0].Value, read.InputParameters[1].Value });
            Assert.Null(read.OutputParameters);
        }
    }
}
