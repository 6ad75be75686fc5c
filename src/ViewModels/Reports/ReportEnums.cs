namespace Mobile.Core.ViewModels.Reports
{
    /// <summary>
    /// How a report is shown; the value is the back office's ReportTypeID.
    /// </summary>
    public enum ReportType
    {
        WebView = 1
    }

    /// <summary>
    /// Whether a report is offered; the value is the back office's ReportStatusID.
    /// </summary>
    public enum ReportStatus
    {
        Active = 1
    }
}
