/*
 * Extension methods on BuilderFactory that create Report Designer and Web Document Viewer builders
 * from the factory's HtmlHelper, so a view reaches both controls through one factory.
 */
using DevExpress.AspNetCore.Reporting.ReportDesigner;
using DevExpress.AspNetCore.Reporting.WebDocumentViewer;

namespace DevExpress.AspNetCore {
    public static class BuilderFactoryExtensions {
        public static ReportDesignerBuilder ReportDesigner(this BuilderFactory factory) {
            return new ReportDesignerBuilder(factory.HtmlHelper);
        }
        /// <summary>
        /// Like the parameterless overload, but also forwards name to the builder constructor; the
        /// WebDocumentViewer pair below follows the same pattern.
        /// </summary>
        public static ReportDesignerBuilder ReportDesigner(this BuilderFactory factory, string name) {
            return new ReportDesignerBuilder(factory.HtmlHelper, name);
        }
        public static WebDocumentViewerBuilder WebDocumentViewer(this BuilderFactory factory) {
            return new WebDocumentViewerBuilder(factory.HtmlHelper);
        }
        public static WebDocumentViewerBuilder WebDocumentViewer(this BuilderFactory factory, string name) {
            return new WebDocumentViewerBuilder(factory.HtmlHelper, name);
        }
    }
}
