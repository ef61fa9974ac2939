/*
 * Builds a two-item report for the project key "project1" and renders it through HTMLUserControl,
 * using template.html from the application folder and writing into the temporary folder. It then
 * prints the returned file path, or the control's LastError when that path is null or empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Renderers;
using SPACommon.Objects;

/// <summary>
/// Renders a simple report from template.html into the temporary folder.
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main()
    {
        var report = new ReportOutput
        {
            ReportTypeId = 1,
            ProjectKeys = new List<string> { "project1" },
            OutputItems = new List<ReportOutputItem>
            {
                Item("Speed", "How fast it runs", 4.25, 1, 2, 3),
                Item("Size", "How much it holds", 2.5, 7)
            }
        };
        var template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "template.html");
        var control = new HTMLUserControl();
        var file = control.GenerateHTMLFile(report, template, Path.GetTempPath(), null);
        Console.WriteLine(string.IsNullOrEmpty(file) ? control.LastError : file);
    }

    /// <summary>
    /// Stores the score under "project1", the key listed in ProjectKeys; GetFieldText throws
    /// KeyNotFoundException for a key missing from Score.
    /// </summary>
    private static ReportOutputItem Item(string name, string description, double raw, params int[] matchedIds)
    {
        return new ReportOutputItem
        {
            Criteria = new ReportCriteria { Name = name, Description = description },
            Score = new Dictionary<string, ReportScore>
            {
                { "project1", new ReportScore { Raw = raw, MatchedIds = new List<int>(matchedIds) } }
            }
        };
    }
}
