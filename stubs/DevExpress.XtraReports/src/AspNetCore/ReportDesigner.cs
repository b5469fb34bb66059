// Stand-in for DevExpress' web report designer and query builder services
// (DevExpress.XtraReports.Web.ReportDesigner(+.DataContracts/.Native/.Native.Services/.Services),
// DevExpress.XtraReports.Web.QueryBuilder(+.Native/.Native.Services), DevExpress.XtraReports.Native
// .CodeCompletion). No designer engine is rebuilt: the designer model is plain data written as
// JSON, requests get the stand-in's "not implemented" answer, and script code completion offers
// nothing (the stand-in runs no report scripts).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Native.Web;
using DevExpress.DataAccess.Web;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Web.ClientControls;
using DevExpress.XtraReports.Web.Extensions;
using DevExpress.XtraReports.Web.Native.ClientControls;
using DevExpress.XtraReports.Web.Native.ClientControls.Services;
using DevExpress.XtraReports.Web.QueryBuilder.Native.Services;
using DevExpress.XtraReports.Web.ReportDesigner.DataContracts;
using DevExpress.XtraReports.Web.ReportDesigner.Native.Services;
using DevExpress.XtraReports.Web.WebDocumentViewer.Native.Services;

namespace DevExpress.XtraReports.Web.ReportDesigner.DataContracts
{
    /// <summary>The report wizard's options; the stand-in's wizard has none to copy.</summary>
    public class WizardSettings
    {
        public void Assign(WizardSettings source)
        {
        }
    }
}

namespace DevExpress.XtraReports.Web.ReportDesigner
{
    /// <summary>The client-side model of the report designer.</summary>
    public class ReportDesignerModel
    {
        public string ReportUrl { get; set; }
        public string ReportDesignerHandlerUri { get; set; }
        public string ReportPreviewHandlerUri { get; set; }
        public string QueryBuilderHandlerUri { get; set; }
        public bool RightToLeft { get; set; }
        public WizardSettings WizardSettings { get; } = new WizardSettings();
    }

    public class ReportDesignerModelSettings
    {
        public ReportDesignerModelSettings(bool includeDataSources, bool includeSubreports)
        {
        }
    }

    public interface IReportDesignerModelGenerator
    {
        ReportDesignerModel Generate(XtraReport report, Dictionary<string, object> dataSources, Dictionary<string, string> subreports,
            List<ClientControlsMenuItemModel> menuItems, ReportDesignerModelSettings settings);
    }

    /// <summary>The services the designer's HTML helpers take when no request is at hand.</summary>
    public static class DefaultReportDesignerContainer
    {
        public static IServiceProvider Current { get; set; }
    }
}

namespace DevExpress.XtraReports.Web.ReportDesigner.Native
{
    /// <summary>Registers the report designer's standard services.</summary>
    public static class ReportDesignerServiceConfigurator
    {
        public static void RegisterStandardServices(IServiceContainerRegistrator registrator)
        {
            registrator.RegisterSingleton<IReportDesignerRequestManager, RequestManager>();
        }
    }
}

namespace DevExpress.XtraReports.Web.ReportDesigner.Services
{
    public interface IReportJsonSerializer
    {
        XtraReport DeserializeFromJson(string reportJson);
    }
}

namespace DevExpress.XtraReports.Web.ReportDesigner.Native.Services
{
    public interface IReportDesignerRequestManager : IRequestManager
    {
    }

    public interface IReportDesignerLocalizationInfoProvider : ILocalizationInfoProvider
    {
    }

    public class ReportDesignerLocalizationInfoProvider : LocalizationInfoProvider
    {
    }

    public interface IReportDesignerUriProvider : IUriProviderService
    {
    }

    public interface IReportDesignerWebResourcesService : IWebResourcesService<IReportDesignerLocalizationInfoProvider>
    {
    }

    public interface IDataSourceProtectorService
    {
        void Protect(XElement dataSourceXML);

        void Unprotect(XElement dataSourceXML);
    }

    public class ScriptsErrorModel
    {
        public int Column { get; set; }
        public string ErrorNumber { get; set; }
        public string ErrorText { get; set; }
        public bool IsWarning { get; set; }
        public int Line { get; set; }
    }

    public interface IReportScriptsService
    {
        ScriptsErrorModel[] Validate(string reportLayout);

        XtraReports.Native.CodeCompletion.ResponseCompletionContainer GetCompletions(XtraReports.Native.CodeCompletion.GetCompletionsRequest request);

        XtraReports.Native.CodeCompletion.SetCodeDomResponse SetCodeDom(XtraReports.Native.CodeCompletion.SetCodeDomRequest request);

        XtraReports.Native.CodeCompletion.ClearResponse Clear(XtraReports.Native.CodeCompletion.ClearRequest request);
    }

    public interface IDataSourceSerializationService
    {
    }

    /// <summary>Writes and reads the data sources the designer passes to the client.</summary>
    public class ReportDataSourceSerializationService : IDataSourceSerializationService
    {
        public ReportDataSourceSerializationService(ISecureDataConverter secureDataConverter, IDataSourceWizardConnectionStringsProvider connectionStringsProvider,
            IConnectionProviderFactory connectionProviderFactory, IDataSourceWizardDBSchemaProviderExFactory dbSchemaProviderExFactory)
        {
        }

        /// <summary>The pattern of a parameters key sent as {"key":"value"}.</summary>
        protected virtual string CutParametersKeyRegex => @"^{""(?<key>.+)"":""(?<value>.+)""}$";

        /// <summary>The value of a parameters key sent as {"key":"value"}, else the text as given.</summary>
        protected internal virtual string TrimParametersKey(string parametersJson)
        {
            Match match = Regex.Match(parametersJson ?? string.Empty, CutParametersKeyRegex);
            return match.Success ? match.Groups["value"].Value : parametersJson;
        }
    }

    public interface IReportSqlDataSourceWizardService
    {
    }

    /// <summary>The SQL data source wizard of the designer: connection parameters by connection name.</summary>
    public class ReportDesignerSqlDataSourceWizardService : IReportSqlDataSourceWizardService, ISqlDataSourceWizardService
    {
        public ReportDesignerSqlDataSourceWizardService(SqlDataSourceWizardServiceContext context, ISqlDataSourceConnectionParametersPatcher connectionParametersPatcher,
            IConnectionProviderFactory connectionProviderFactory)
        {
        }

        protected virtual DataConnectionParametersBase LoadParametersFromConfig(string name) => null;
    }

    /// <summary>Takes the connection details out of the parameters sent to the client.</summary>
    public class SqlDataSourceConnectionParametersPatcher : ISqlDataSourceConnectionParametersPatcher
    {
    }

    /// <summary>Writes the designer's model as a JSON object.</summary>
    public abstract class ReportDesignerJSContentGeneratorBase : IJSContentGenerator<ReportDesignerModel>
    {
        private readonly IEncodingService encodingService;

        protected ReportDesignerJSContentGeneratorBase(string designerHandlerUri, string previewHandlerUri, string queryBuilderHandlerUri,
            IReportDesignerLocalizationInfoProvider localizationInfoProvider, IEncodingService encodingService, IReportDesignerUriProvider reportDesignerUriProvider,
            IWebDocumentViewerUriProvider webDocumentViewerUriProvider, IQueryBuilderUriProvider queryBuilderUriProvider, IReportDesignerWebResourcesService webResourcesService,
            ReportStorageWebExtension reportStorageWebExtension, IDataSourceWizardJsonConnectionStorage dataSourceWizardJsonConnectionStorage,
            IObjectDataSourceWizardTypeProvider objectDataSourceWizardTypeProvider)
        {
            this.encodingService = encodingService;
        }

        protected abstract IJsAssignmentGenerator GetAssignmentGenerator(StringBuilder stb, IEncodingService encodingService, string localVarName);

        public void Generate(StringBuilder stb, string localVarName, ReportDesignerModel model, ClientSideModelSettings settings)
        {
            GetAssignmentGenerator(stb, encodingService, localVarName).AppendContractRaw("designerModel", model).Close();
        }

        public void GenerateJson(StringBuilder stb, ReportDesignerModel model, ClientSideModelSettings settings)
        {
            Generate(stb, null, model, settings);
        }
    }
}

namespace DevExpress.XtraReports.Web.QueryBuilder
{
    /// <summary>The services the query builder's HTML helpers take when no request is at hand.</summary>
    public static class DefaultQueryBuilderContainer
    {
        public static IServiceProvider Current { get; set; }
    }
}

namespace DevExpress.XtraReports.Web.QueryBuilder.Native
{
    /// <summary>Registers the query builder's standard services.</summary>
    public static class QueryBuilderServiceConfigurator
    {
        public static void RegisterStandardServices(IServiceContainerRegistrator registrator, object configuration)
        {
            registrator.RegisterSingleton<IQueryBuilderRequestManager, RequestManager>();
            registrator.RegisterSingleton<IQueryBuilderLocalizationInfoProvider, LocalizationInfoProvider>();
        }
    }
}

namespace DevExpress.XtraReports.Web.QueryBuilder.Native.Services
{
    public interface IQueryBuilderRequestManager : IRequestManager
    {
    }

    public interface IQueryBuilderLocalizationInfoProvider : ILocalizationInfoProvider
    {
    }

    public interface IQueryBuilderUriProvider : IUriProviderService
    {
    }

    public interface IQueryBuilderWebResourcesService : IWebResourcesService<IQueryBuilderLocalizationInfoProvider>
    {
    }
}

namespace DevExpress.XtraReports.Native.CodeCompletion
{
    public class GetCompletionsRequest
    {
    }

    public class SetCodeDomRequest
    {
    }

    public class SetCodeDomResponse
    {
    }

    public class ClearRequest
    {
    }

    public class ClearResponse
    {
    }

    /// <summary>The completions offered for a script position.</summary>
    public class ResponseCompletionContainer
    {
        public List<string> Completions { get; } = new List<string>();

        public ResponseCompletionContainer Assign(IEnumerable<string> completions)
        {
            Completions.Clear();
            Completions.AddRange(completions);
            return this;
        }
    }

    public interface ICodeCompletionCookieContainer
    {
        void AddCookie(string name, string value);

        CookieCollection GetCookieCollection();
    }

    /// <summary>Script code completion: the stand-in runs no report scripts, so it offers nothing.</summary>
    public static class CodeCompletionRequestManager
    {
        public static object Instance => null;

        public static IEnumerable<string> GetCompletions(GetCompletionsRequest request) => new string[0];

        public static SetCodeDomResponse SetReportLayout(SetCodeDomRequest request) => new SetCodeDomResponse();

        public static ClearResponse Clear(ClearRequest request) => new ClearResponse();
    }
}
