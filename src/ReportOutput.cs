using System.Collections.Generic;

namespace SPACommon.Objects
{
    /// <summary>
    /// Report data handed to the renderer.
    /// </summary>
    public class ReportOutput
    {
        /// <summary>
        /// ID of the report type, looked up in the renderer's report type table.
        /// </summary>
        public int ReportTypeId { get; set; }

        /// <summary>
        /// Project keys. Each key gets its own output file.
        /// </summary>
        public List<string> ProjectKeys { get; set; }

        /// <summary>
        /// The items of the report, in report order.
        /// </summary>
        public List<ReportOutputItem> OutputItems { get; set; }
    }

    /// <summary>
    /// One item of a report: a criteria and its scores.
    /// </summary>
    public class ReportOutputItem
    {
        /// <summary>
        /// The criteria the item is about.
        /// </summary>
        public ReportCriteria Criteria { get; set; }

        /// <summary>
        /// Row position in a scoring matrix, or 0 for none.
        /// </summary>
        public int RowNumber { get; set; }

        /// <summary>
        /// Column position in a scoring matrix, or 0 for none.
        /// </summary>
        public int ColumnNumber { get; set; }

        /// <summary>
        /// The item's score, per project key.
        /// </summary>
        public Dictionary<string, ReportScore> Score { get; set; }

        /// <summary>
        /// All scores, per project key.
        /// </summary>
        public Dictionary<string, List<ReportScore>> FullScoresByProject { get; set; }
    }

    /// <summary>
    /// A criteria that items are scored against.
    /// </summary>
    public class ReportCriteria
    {
        /// <summary>
        /// Name, unique within a report.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// First threshold.
        /// </summary>
        public double Threshold1 { get; set; }

        /// <summary>
        /// Second threshold.
        /// </summary>
        public double Threshold2 { get; set; }

        /// <summary>
        /// Grade type.
        /// </summary>
        public string GradeType { get; set; }

        /// <summary>
        /// ID that matches the CriteriaId of this criteria's scores.
        /// </summary>
        public int FilterId { get; set; }
    }

    /// <summary>
    /// A score against one criteria.
    /// </summary>
    public class ReportScore
    {
        /// <summary>
        /// ID of the criteria scored.
        /// </summary>
        public int CriteriaId { get; set; }

        /// <summary>
        /// Raw score.
        /// </summary>
        public double Raw { get; set; }

        /// <summary>
        /// IDs that matched.
        /// </summary>
        public List<int> MatchedIds { get; set; }
    }
}
