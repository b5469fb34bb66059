namespace LandeVo
{
    /// <summary>
    /// The result of a report parameter change through ReportContainer.
    /// </summary>
    public enum ReportReturnCode
    {
        Ok,
        /// <summary>The project has no report of that name.</summary>
        NoReport,
        /// <summary>The report holds no layout.</summary>
        NoData,
        /// <summary>The report's layout cannot be read.</summary>
        ReportInvalid,
        /// <summary>The report has no parameter of that name.</summary>
        NoParameter,
        /// <summary>The value cannot be converted to the parameter's type.</summary>
        DataConversionFail,
        /// <summary>Neither form of the report could be written.</summary>
        ParamSetFail
    }
}
