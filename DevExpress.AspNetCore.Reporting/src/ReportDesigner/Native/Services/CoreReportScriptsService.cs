/*
 * Serves the Report Designer's script features: it validates scripts by deserializing a JSON
 * layout and compiling its scripts, and forwards code-completion requests to the shared
 * CodeCompletionRequestManager. When that manager's instance is also a cookie container, the
 * current request's cookies are copied into it before completion and clear calls. After a layout
 * is set, the cookies it holds are written to the response.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DevExpress.XtraReports.Native.CodeCompletion;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Web.ReportDesigner.Native.Services;
using DevExpress.XtraReports.Web.ReportDesigner.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services {
    public class CoreReportScriptsService : IReportScriptsService {
        /// <summary>
        /// Gives access to the current request's cookies and to the response; SetCookie and
        /// SetCodeDom use it.
        /// </summary>
        readonly IHttpContextAccessor contextAccessor;
        readonly IReportJsonSerializer reportJsonSerializer;

        public CoreReportScriptsService(IHttpContextAccessor contextAccessor, IReportJsonSerializer reportJsonSerializer) {
            this.contextAccessor = contextAccessor;
            this.reportJsonSerializer = reportJsonSerializer;
        }
        /// <summary>
        /// Copies each cookie of the current request into the completion engine, key by key; a
        /// request with no cookies adds nothing.
        /// </summary>
        void SetCookie(ICodeCompletionCookieContainer engine) {
            HttpContext context = this.contextAccessor.HttpContext;
            if(context.Request.Cookies.Count > 0) {
                foreach(KeyValuePair<string, string> item in context.Request.Cookies) {
                    engine.AddCookie(item.Key, item.Value);
                }
            }
        }
        public ScriptsErrorModel[] Validate(string reportLayout) {
            XtraReport doc = this.reportJsonSerializer.DeserializeFromJson(reportLayout);
            List<ScriptsErrorModel> errorList = new List<ScriptsErrorModel>();
            // Each compiler error or warning becomes one ScriptsErrorModel with the same position,
            // number, text and warning flag; an empty collection gives an empty array.
            CompilerErrorCollection compilerErrors = doc.ValidateScripts();
            foreach(CompilerError compilerError in compilerErrors) {
                errorList.Add(new ScriptsErrorModel() {
                    Column = compilerError.Column,
                    ErrorNumber = compilerError.ErrorNumber,
                    ErrorText = compilerError.ErrorText,
                    IsWarning = compilerError.IsWarning,
                    Line = compilerError.Line
                });
            }
            return errorList.ToArray();
        }
        public ResponseCompletionContainer GetCompletions(GetCompletionsRequest request) {
            // The engine receives cookies only when the manager's instance implements the cookie
            // container interface; otherwise completions are requested without them.
            ICodeCompletionCookieContainer engine = CodeCompletionRequestManager.Instance as ICodeCompletionCookieContainer;
            if(engine != null) {
                this.SetCookie(engine);
            }
            return new ResponseCompletionContainer().Assign(CodeCompletionRequestManager.GetCompletions(request));
        }
        public SetCodeDomResponse SetCodeDom(SetCodeDomRequest request) {
            // The layout is set first, so cookies the engine produced while handling it can then
            // be copied to the response.
            SetCodeDomResponse response = CodeCompletionRequestManager.SetReportLayout(request);
            ICodeCompletionCookieContainer engine = CodeCompletionRequestManager.Instance as ICodeCompletionCookieContainer;
            if(engine != null) {
                CookieCollection cookies = engine.GetCookieCollection();
                if(cookies != null && cookies.Count > 0) {
                    foreach(Cookie cookie in cookies) {
                        // Each engine cookie is appended by name and value only, marked HttpOnly
                        // so client script cannot read it.
                        this.contextAccessor.HttpContext.Response.Cookies.Append(cookie.Name, cookie.Value, new CookieOptions() { HttpOnly = true });
                    }
                }
            }
            return response;
        }
        public ClearResponse Clear(ClearRequest request) {
            ICodeCompletionCookieContainer engine = CodeCompletionRequestManager.Instance as ICodeCompletionCookieContainer;
            if(engine != null) {
                this.SetCookie(engine);
            }
            return CodeCompletionRequestManager.Clear(request);
        }
    }
}
