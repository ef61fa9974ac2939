/*
 * Checks RendererCommon: GetFieldText for each known field, for an unknown field and for a missing
 * project key, and GenerateUniqueFileName before and after its first choice exists on disk.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Renderers;
using SPAInternal.ReportTypeIds;
using SPACommon.Objects;
using Xunit;

public class RendererCommonTests
{
    private static ReportOutputItem Item() => new ReportOutputItem
    {
        Criteria = new ReportCriteria { Name = "Speed", Description = "How fast", Threshold1 = 2.5, Threshold2 = 7, GradeType = "Letter" },
        Score = new Dictionary<string, ReportScore>
        {
            { "p1", new ReportScore { Raw = 3.14, MatchedIds = new List<int> { 4, 5, 6 } } }
        }
    };

    [Fact]
    public void GetFieldText_GivesEachKnownField()
    {
        // Threshold and score text come from culture-sensitive ToString, so the invariant culture
        // fixes the decimal point as '.'.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var item = Item();
        string Field(string name) => RendererCommon.GetFieldText(name, InternalReportType.Simple, item, "p1");
        Assert.Equal("Speed", Field("name"));
        Assert.Equal("How fast", Field("description"));
        Assert.Equal("2.5", Field("threshold1"));
        Assert.Equal("7", Field("threshold2"));
        Assert.Equal("Letter", Field("gradetype"));
        Assert.Equal("3", Field("count"));
        // score formats Raw with f1, so 3.14 gives 3.1.
        Assert.Equal("3.1", Field("score"));
    }

    [Fact]
    public void GetFieldText_UnknownFieldIsEmpty()
    {
        Assert.Equal("", RendererCommon.GetFieldText("colour", InternalReportType.Simple, Item(), "p1"));
    }

    [Fact]
    public void GetFieldText_MissingKeyThrows()
    {
        // The item's Score holds only p1, so the dictionary lookup for p2 throws.
        Assert.Throws<KeyNotFoundException>(() => RendererCommon.GetFieldText("score", InternalReportType.Simple, Item(), "p2"));
    }

    [Fact]
    public void GenerateUniqueFileName_GivesANewNameOnceTheFileExists()
    {
        // A fresh directory keeps files already on disk from changing the first name chosen.
        var dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var template = Path.Combine("templates", "report.html");
            var first = RendererCommon.GenerateUniqueFileName(template, dir, "");
            Assert.Equal(Path.Combine(dir, "report.html"), first);
            // Creating the first file forces the next call past it; the test checks only that the
            // new name differs, stays in the directory and names no existing file.
            File.WriteAllText(first, "");
            var second = RendererCommon.GenerateUniqueFileName(template, dir, "");
            Assert.NotEqual(first, second);
            Assert.Equal(dir, Path.GetDirectoryName(second));
            Assert.False(File.Exists(second));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
