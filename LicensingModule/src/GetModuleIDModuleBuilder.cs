// Names of licensed server modules that the server asks LicenseView about (namespace
// LicensingModule); the check itself refuses every module.
namespace LicensingModule
{
    public static class GetModuleIDModuleBuilder
    {
        public const string DatalogerModuleName = "DataLogger";
        public const string UFUADataLoggerManager = "DataLoggerManager";
        public const string DynamicTagLicense = "DynamicTags";
    }
}
