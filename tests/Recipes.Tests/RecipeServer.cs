using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
using System.Text.RegularExpressions;
using MySqlConnector;
using Opc.Ua;
using Opc.Ua.Server;
using OPCUAViewModel;
using UFRecipeExecuter;
using UFRecipeSettings.Documents;
using UFRecipeSettings.UFRecipeModel;
using UFInterfaces.CoreHostComponents;
using UFProjectManager;
using UFProjectManager.ComponentService;
using UFUAModel;
using UriResolver.ComponentService;
using DocumentManager.ComponentService;
using LanroTix.ComponentService;
using UFRecipeEditor.ComponentService;
using AccessLevels = Opc.Ua.AccessLevels;
using DataType = UFUAModel.DataType;
using Platform.Tests;

namespace Recipes.Tests
{
    /// <summary>
    /// The stand-in's OPC UA server with a recipe's tags: index, list, state, the five command
    /// tags, the value tags Speed and Temp that show a recipe, and the field tags SpeedIO and
    /// TempIO a recipe is written to and read from.
    /// </summary>
    public sealed class RecipeServer : StandardServer
    {
        sealed class Manager : CustomNodeManager2
        {
            public readonly Dictionary<string, BaseVariableState> Tags = new Dictionary<string, BaseVariableState>();

            public Manager(IServerInternal server, ApplicationConfiguration configuration) : base(server, configuration, "urn:recipes-test") { }

            public override void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
            {
                lock (Lock)
                {
                    var folder = new FolderState(null) { NodeId = new NodeId("Recipe", NamespaceIndex), BrowseName = new QualifiedName("Recipe", NamespaceIndex), DisplayName = new LocalizedText("Recipe") };
                    folder.AddReference(ReferenceTypeIds.Organizes, true, ObjectIds.ObjectsFolder);
                    AddPredefinedNode(SystemContext, folder);
                    Add(folder, new BaseDataVariableState<string>(folder) { Value = "" }, "Index", "List");
                    Add(folder, new BaseDataVariableState<int>(folder), "State", "Load", "Save", "Delete", "Write", "Read", "Temp", "TempIO");
                    Add(folder, new BaseDataVariableState<double>(folder), "Speed", "SpeedIO");
                }
            }

            void Add(FolderState folder, BaseVariableState type, params string[] names)
            {
                foreach (string name in names)
                {
                    var tag = (BaseVariableState)Activator.CreateInstance(type.GetType(), folder);
                    tag.Value = type.Value;
                    tag.NodeId = new NodeId(name, NamespaceIndex);
                    tag.BrowseName = new QualifiedName(name, NamespaceIndex);
                    tag.DisplayName = new LocalizedText(name);
                    tag.AccessLevel = tag.UserAccessLevel = AccessLevels.CurrentReadOrWrite;
                    folder.AddChild(tag);
                    AddPredefinedNode(SystemContext, tag);
                    Tags[name] = tag;
                }
            }
        }

        Manager tags;

        public RecipeServer(string application)
        {
            Application = application;
            int port = TestSupport.FreePort();
            Start(new ApplicationConfiguration
            {
                ApplicationName = application,
                ServerConfiguration = new ServerConfiguration { BaseAddresses = { "opc.tcp://127.0.0.1:" + port } }
            });
            Url = GetEndpoints()[0].EndpointUrl;
        }

        public string Application { get; }

        public string Url { get; }

        protected override MasterNodeManager CreateMasterNodeManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            tags = new Manager(server, configuration);
            return new MasterNodeManager(server, configuration, null, tags);
        }

        /// <summary>A reference to a tag, as a recipe document keeps it.</summary>
        public OPCUAEntityReference Reference(string tag)
        {
            return new OPCUAEntityReference("127.0.0.1", Application, Url, null, new NodeId(tag, tags.NamespaceIndex), tag, null, null, true);
        }

        public object this[string tag]
        {
            get { lock (tags.Lock) return tags.Tags[tag].Value; }
            set
            {
                lock (tags.Lock)
                {
                    tags.Tags[tag].Value = value;
                    tags.Tags[tag].ClearChangeMasks(tags.SystemContext, false);
                }
            }
        }
    }

    /// <summary>
    /// A copy of samples/SampleProject, its server at the test's server and its historian database
    /// the copy's own on PLATFORM_TEST_MYSQL, opened as the recipe service opens it, with a recipe
    /// file of its own on the tags of its own server, stored in MariaDB (PLATFORM_TEST_MYSQL,
    /// database recipes_test): the recipe's value Speed and its group G's value Temp. A recipe made
    /// with the connection "" has none of its own. An encrypted recipe belongs to the project made
    /// protected.
    /// </summary>
    public sealed class RecipeSetup : IDisposable
    {
        public static readonly string Connection = Environment.GetEnvironmentVariable("PLATFORM_TEST_MYSQL");

        const string RecipeDatabase = "recipes_test";

        public RecipeSetup(bool encrypted = false, string connection = null)
        {
            string name = "Mix" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Server = new RecipeServer(name);
            Sample = new Samples(Server.Url);
            Folder = Sample.Folder;
            ProjectPath = Sample.Project;
            if (encrypted)
                SetProtected(ProjectPath, true);
            Project = Open(ProjectPath);
            Path = System.IO.Path.Combine(Folder, name + ".UFRecipe");

            var document = new UFRecipeDocument { PublishingInterval = 100, FastSamplingInterval = 50 };
            UFRecipeEntity recipe = document.RecipeEntity;
            recipe.DataProvider = "MySql";
            this.connection = connection;
            recipe.ConnectionString = connection ?? (Connection == null ? null : new MySqlConnectionStringBuilder(Connection) { Database = RecipeDatabase }.ConnectionString);
            recipe.MaxLength = 32;
            recipe.TagRecipeIndex = Server.Reference("Index");
            recipe.TagRecipeList = Server.Reference("List");
            recipe.TagRecipeState = Server.Reference("State");
            recipe.TagRecipeLoad = Server.Reference("Load");
            recipe.TagRecipeSave = Server.Reference("Save");
            recipe.TagRecipeDelete = Server.Reference("Delete");
            recipe.TagRecipeWrite = Server.Reference("Write");
            recipe.TagRecipeRead = Server.Reference("Read");
            recipe.DataValues.Add(Value("Speed", DataType.Double, "1.5"));
            recipe.Groups.Add(new UFGroupEntity { NodeId = Guid.NewGuid(), Name = "G", DataValues = { Value("Temp", DataType.Int32, "20") } });
            document.SessionName = name;

            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(typeof(UFRecipeDocument)).WriteObject(stream, document);
                if (encrypted)
                    File.WriteAllText(Path, Encryption.RijndaelCipher.EncryptText(Convert.ToBase64String(stream.ToArray())));
                else
                    File.WriteAllBytes(Path, stream.ToArray());
            }
        }

        UFDataValueEntity Value(string tag, DataType type, string defaultValue)
        {
            return new UFDataValueEntity
            {
                NodeId = Guid.NewGuid(), Name = tag, DataType = type, DefaultValue = defaultValue, AllowNull = true, TagType = DataValueTypeEnum.Tag,
                TagDataValue = Server.Reference(tag), TagIODataValue = Server.Reference(tag + "IO")
            };
        }

        readonly string connection;

        public RecipeServer Server { get; }
        public Samples Sample { get; }
        public string Folder { get; }
        public string ProjectPath { get; }
        public UFProjectDocument Project { get; }
        public string Path { get; }

        /// <summary>
        /// A project file opened as the recipe service (RecipeService.Core) opens it, in a host of its components
        /// in its order: the URI resolver and the server-configuration manager (LanroTix), then the
        /// project manager and the recipe manager (UFRecipeEditor), which the project serves.
        /// </summary>
        public static UFProjectDocument Open(string file)
        {
            var host = new ComponentHost();
            host.InternalComponents.Add(new UriResolverComponent());
            host.InternalComponents.Add(new LanroTixManagerComponent());
            var manager = new UFProjectManagerComponent();
            host.Components.Add(manager);
            host.Components.Add(new RecipeEditorManagerComponent());
            var uri = new Uri(file);
            manager.Execute(uri, null, ExecutionMode.Design, null);
            return (UFProjectDocument)manager.GetDocument(uri);
        }

        /// <summary>Marks a project file protected or not.</summary>
        public static void SetProtected(string file, bool isProtected)
        {
            File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "<isProtected>\\w+<", "<isProtected>" + (isProtected ? "true" : "false") + "<"));
        }

        /// <summary>The recipe file under its project, as the recipe manager loads it.</summary>
        public UFRecipeDocument Load()
        {
            UFRecipeDocument document = UFRecipeDocument.FromFile(Path, Project);
            document.Parent = Project;
            return document;
        }

        /// <summary>An executer on the recipe file, started, its database checked.</summary>
        public UFRecipeExecuter.UFRecipeExecuter Start(ConcurrentQueue<StateChangedArgs> states = null)
        {
            var executer = new UFRecipeExecuter.UFRecipeExecuter(Load());
            if (states != null)
                executer.StateChanged += (sender, e) => states.Enqueue(e);
            executer.Initialize();
            return executer;
        }

        public void Dispose()
        {
            RealTimeConnectionManagerViewModel.Find(Server.Application, "127.0.0.1", Server.Application, Server.Url)?.Dispose();
            Server.Stop();
            Server.Dispose();
            Sample.Dispose();
            // Its tables in the recipe database go too, from the test database, as the recipe's
            // database is there only once an executer made it.
            if (connection != null || Connection == null)
                return;
            using (var db = new MySqlConnection(Connection))
            {
                db.Open();
                new MySqlCommand(string.Format("DROP TABLE IF EXISTS `{0}`.`{1}`, `{0}`.`{1}_G`", RecipeDatabase, Server.Application), db).ExecuteNonQuery();
            }
        }
    }
}
