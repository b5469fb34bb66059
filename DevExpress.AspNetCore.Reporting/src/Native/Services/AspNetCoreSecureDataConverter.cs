/*
 * Protects and unprotects strings with ASP.NET Core Data Protection, through a protector bound to
 * one fixed purpose string, so only data protected under that same purpose unprotects.
 */
using DevExpress.XtraReports.Web.ClientControls;

using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.AspNetCore.Reporting.Native.Services {
    public class AspNetCoreSecureDataConverter : ISecureDataConverter {
        const string DataProtectorPurpose="DevExpress.Reporting.DataSourceProtector";
        IDataProtector dataProtector;
        public string Protect(string entity) {
            return dataProtector.Protect(entity);
        }
        public string Unprotect(string protectedEntity) {
            return dataProtector.Unprotect(protectedEntity);
        }
        public AspNetCoreSecureDataConverter(IDataProtectionProvider protectionProvider) {
            // When null is passed, a separate service collection with default Data Protection
            // settings is built only to obtain a provider.
            protectionProvider = protectionProvider ?? new ServiceCollection().AddDataProtection().Services.BuildServiceProvider().GetService<IDataProtectionProvider>();

            // The purpose isolates these payloads; a protector created with a different purpose
            // cannot unprotect them.
            dataProtector = protectionProvider.CreateProtector(DataProtectorPurpose);
        }
    }
}
