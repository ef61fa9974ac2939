/*
 * Renders report data as HTML by loading a template file into a hidden WPF WebBrowser, filling
 * placeholder table cells in its MSHTML DOM, and writing the result to a new file in an output
 * directory. GenerateHTMLFile stores its arguments in fields and, for each project key, creates a
 * fresh browser, waits on htmlLoadDone (set by browser_Initialized), navigates to the template and
 * polls for up to about ten seconds until outputFile is set. browser_LoadCompleted picks one of
 * three generators by report type ID; each rewrites the DOM where a cell's text is wrapped in
 * braces. The handler then saves the markup and copies any accompanying files, and failures are
 * reported through LastError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using mshtml;
using SPAInternal.ReportTypeIds;
using SPACommon.Objects;

namespace Renderers
{
    /// <summary>
    /// Interaction logic for htmlUserControl.xaml
    /// </summary>
    public partial class HTMLUserControl : Window
    {
        #region Private Data Members

        /// <summary>
        /// These four fields hold GenerateHTMLFile's arguments so the LoadCompleted handler and the
        /// generators, whose signatures cannot carry them, can read them.
        /// </summary>
        private ReportOutput reportOutput;
        private string templateFile;
        private string outputDirectory;
        /// <summary>
        /// May be null, in which case nothing is copied next to the output file.
        /// </summary>
        private List<string> accompanyingFiles;
        /// <summary>
        /// Replaced on every pass of GenerateHTMLFile's key loop and disposed at the end of that
        /// pass.
        /// </summary>
        private WebBrowser browser;
        /// <summary>
        /// Signalled after browser_LoadCompleted writes its file, and also in the failure paths of
        /// GenerateHTMLFile and GenerateSimpleReport.
        /// </summary>
        private ManualResetEvent htmlParseDone;
        /// <summary>
        /// Set by browser_Initialized; GenerateHTMLFile blocks on it before navigating the new
        /// browser.
        /// </summary>
        private ManualResetEvent htmlLoadDone;
        /// <summary>
        /// Stays empty until browser_LoadCompleted writes a file, so the polling loop in
        /// GenerateHTMLFile treats a non-empty value as "done".
        /// </summary>
        private string outputFile = "";
        /// <summary>
        /// Project key of the current pass; used to index each item's Score dictionary and passed
        /// to RendererCommon.GetFieldText.
        /// </summary>
        private string key = "";
        /// <summary>
        /// Report type IDs that the renderer supports, and the report each one produces.
        /// </summary>
        private static readonly Dictionary<int, InternalReportType> ReportType = new Dictionary<int, InternalReportType>
        {
            { 1, InternalReportType.Simple },
            { 2, InternalReportType.Comparison },
            { 3, InternalReportType.ScoringMatrix }
        };

        #endregion
        /// <summary>
        /// Error message reported back to the user.
        /// </summary>
        public string LastError { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public HTMLUserControl()
        {
            // Empty means no error recorded. GenerateHTMLFile does not clear it, so a message from
            // an earlier call remains until overwritten.
            LastError = "";
            // Creates the elements declared in the XAML, including stackPanelBrowser, which hosts
            // each browser created below.
            InitializeComponent();
        }
        
        /// <summary>
        /// Generates an HTML file using the input arguments.
        /// Returns the full path to the generated file.
        /// Useful when the user specifies multiple input project scores (E.g. Comparison reports).
        /// </summary>
        public string GenerateHTMLFile(ReportOutput reportOutput, string templateFile, string outputDirectory, List<string> accompanyingFiles)
        {
            // An exception anywhere in the loop ends the remaining passes and is caught below.
            try
            {                
                // Kept in fields because browser_LoadCompleted, which does the actual rendering,
                // receives only event arguments.
                this.reportOutput = reportOutput;
                this.templateFile = templateFile;
                this.outputDirectory = outputDirectory;
                this.accompanyingFiles = accompanyingFiles;
                // One complete render per project key. Each pass overwrites outputFile, so with
                // keys A and B two files are written but only B's path is returned.
                foreach (var k in reportOutput.ProjectKeys)
                {
                    key = k;
                    // Reset so the polling loop cannot see the previous pass's path and stop
                    // before this pass has written anything.
                    outputFile = "";
                    // New events are needed each pass because the previous pass's events are
                    // disposed at its end.
                    htmlLoadDone = new ManualResetEvent(false);
                    htmlParseDone = new System.Threading.ManualResetEvent(false);
                    // Keep the form hidden.
                    this.Visibility = System.Windows.Visibility.Hidden;
                    // Both handlers are attached before the browser joins the panel, so its
                    // Initialized event is raised with a handler already present.
                    browser = new WebBrowser();
                    browser.LoadCompleted += browser_LoadCompleted;
                    browser.Initialized += browser_Initialized;
                    stackPanelBrowser.Children.Add(browser);
                    // Returns once browser_Initialized has set htmlLoadDone for this pass's
                    // browser.
                    htmlLoadDone.WaitOne();
                    // Now load the file for render.
                    browser.Navigate(new Uri(templateFile));
                    // Up to ten rounds of processing messages and sleeping one second, about ten
                    // seconds in all. If nothing is written in that time, the pass ends and
                    // outputFile stays empty for this key.
                    for (var i = 0; i < 10; i++)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        System.Threading.Thread.Sleep(1000);
                        // A non-empty path means browser_LoadCompleted has already written this
                        // key's file, so the remaining waiting is skipped.
                        if (!string.IsNullOrEmpty(outputFile))
                        {
                            break;
                        }
                    }
                    // Release this pass's browser and events before the next key.
                    stackPanelBrowser.Children.Remove(browser);
                    // The browser is removed from the panel before disposal so the panel holds no
                    // reference to a disposed control.
                    browser.Dispose();
                    htmlLoadDone.Dispose();
                    htmlParseDone.Dispose();
                }                
            }
            catch (Exception ex)
            {
                // Signalled here as well, so the event ends up set whether or not rendering
                // reached the write step.
                htmlParseDone.Set();
                // Only the message is kept. The value returned below is whatever outputFile held,
                // which may be a path written by an earlier pass.
                LastError = ex.Message;
            }
            // The path of the file that the last pass wrote, or an empty string if it wrote none.
            return outputFile;
        }

        /// <summary>
        /// Called after generation of output.        
        /// </summary>
        void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // The loaded template's DOM, cast to the MSHTML document type that the generators work
            // on.
            var doc = browser.Document as HTMLDocument;

            // An ID outside 1 to 3, for example 4, records an error and writes no file, so
            // outputFile stays empty and the caller's polling loop waits out its full time.
            if (!ReportType.ContainsKey(reportOutput.ReportTypeId))
            {
                LastError = "Unsupported report type of ID: " + reportOutput.ReportTypeId;
                return;
            }
            // The generators change the loaded DOM in place. A generator that fails has set
            // LastError, and no file is written.
            switch (ReportType[reportOutput.ReportTypeId])
            {
                // Each generator returns false after recording LastError; returning early skips
                // the file write below, so the caller sees no output path for this key.
                case InternalReportType.Simple:
                    if (!GenerateSimpleReport(doc))
                    {
                        return;
                    }
                    break;
                case InternalReportType.Comparison:
                    if (!GenerateComparisonReport(doc))
                    {
                        return;
                    }
                    break;
                case InternalReportType.ScoringMatrix:
                    if (!GenerateMatrixReport(doc))
                    {
                        return;
                    }
                    break;
            }

            // Output the whole html file.
            var outputContent = doc.documentElement.innerHTML;

            // Create an output file.        
            outputFile = RendererCommon.GenerateUniqueFileName(templateFile, outputDirectory, "");
            // The string is the markup inside the root element, so the root tag itself is not
            // written. outputFile is assigned before this write, but the polling loop only checks
            // it after this handler returns.
            File.WriteAllText(outputFile, outputContent);

            // Each accompanying file is copied under its own file name into the output directory,
            // overwriting an existing file; two sources with the same file name leave only the
            // last one copied.
            if(accompanyingFiles != null)
            {
                foreach(var file in accompanyingFiles)
                {
                    var dest = Path.Combine(outputDirectory, Path.GetFileName(file));
                    File.Copy(file, dest, true);
                }
            }
            // Marks this pass as finished once the file and any copies exist.
            htmlParseDone.Set();
        }
        
        /// <summary>
        /// Generate HTML for a matrix report
        /// </summary>        
        private bool GenerateMatrixReport(HTMLDocument doc)
        {
            // Stays true unless the try block throws.
            var output = true;            
            var body = doc.body as HTMLBodyClass;            
            var rows = body.getElementsByTagName("tr");
            HTMLTable table = null;
            // Brace characters stripped from both ends of a placeholder's text.
            var Curley = new[] { '{', '}' };
            try
            {
                foreach (IHTMLElement element in rows)
                {
                    if (element is HTMLTableRowClass)
                    {
                        var row = element as HTMLTableRowClass;
                        foreach (IHTMLElement cell in row.cells)
                        {                            
                            if (cell is HTMLTableCellClass)
                            {
                                var td = cell as HTMLTableCellClass;
                                // A placeholder is a cell whose entire text starts with "{" and
                                // ends with "}", such as "{ScoringMatrix}".
                                if (!string.IsNullOrEmpty(td.innerText) && td.innerText.StartsWith("{") && td.innerText.EndsWith("}"))
                                {

                                    // Trimming then lower-casing makes the match case-insensitive:
                                    // "{ScoringMatrix}" becomes "scoringmatrix". Trim removes
                                    // every leading and trailing brace, so "{{scoringmatrix}}"
                                    // matches too.
                                    var attribProp = td.innerText.Trim(Curley).ToLower();
                                    if (attribProp == "scoringmatrix")
                                    {                                        
                                        // The placeholder text is cleared so only the generated
                                        // table remains in the cell.
                                        td.innerText = "";
                                        // Items with ColumnNumber above zero become columns and
                                        // items with RowNumber above zero become rows, each in
                                        // ascending order. An item with both appears on both axes;
                                        // an item with neither is not shown.
                                        var columnItems = reportOutput.OutputItems.Where(p => p.ColumnNumber > 0).OrderBy(p => p.ColumnNumber).ToList();
                                        var rowItems = reportOutput.OutputItems.Where(p => p.RowNumber > 0).OrderBy(p => p.RowNumber).ToList();

                                        // The matrix is built as a new table nested inside the
                                        // placeholder cell.
                                        var tableElem = doc.createElement("table");
                                        td.appendChild(tableElem as IHTMLDOMNode);
                                        table = tableElem as HTMLTable;                                        
                                        var tr = doc.createElement("tr");
                                        var firstRow = tr as HTMLTableRow;
                                        // Empty corner cell above the row titles, so column titles
                                        // line up with their value cells.
                                        var firstTd = doc.createElement("td");
                                        ((DispHTMLTableRow)firstRow).appendChild(firstTd as IHTMLDOMNode);
                                        // One header cell per column item, titled with
                                        // Criteria.Name set as innerHTML, so markup in a name is
                                        // parsed as HTML.
                                        foreach (var columnTitle in columnItems)
                                        {                                                
                                            var newTd = doc.createElement("td") as IHTMLDOMNode;
                                            ((DispHTMLTableRow)firstRow).appendChild(newTd);
                                            var title = newTd as HTMLTableCellClass;
                                            title.innerHTML = columnTitle.Criteria.Name;
                                        }
                                        ((DispHTMLTable)table).appendChild(tr as IHTMLDOMNode);

                                        // One row per row item: a title cell followed by one value
                                        // cell per column item.
                                        foreach (var rowItem in rowItems)
                                        {
                                            var tr2 = doc.createElement("tr") as IHTMLDOMNode;
                                            var td2 = doc.createElement("td") as IHTMLDOMNode;
                                            tr2.appendChild(td2);
                                            var rowTitle = td2 as HTMLTableCellClass;
                                            rowTitle.innerHTML = rowItem.Criteria.Name;

                                            // Each cell counts the entries of the row item's
                                            // MatchedIds for this key that also occur in the
                                            // column item's MatchedIds. Example: row [1, 2, 3] and
                                            // column [2, 3, 5] give "2"; row [2, 2] and column [2]
                                            // give "2", because duplicates in the row list each
                                            // count.
                                            foreach (var columnOutputItem in columnItems)
                                            {
                                                var td3 = doc.createElement("td") as IHTMLDOMNode;
                                                tr2.appendChild(td3);
                                                var newcell = td3 as HTMLTableCellClass;                                                           
                                                // Score[key] throws if an item has no entry for the
                                                // current key; the catch below turns that into a
                                                // false result.
                                                var matchedIds = rowItem.Score[key].MatchedIds;
                                                var commonIds = matchedIds.Where(v => columnOutputItem.Score[key].MatchedIds.Contains(v));
                                                var common = commonIds.ToList();                                                
                                                newcell.innerHTML = common.Count.ToString();                                                
                                            }
                                            ((DispHTMLTable)table).appendChild(tr2);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The DOM may already be partly changed, but the false result stops
                // browser_LoadCompleted from writing it.
                LastError = ex.Message;
                output = false;
            }
            return output;
        }        

        /// <summary>
        /// Generate HTML for a comparison report.
        /// </summary>        
        private bool GenerateComparisonReport(HTMLDocument doc)
        {
            // Stays true unless the try block throws.
            var output = true;            
            var body = doc.body as HTMLBodyClass;            
            var rows = body.getElementsByTagName("tr");
            var Curley = new[] { '{', '}' };
            HTMLTable table = null;
            try
            {
                foreach (IHTMLElement element in rows)
                {
                    if (element is HTMLTableRowClass)
                    {
                        var row = element as HTMLTableRowClass;
                        foreach (IHTMLElement cell in row.cells)
                        {
                            if (cell is HTMLTableCellClass)
                            {
                                var td = cell as HTMLTableCellClass;
                                if (!string.IsNullOrEmpty(td.innerText) && td.innerText.StartsWith("{") && td.innerText.EndsWith("}"))
                                {

                                    var attribProp = td.innerText.Trim(Curley).ToLower();
                                    // This generator uses the same placeholder name as the matrix
                                    // report, matched case-insensitively after braces are trimmed.
                                    if (attribProp == "scoringmatrix")
                                    {                                        
                                        td.innerText = "";
                                        var tableElem = doc.createElement("table");
                                        td.appendChild(tableElem as IHTMLDOMNode);
                                        table = tableElem as HTMLTable;
                                        var tr = doc.createElement("tr");
                                        var firstRow = tr as HTMLTableRow;
                                        var firstTd = doc.createElement("td");
                                        ((DispHTMLTableRow)firstRow).appendChild(firstTd as IHTMLDOMNode);
                                        var projectKeys = new List<string>();
                                        // Columns come from the first output item's
                                        // FullScoresByProject keys, in that dictionary's
                                        // enumeration order. With no output items, indexing [0]
                                        // throws and the method returns false.
                                        foreach (var projectKey in reportOutput.OutputItems[0].FullScoresByProject.Keys)
                                        {
                                            projectKeys.Add(projectKey);
                                        }                                        
                                        foreach(var projKey in projectKeys)
                                        {
                                            var newTd = doc.createElement("td") as IHTMLDOMNode;
                                            ((DispHTMLTableRow)firstRow).appendChild(newTd);
                                            var title = newTd as HTMLTableCellClass;
                                            // The header shows only the last path segment of each
                                            // key, so "C:\work\alpha.proj" is titled "alpha.proj".
                                            title.innerHTML = Path.GetFileName(projKey);
                                        }
                                        ((DispHTMLTable)table).appendChild(tr as IHTMLDOMNode);

                                        // One row per output item, titled with its Criteria.Name.
                                        foreach (var ri in reportOutput.OutputItems)
                                        {

                                            var tr2 = doc.createElement("tr") as IHTMLDOMNode;
                                            var td2 = doc.createElement("td") as IHTMLDOMNode;
                                            tr2.appendChild(td2);
                                            var critTd = td2 as HTMLTableCellClass;
                                            critTd.innerHTML = ri.Criteria.Name;
                                            foreach (var projKey in projectKeys)
                                            {
                                                // Every item must have an entry for each key taken
                                                // from the first item; a missing key throws and the
                                                // method returns false.
                                                var scores = ri.FullScoresByProject[projKey];
                                                foreach (var score in scores)
                                                {
                                                    // Only scores whose CriteriaId equals the item's
                                                    // Criteria.FilterId produce a cell. A project with
                                                    // no such score adds no cell, so later values in
                                                    // that row shift left; several matches add several
                                                    // cells.
                                                    if (score.CriteriaId == ri.Criteria.FilterId)
                                                    {
                                                        var td3 = doc.createElement("td") as IHTMLDOMNode;
                                                        tr2.appendChild(td3);
                                                        var newcell = td3 as HTMLTableCellClass;                                                            
                                                        // "f1" keeps one decimal place using the current
                                                        // culture, so 7.46 shows as "7.5" and 7 as "7.0".
                                                        newcell.innerHTML = score.Raw.ToString("f1");
                                                    }
                                                }
                                            }
                                            ((DispHTMLTable)table).appendChild(tr2);
                                        }

                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                output = false;
            }
            return output;
        }

        /// <summary>
        /// Generates HTML for a simple report with multiple items.
        /// </summary>        
        private bool GenerateSimpleReport(HTMLDocument doc)
        {            
            var body = doc.body as HTMLBodyClass;                        
            var rows = body.getElementsByTagName("tr");            
            var Curley = new[] { '{', '}' };
            // Once set it is never reset, so only the first row that holds a recognised property
            // placeholder is expanded into item rows.
            var propertiesInRow = false;
            // Also never reset; after the first recognised name it stays true for every later
            // cell.
            var attributePresent = false;                    
            var output = true;            
            // Lookup from Criteria.Name to item for "{Item:property}" placeholders. It is built
            // before the try block, so an exception here, such as from two items with the same
            // name, is not handled by this method's catch.
            var itemsSearch = reportOutput.OutputItems.ToDictionary(p => p.Criteria.Name, p => p);
            
            try
            {                
                foreach (IHTMLElement element in rows)
                {                    
                    if (element is HTMLTableRowClass)
                    {                        
                        var row = element as HTMLTableRowClass;
                        foreach (IHTMLElement cell in row.cells)
                        {                            
                            if (cell is HTMLTableCellClass)
                            {                                
                                var td = cell as HTMLTableCellClass;
                                if (!string.IsNullOrEmpty(td.innerText) && td.innerText.StartsWith("{") && td.innerText.EndsWith("}"))
                                {
                                    // Check if attributes are being used.
                                    var index = td.innerText.IndexOf(":");
                                    // A colon selects the single-item form. Example: "{Build
                                    // Time:Score}" gives attrib "Build Time" and attribProp
                                    // "Score", which is lower-cased to "score".
                                    if (index > -1)
                                    {
                                        // Only braces are trimmed, not spaces, so "{ Build Time
                                        // :score}" looks up " Build Time " with its spaces.
                                        var attrib = td.innerText.Substring(0, index).Trim(Curley);
                                        var attribProp = td.innerText.Substring(index + 1, td.innerText.Length - index - 1).Trim(Curley);                                        
                                        // The name must match a Criteria.Name exactly, including
                                        // case; an unknown name throws and the method returns
                                        // false.
                                        var currentItem = itemsSearch[attrib];                                       
                                        // The placeholder is replaced by the text of that one
                                        // item's property for the current project key.
                                        td.innerText = RendererCommon.GetFieldText(attribProp.ToLower(), InternalReportType.Simple, currentItem, key);
                                    }
                                    else
                                    {
                                        // Without a colon the placeholder is a bare property name,
                                        // marking its row as a template to repeat for every output
                                        // item.
                                        var attribute = td.innerText.Trim(Curley).ToLower();
                                        // Seven property names are recognised; any other name
                                        // leaves attributePresent unchanged.
                                        switch (attribute)
                                        {
                                            case "name":
                                                attributePresent = true;
                                                break;
                                            case "description":
                                                attributePresent = true;
                                                break;
                                            case "count":
                                                attributePresent = true;
                                                break;
                                            case "threshold1":
                                                attributePresent = true;
                                                break;
                                            case "threshold2":
                                                attributePresent = true;
                                                break;
                                            case "gradetype":
                                                attributePresent = true;
                                                break;
                                            case "score":
                                                attributePresent = true;
                                                break;                                            
                                        }
                                        // The first recognised name triggers expansion of its
                                        // whole row; no later row is expanded because
                                        // propertiesInRow stays true.
                                        if (attributePresent && !propertiesInRow)
                                        {
                                            propertiesInRow = true;
                                            // Requested properties are here. Generate as many rows as ReportOutputItem's
                                            // with properties, in the order of reportOutputItems                                            
                                            var propertyNames = new List<string>();
                                            // Every cell of the template row contributes a
                                            // property name in cell order, recognised or not.
                                            // Example: cells "{Name}" and "{Score}" give ["name",
                                            // "score"].
                                            var tdElems = row.getElementsByTagName("td");                                            
                                            foreach (var tdElem in tdElems)
                                            {
                                                if (tdElem is HTMLTableCellClass)
                                                {
                                                    var tdItem = tdElem as HTMLTableCellClass;
                                                    propertyNames.Add(tdItem.innerText.Trim(Curley).ToLower());
                                                }
                                            }

                                            // Property names are in the list. Now build the table.
                                            var bFirst = true;
                                            // already have first row.                                           
                                            IHTMLElementCollection collection = null;
                                            // The first item fills the template row itself; every
                                            // further item gets a new row with one cell per
                                            // property name.
                                            foreach (var ri in reportOutput.OutputItems)
                                            {
                                                if (bFirst)
                                                {
                                                    bFirst = false;
                                                    collection = row.getElementsByTagName("td");
                                                }
                                                else
                                                {
                                                    var newRow = doc.createElement("tr") as IHTMLDOMNode;
                                                    foreach (var propname in propertyNames)
                                                    {
                                                        var newCell = doc.createElement("td") as IHTMLDOMNode;
                                                        newRow.appendChild(newCell);
                                                    }
                                                    // New rows are appended to the end of the template
                                                    // row's parent section, so they follow that
                                                    // section's last row rather than directly after the
                                                    // template. If the parent is not a section, the row
                                                    // is filled but never inserted.
                                                    if (element.parentElement is HTMLTableSectionClass)
                                                    {
                                                        var pelem = element.parentElement as HTMLTableSectionClass;
                                                        pelem.appendChild(newRow);
                                                    }
                                                    // The new row's cells are filled by the same loop
                                                    // that fills the template row.
                                                    collection = (newRow as HTMLTableRowClass).getElementsByTagName("td");
                                                }                                                
                                                // Cells and property names are paired by position:
                                                // the nth cell receives the nth property of the
                                                // item.
                                                var index2 = 0;
                                                foreach (IHTMLElement el in collection)
                                                {
                                                    if (el is HTMLTableCellClass)
                                                    {
                                                        var newcell = el as HTMLTableCellClass;                                                       
                                                        // Example: with names ["name", "score"] and three
                                                        // items, the template row shows item 1, and two
                                                        // appended rows show items 2 and 3.
                                                        newcell.innerText = RendererCommon.GetFieldText(propertyNames[index2], InternalReportType.Simple, ri, key);
                                                        index2++;
                                                    }
                                                }                                                
                                            }
                                        }
                                    }
                                }
                            }
                        }                        
                    }                    
                }
            }
            catch (Exception ex)
            {
                // The DOM may be partly filled, but the false result stops browser_LoadCompleted
                // from writing it.
                LastError = ex.Message;
                // Unlike the other two generators, this one also signals htmlParseDone when it
                // fails.
                htmlParseDone.Set();                
                output = false;
            }                        
            return output;
        }                
       
        /// <summary>
        /// Handles the browser's Initialized event and releases the wait in GenerateHTMLFile, which
        /// navigates only after this has run.
        /// </summary>
        void browser_Initialized(object sender, EventArgs e)
        {            
            htmlLoadDone.Set();            
        }        
    }
}
