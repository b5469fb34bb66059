// Names of licensed modules that components ask MSZView about (namespace MSZ); the check itself
// refuses every module.
namespace MSZ
{
    public static class ExternalSingletons
    {
        public const string MSZ_LicenceRecipeEditor = "RecipeEditor";
    }
}
