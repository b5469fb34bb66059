using System;
using DocumentManager.ComponentService;
using LanroTix.ComponentService;
using UFInterfaces.CoreHostComponents;
using UFRecipeEditor.ComponentService;
using UriResolver.ComponentService;
using Xunit;

namespace Core.Tests
{
    public class UriResolverTests
    {
        readonly LanroTixManagerComponent server = new LanroTixManagerComponent();
        readonly RecipeEditorManagerComponent recipes = new RecipeEditorManagerComponent();
        readonly IUriRisolver resolver;

        public UriResolverTests()
        {
            // The host as the recipe service (RecipeService.Core) builds it, without its project manager (UFProjectManager),
            // whose file type is read under a hidden setting key.
            var host = new ComponentHost();
            host.InternalComponents.Add(new UriResolverComponent());
            host.InternalComponents.Add(server);
            host.Components.Add(recipes);
            // The server-configuration manager finds the resolver through its host.
            resolver = server.UriRisolver;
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
            Assert.Same(recipes, resolver.ResolveUri(new Uri(uri, UriKind.RelativeOrAbsolute)));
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
