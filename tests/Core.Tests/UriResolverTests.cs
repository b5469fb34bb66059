using System;
using DocumentManager.ComponentService;
using UFInterfaces;
using UFInterfaces.CoreHostComponents;
using UriResolver.ComponentService;
using Xunit;

namespace Core.Tests
{
    public class UriResolverTests
    {
        // A document manager as the product's components are one: a hosted component that
        // handles the documents of one file type.
        class Manager : ComponentBase<IDocumentManager>, IDocumentManager, IUFInterfaceBase
        {
            public Manager(string fileType) { FileType = fileType; }
            public Uri Executed;
            void IUFInterfaceBase.Initialize() { }
            public void Execute(Uri uri, IDocument parent, ExecutionMode mode, object Context) { Executed = uri; }
            public void PreTerminate(Uri uri, IDocument parent) { }
            public void Terminate(Uri uri, IDocument parent) { }
            public IDocument GetDocument(Uri uri) { return null; }
            public IDocument GetChildDocument(Uri uri) { return null; }
            public string TypeTitle => FileType;
            public string TypeLabel => FileType;
            public string TypeScheme => FileType;
            public string FileType { get; }
            public string FileName => string.Empty;
            public string[] SaveAsFileExtensions => null;
            public bool isMultipleResource => true;
            public bool IsStartupControllerAware => false;
            public Type DocumentType => typeof(object);
        }

        readonly Manager server = new Manager(".UFUAServer");
        readonly Manager recipes = new Manager(".UFRecipe");
        readonly IUriRisolver resolver;

        public UriResolverTests()
        {
            var host = new ComponentHost();
            host.InternalComponents.Add(server);
            host.Components.Add(new UriResolverComponent());
            host.Components.Add(recipes);
            // A component finds the resolver the way the project manager does, through its host.
            resolver = (IUriRisolver)server.GetService(typeof(IUriRisolver));
        }

        [Fact]
        public void ListsTheInstalledManagersInternalOnesFirst()
        {
            Assert.Equal(new IDocumentManager[] { server, recipes }, resolver.GetListInstalledDocumentManagers());
        }

        [Theory]
        [InlineData("file:///projects/Plant/Recipes/Mix.UFRecipe")]
        [InlineData("Recipes/Mix.ufrecipe")]
        public void ADocumentUriReachesTheManagerOfItsFileType(string uri)
        {
            Uri document = new Uri(uri, UriKind.RelativeOrAbsolute);
            IDocumentManager manager = resolver.ResolveUri(document);
            Assert.Same(recipes, manager);
            manager.Execute(document, null, ExecutionMode.Interactive, null);
            Assert.Same(document, recipes.Executed);
            Assert.Null(server.Executed);
        }

        [Theory]
        [InlineData("file:///projects/Plant/Screens/Main.UFScreen")]
        [InlineData("Recipes/Mix")]
        public void AnUnknownTypeReachesNone(string uri)
        {
            Assert.Null(resolver.ResolveUri(new Uri(uri, UriKind.RelativeOrAbsolute)));
        }
    }
}
