/*
 * Extends the designer's localization resource lookup with this package's ResFinder type.
 */
using System;
using System.Collections.Generic;
using DevExpress.AspNetCore.Resources.Localization.XtraReports.Extensions.Wizards.Localization;
using DevExpress.XtraReports.Web.ReportDesigner.Native.Services;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services {
    public class ReportDesignerLocalizationInfoProviderPlatform : ReportDesignerLocalizationInfoProvider {
        public override Type[] GetLocalizationResFinderSuite() {
            var resFinderSuite = base.GetLocalizationResFinderSuite();
            // ResFinder is placed first, ahead of every type from the base suite, so it comes
            // earliest in the returned order.
            var resFinderSuiteList = new List<Type> { typeof(ResFinder) };
            resFinderSuiteList.AddRange(resFinderSuite);
            return resFinderSuiteList.ToArray();
        }
    }
}
