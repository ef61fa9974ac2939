using System.IO;
using SPAInternal.ReportTypeIds;
using SPACommon.Objects;

namespace Renderers
{
    /// <summary>
    /// Logic shared by the renderers.
    /// </summary>
    public static class RendererCommon
    {
        /// <summary>
        /// Returns a path in outputDirectory named after the template's file name, with the given
        /// extension (including the dot; an empty one keeps the template's). Where that file exists,
        /// a number is added to the name until it names no existing file.
        /// </summary>
        public static string GenerateUniqueFileName(string templateFile, string outputDirectory, string extension)
        {
            var name = Path.GetFileNameWithoutExtension(templateFile);
            if (string.IsNullOrEmpty(extension))
            {
                extension = Path.GetExtension(templateFile);
            }
            var path = Path.Combine(outputDirectory, name + extension);
            for (var i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(outputDirectory, name + "_" + i + extension);
            }
            return path;
        }

        /// <summary>
        /// Returns the text of a lower-case field name for an item and project key, or "" for a
        /// field that is not known. A key missing from the item's Score throws.
        /// </summary>
        public static string GetFieldText(string field, InternalReportType reportType, ReportOutputItem item, string key)
        {
            switch (field)
            {
                case "name":
                    return item.Criteria.Name;
                case "description":
                    return item.Criteria.Description;
                case "threshold1":
                    return item.Criteria.Threshold1.ToString();
                case "threshold2":
                    return item.Criteria.Threshold2.ToString();
                case "gradetype":
                    return item.Criteria.GradeType;
                case "count":
                    return item.Score[key].MatchedIds.Count.ToString();
                case "score":
                    return item.Score[key].Raw.ToString("f1");
                default:
                    return "";
            }
        }
    }
}
