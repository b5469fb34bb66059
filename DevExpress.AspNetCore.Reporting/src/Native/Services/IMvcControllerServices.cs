namespace DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.Services {
    /// <summary>The service behind the viewer controller (DXXRDV).</summary>
    public interface IWebDocumentViewerMvcControllerService : DevExpress.AspNetCore.Reporting.Native.Services.IMvcControllerService {
    }
}

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services {
    /// <summary>The service behind the designer controller (DXXRD).</summary>
    public interface IReportDesignerMvcControllerService : DevExpress.AspNetCore.Reporting.Native.Services.IMvcControllerService {
    }
}

namespace DevExpress.AspNetCore.Reporting.QueryBuilder.Native.Services {
    /// <summary>The service behind the query builder controller (DXXQB).</summary>
    public interface IQueryBuilderMvcControllerService : DevExpress.AspNetCore.Reporting.Native.Services.IMvcControllerService {
    }
}
