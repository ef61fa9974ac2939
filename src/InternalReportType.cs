namespace SPAInternal.ReportTypeIds
{
    /// <summary>
    /// The kinds of report that the renderer can produce.
    /// </summary>
    public enum InternalReportType
    {
        Simple,
        Comparison,
        ScoringMatrix
    }
}
