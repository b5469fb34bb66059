// Stand-in for the client-control plumbing of DevExpress' web reporting (DevExpress.XtraReports.Web
// .ClientControls / .Native.ClientControls(.Services) / .Security / .Localization / .Extensions),
// which the ASP.NET Core reporting glue (DevExpress.AspNetCore.Reporting) is built on. No report viewer or designer engine is
// rebuilt: a request to the viewer, designer or query builder is answered "501 Not Implemented"
// (see RequestManager), the storages hold no documents, and the JSON writers write what they are given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;
using Newtonsoft.Json;

// DevExpress.AspNetCore.Reporting overrides members the library declares protected internal.
[assembly: InternalsVisibleTo("DevExpress.AspNetCore.Reporting")]

namespace DevExpress.XtraReports.Web
{
    /// <summary>Marks the assembly holding the web reporting resources.</summary>
    public class ResFinder
    {
    }
}

namespace DevExpress.XtraReports.Web.ClientControls
{
    public class ClientSideModelSettings
    {
    }

    public interface ISecureDataConverter
    {
        string Protect(string entity);

        string Unprotect(string protectedEntity);
    }

    public interface IStoragesCleaner
    {
        void SafeStart();
    }

    /// <summary>When the storages are first cleaned, how often, and how long their entries live.</summary>
    public class StorageCleanerSettings
    {
        public TimeSpan DueTime { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan Period { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan ReportTimeToLive { get; set; } = TimeSpan.FromHours(2);
        public TimeSpan DocumentTimeToLive { get; set; } = TimeSpan.FromHours(2);
        public TimeSpan ExportedDocumentTimeToLive { get; set; } = TimeSpan.FromMinutes(10);
    }

    /// <summary>When the report cache is first cleaned, how often, and how long its entries live.</summary>
    public class CacheCleanerSettings
    {
        public TimeSpan DueTime { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan Period { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan StorageTimeToLive { get; set; } = TimeSpan.FromMinutes(20);
    }

    /// <summary>The web reporting's log: written to System.Diagnostics.Trace.</summary>
    public class LoggerService
    {
        public static LoggerService Instance { get; } = new LoggerService();

        public void Error(Exception exception, string message)
        {
            System.Diagnostics.Trace.TraceError("{0}: {1}", message, exception);
        }
    }
}

namespace DevExpress.XtraReports.Web.Security
{
    public static class SecuritySettingsManager
    {
        /// <summary>Asks for strict security (the stand-in runs no report scripts).</summary>
        public static void UseStrict()
        {
        }
    }
}

namespace DevExpress.XtraReports.Web.Extensions
{
    /// <summary>A report storage told about each report it gave out.</summary>
    public interface IReportStorageTool2
    {
        void AfterGetData(string url, XtraReport report);
    }
}

namespace DevExpress.XtraReports.Web.Native.ClientControls
{
    public interface IHttpResponse
    {
        int StatusCode { get; set; }

        string ContentType { get; set; }

        void AddHeader(string key, string value);

        void BinaryWrite(byte[] bytes);

        void Write(string content);
    }

    /// <summary>The answer to a client-control request: status, content type, headers, content.</summary>
    public abstract class HttpActionResultBase
    {
        public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;

        public string ContentType { get; set; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public void Write(IHttpResponse response)
        {
            response.StatusCode = (int)Status;
            response.ContentType = ContentType;
            foreach (KeyValuePair<string, string> header in Headers)
                response.AddHeader(header.Key, header.Value);
            WriteContent(response);
        }

        protected abstract void WriteContent(IHttpResponse response);
    }

    public class BinaryHttpActionResult : HttpActionResultBase
    {
        public byte[] Bytes { get; set; }
        public string FileName { get; set; }
        public string ContentDisposition { get; set; }
        public bool Inline { get; set; }

        protected override void WriteContent(IHttpResponse response) => response.BinaryWrite(Bytes);
    }

    public interface IJsonContentResult
    {
        string Stringify();
    }

    /// <summary>A JSON answer: the object given, serialized.</summary>
    public class JsonContentResult : HttpActionResultBase, IJsonContentResult
    {
        private readonly object content;

        public JsonContentResult(object content, HttpStatusCode status)
        {
            this.content = content;
            Status = status;
            ContentType = "application/json";
        }

        public string Stringify() => JsonConvert.SerializeObject(content);

        protected override void WriteContent(IHttpResponse response) => response.Write(Stringify());
    }

    public interface IRequestManager
    {
        HttpActionResultBase ProcessRequest(NameValueCollection query);
    }

    /// <summary>
    /// Answers the viewer's, designer's and query builder's requests: this stand-in has no report
    /// engine behind them, so each gets "501 Not Implemented" with an error text.
    /// </summary>
    public class RequestManager : Web.WebDocumentViewer.Native.Services.IWebDocumentViewerRequestManager,
        Web.ReportDesigner.Native.Services.IReportDesignerRequestManager, Web.QueryBuilder.Native.Services.IQueryBuilderRequestManager
    {
        public HttpActionResultBase ProcessRequest(NameValueCollection query)
        {
            string action = query?["actionKey"];
            return new JsonContentResult(new { success = false, error = "No report engine is available here" + (string.IsNullOrEmpty(action) ? "." : " to answer " + action + ".") }, HttpStatusCode.NotImplemented);
        }
    }

    public interface ILocalizationInfoProvider
    {
        Type GetRootPropertyResFinder();

        Type[] GetPropertyResFinderSuite();

        Type[] GetLocalizationResFinderSuite();
    }

    /// <summary>The localization files of a client control: the web reporting's own resources.</summary>
    public class LocalizationInfoProvider : Web.WebDocumentViewer.Native.Services.IWebDocumentViewerLocalizationInfoProvider,
        Web.ReportDesigner.Native.Services.IReportDesignerLocalizationInfoProvider, Web.QueryBuilder.Native.Services.IQueryBuilderLocalizationInfoProvider
    {
        public virtual Type GetRootPropertyResFinder() => typeof(ResFinder);

        public virtual Type[] GetPropertyResFinderSuite() => new Type[0];

        public virtual Type[] GetLocalizationResFinderSuite() => new[] { typeof(ResFinder) };
    }

    public class ClientControlsMenuItemModel
    {
    }

    public interface IJsAssignmentGenerator
    {
        IJsAssignmentGenerator AppendRaw(string name, string rawJson);

        IJsAssignmentGenerator AppendContractRaw(string name, object contract);

        IJsAssignmentGenerator AppendDictionary(string name, IDictionary dictionary);

        void Close();
    }

    /// <summary>Writes one JSON object, member by member, into a StringBuilder.</summary>
    public class JsJsonObjectGenerator : IJsAssignmentGenerator
    {
        private readonly StringBuilder builder;
        private readonly IEncodingService encodingService;
        private bool open;

        public JsJsonObjectGenerator(StringBuilder builder, IEncodingService encodingService)
        {
            this.builder = builder;
            this.encodingService = encodingService;
        }

        public IJsAssignmentGenerator AppendRaw(string name, string rawJson)
        {
            builder.Append(open ? "," : "{").Append(encodingService.EncodeJavaScriptString(name)).Append(':').Append(string.IsNullOrEmpty(rawJson) ? "null" : rawJson);
            open = true;
            return this;
        }

        public IJsAssignmentGenerator AppendContractRaw(string name, object contract) => AppendRaw(name, JsonConvert.SerializeObject(contract));

        public IJsAssignmentGenerator AppendDictionary(string name, IDictionary dictionary)
        {
            StringBuilder json = new StringBuilder();
            encodingService.AppendDictionary(json, dictionary);
            return AppendRaw(name, json.ToString());
        }

        public void Close()
        {
            builder.Append(open ? "}" : "{}");
            open = false;
        }
    }

    /// <summary>Registers the services the client controls share (the storages' cleaning settings).</summary>
    public static class ClientControlCommonBootstrapper
    {
        public static void RegisterStandardServices(IServiceContainerRegistrator registrator)
        {
            registrator.RegisterInstance(new Web.ClientControls.StorageCleanerSettings());
            registrator.RegisterInstance(new Web.ClientControls.CacheCleanerSettings());
        }
    }
}

namespace DevExpress.XtraReports.Web.Native.ClientControls.Services
{
    public interface IServiceContainerRegistrator
    {
        void RegisterInstance<T>(T instance);

        void RegisterScoped<T, TImpl>() where TImpl : T;

        void RegisterSingleton<T, TImpl>() where TImpl : T;

        void RegisterTransient<T, TImpl>() where TImpl : T;
    }

    public interface IEncodingService
    {
        string EncodeJavaScriptString(string javascriptCode);

        void AppendDictionary(StringBuilder stb, IDictionary dictionary, bool useDoubleQuotesMark);

        void AppendDictionary(StringBuilder stb, IDictionary dictionary);
    }

    public interface IGuidGenerator
    {
        Guid CreateNew();
    }

    public interface IUriProviderService
    {
        string GetAbsoluteUri(string relativePath);
    }

    public interface IWebResourcesService<TProvider>
    {
        Dictionary<string, string> GetLocalization(TProvider provider);

        string GetCldrDataJson(string cultureName, string twoLetterISOLanguageName);

        string GetSupplementalJson();
    }

    public interface ILocalizerService
    {
    }

    /// <summary>Writes the client-side model of a control as JSON.</summary>
    public interface IJSContentGenerator<TModel>
    {
        void Generate(StringBuilder stb, string localVarName, TModel model, Web.ClientControls.ClientSideModelSettings settings);

        void GenerateJson(StringBuilder stb, TModel model, Web.ClientControls.ClientSideModelSettings settings);
    }
}
