/*
 * Turns a JSON snapshot of a visual unit's table into a single-sheet .xlsx workbook, hands the
 * bytes to object storage, and returns the stored object's guid with the sheet name.
 * SaveVisualUnitAsExcel parses the JSON and looks for headers, content and footer under several
 * alternative property names, either at the root or under ComputedData. It flattens each of these
 * into lists of strings, using GetCellText for every cell. Nested headers become several header
 * rows with merged cells, and content rows can be sorted by one column using the typed keys that
 * GetSortableValue derives; footers follow the content. The workbook goes through a temporary file
 * on disk before its bytes reach AbstractionBL.CreateObject. The local functions share root,
 * headerRows and totalColumns, so headers must be built before any row is normalized or written.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Instances hold no fields; all state of one export lives in the locals of
    /// SaveVisualUnitAsExcel.
    /// </summary>
    public class ExportBL
    {
        /// <summary>
        /// Each of these messages is also a key in Validation_err_message_hints, so a thrown
        /// FoundationsException can carry the message and its matching user hint together.
        /// </summary>
        public const string ERR_EXPORTREPORT_NOT_FOUND = "No Report found to export.";
        public const string ERR_REPORT_DATA_NOT_FOUND = "Retrieving report data failed.";
        public const string ERR_EXPORTREPORT_CREATION_FAILED = "Creating export report failed.";
        public const string ERR_EXPORTREPORT_BAD_REQUEST = "Invalid Input.";

        /// <summary>
        /// Maps each error message above to a retry hint; hints are looked up by the same constant
        /// that is thrown, so a new message constant needs an entry here or the dictionary lookup
        /// throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>
{
    { ERR_EXPORTREPORT_NOT_FOUND, "Try to export again." },
    { ERR_REPORT_DATA_NOT_FOUND, "Try again after sometime." },
    { ERR_EXPORTREPORT_CREATION_FAILED, "Try again after sometime." },
    { ERR_EXPORTREPORT_BAD_REQUEST, "Try again after sometime." }
};
        /*
        ***********************************************************************
        * Method Name	: SaveVisualUnitAsExcel
         * Description	: Gets visual unit content in Json format and saves it to excel file
                           and also returns a guid. 
        * Inputs		: 
       * Return Values	: DTO_ExcelReport - returns guid and generated exported file name 
       * 
        **************************************************************************
        */

        /// <summary>
        /// Gets visual unit content in Json format and saves it to excel file
        /// and also returns a guid.
        /// </summary>
        /// <param name="visualUnitId"></param>
        /// <param name="reportdata"></param>
        /// <param name="sortcolumn"></param>
        /// <param name="sortorder"></param>
        /// <returns></returns>
        /// <exception cref="FoundationsException"></exception>
        public DTO_ExcelReport SaveVisualUnitAsExcel(int visualUnitId, string reportdata, string sortcolumn = "", string sortorder = "")
        {
            // Holds the workbook bytes read back from the temporary file; it stays null until the
            // workbook has been written.
            byte[] byteArray = null;
            Guid guid = Guid.NewGuid();
            // Naming the temporary file after a fresh guid keeps concurrent exports from writing
            // to the same path; the same name is later passed to storage as fromFile.
            string tempFileName = $"{guid.ToString()}.xlsx";
            string filePath = "C:\\Temp\\" + tempFileName;  // Temporary file path while creating the Excel file using NPOI

            // root, headerRows, sortColumnIndex and totalColumns are captured by the local
            // functions below, so they must be set before those functions run: root after parsing,
            // headerRows and totalColumns after the header pass.
            JToken root = null;
            List<List<string>> headerRows = null;
            int sortColumnIndex = 0;
            int totalColumns = 0;

            // Looks up the first matching path, either at the root or under "ComputedData"
            JToken FindToken(params string[] paths)
            {
                // Paths are tried in the given order, and for each one the root is checked before
                // the ComputedData child, so an earlier path found only under ComputedData wins
                // over a later path at the root.
                foreach (var path in paths)
                {
                    var found = root.SelectToken(path);
                    if (found != null) return found;
                    var computedData = root["ComputedData"];
                    if (computedData != null)
                    {
                        found = computedData.SelectToken(path);
                        if (found != null) return found;
                    }
                }
                // Null means no path matched anywhere; callers then try their own fallbacks.
                return null;
            }

            // Fills the header rows from a (possibly nested) header token and returns the next free column index
            int BuildHeaderRows(JToken token, int columnIndex, int currentRowIndex, Dictionary<int, int> columnDepths)
            {
                // Returning the same index for a null token means it takes no column.
                if (token == null) return columnIndex;

                // columnDepths keeps, for each column, the deepest header row (counted from one)
                // that has written a label into it.
                if (!columnDepths.ContainsKey(columnIndex)) columnDepths[columnIndex] = currentRowIndex + 1;
                else columnDepths[columnIndex] = Math.Max(columnDepths[columnIndex], currentRowIndex + 1);

                while (headerRows.Count <= currentRowIndex) headerRows.Add(new List<string>());
                while (headerRows[currentRowIndex].Count <= columnIndex) headerRows[currentRowIndex].Add(string.Empty);

                // A plain string is a leaf header: it fills one cell at the current row and column
                // and advances the column by one. Underscores are removed, so "Unit_Code" becomes
                // "UnitCode".
                if (token.Type == JTokenType.String)
                {
                    var label = token.ToString();
                    if (!string.IsNullOrEmpty(label)) label = label.Replace("_", "").Trim();
                    headerRows[currentRowIndex][columnIndex] = label;
                    return columnIndex + 1;
                }
                else if (token.Type == JTokenType.Object)
                {
                    // An object header is a group: only its first property is used, its name
                    // becomes the group label, and its value supplies the sub-headers one row
                    // lower.
                    var headerObj = (JObject)token;
                    var firstProp = headerObj.Properties().FirstOrDefault();
                    // An empty object still takes one column, left as an empty cell.
                    if (firstProp == null) return columnIndex + 1;

                    var label = firstProp.Name;
                    if (!string.IsNullOrEmpty(label)) label = label.Replace("_", "").Trim();
                    headerRows[currentRowIndex][columnIndex] = label;

                    // With an array of children, each child is laid out on the next row starting
                    // at the group's column, so the group spans as many columns as its children
                    // use. Example: Headers ["A", {"Group": ["B","C"]}, "D"] give row 0 as A,
                    // Group, (empty), D and, after padding, row 1 as (empty), B, C, (empty).
                    if (firstProp.Value.Type == JTokenType.Array)
                    {
                        var children = (JArray)firstProp.Value;
                        int nextColumn = columnIndex;
                        foreach (var child in children)
                        {
                            while (headerRows.Count <= currentRowIndex + 1) headerRows.Add(new List<string>());
                            nextColumn = BuildHeaderRows(child, nextColumn, currentRowIndex + 1, columnDepths);
                        }
                        while (headerRows[currentRowIndex].Count <= nextColumn - 1) headerRows[currentRowIndex].Add(string.Empty);
                        // The returned column is one past the last child, so the next sibling
                        // starts to the right of the whole group; in the example above D lands at
                        // column 3.
                        return nextColumn;
                    }
                    // A single non-array value under the label, such as {"Total": "Sum"}, is
                    // placed directly below the label in the same column.
                    return BuildHeaderRows(firstProp.Value, columnIndex, currentRowIndex + 1, columnDepths);
                }
                else if (token.Type == JTokenType.Array)
                {
                    // An array nested in the header list is flattened into the same row, each
                    // element taking the columns after the previous one.
                    int nextColumn = columnIndex;
                    foreach (var child in (JArray)token)
                    {
                        nextColumn = BuildHeaderRows(child, nextColumn, currentRowIndex, columnDepths);
                    }
                    return nextColumn;
                }
                else
                {
                    // Numbers, booleans and other scalar tokens are treated like string leaves,
                    // using their JSON text.
                    var label = token.ToString();
                    if (!string.IsNullOrEmpty(label)) label = label.Replace("_", "").Trim();
                    headerRows[currentRowIndex][columnIndex] = label;
                    return columnIndex + 1;
                }
            }

            // Pads or trims a row to the total number of columns
            List<string> NormalizeRow(List<string> r)
            {
                // NormalizeRow is applied only to footer rows, so every footer row is written with
                // exactly totalColumns cells, while content rows of the wrong length are skipped
                // instead. A null row becomes a row of empty strings.
                if (r == null) return Enumerable.Repeat(string.Empty, totalColumns).ToList();
                if (r.Count < totalColumns)
                {
                    var padded = new List<string>(r);
                    padded.AddRange(Enumerable.Repeat(string.Empty, totalColumns - r.Count));
                    return padded;
                }
                // Cells beyond the header width are dropped; for example, a 5-cell footer under 4
                // headers loses its last cell.
                if (r.Count > totalColumns) return r.Take(totalColumns).ToList();
                return r;
            }

            // The DTO is filled only on success; any failure leaves through the catch block below.
            DTO_ExcelReport dto_ExcelReport = new DTO_ExcelReport();
            try
            {
                TracerHelper.Info("SaveVisualUnitAsExcel method initiated.", "Platform", "SaveVisualUnitAsExcel");

                // Create a new Excel workbook and sheet
                var workbook = new XSSFWorkbook();
                // The sheet is created with a placeholder name and renamed once the visual unit
                // name has been cleaned.
                var sheet = workbook.CreateSheet("temp");



                // The visual unit record supplies the sheet name and, later, the file name given
                // to storage.
                DTO_VisualUnit dTO_VisualUnit = VisualUnitBL.GetVisualUnit(visualUnitId); // Get the name for the workbook
                                                                                          // Set the worksheet name based on the visual unit name (trimmed and Excel-limited to 31 chars)
                string sheetName = "temp";
                if (dTO_VisualUnit != null && !string.IsNullOrEmpty(dTO_VisualUnit.Name))
                {
                    // Example: a name " Sales <Q1> [draft] " is trimmed, then becomes "Sales
                    // LTQ1GT [draft]", and then "Sales LTQ1GT draft" once the brackets are
                    // removed.
                    sheetName = dTO_VisualUnit.Name.Trim();
                }
                // Replace < and > with "LT" and "GT" respectively
                sheetName = sheetName.Replace("<", "LT").Replace(">", "GT");
                // Strip characters that are invalid in file names
                // Also remove any leading/trailing quotes
                var validSheetName = new string(sheetName.Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
                // Remove brackets which are invalid in Excel sheet names
                validSheetName = validSheetName.Replace("[", "").Replace("]", "");
                // Only leading and trailing apostrophes are trimmed; apostrophes inside the name
                // are kept.
                validSheetName = validSheetName.Trim('\'');
                // Fallback if everything was stripped
                if (string.IsNullOrWhiteSpace(validSheetName))
                {
                    // This fallback also covers a visual unit name made only of characters that
                    // were removed above.
                    validSheetName = "xlsx";
                }
                // Excel limit is 31 characters
                if (validSheetName.Length > 31)
                {
                    // Truncation happens after cleaning, so the 31-character limit applies to the
                    // final name.
                    validSheetName = validSheetName.Substring(0, 31);
                }

                // Assign the workbook name (sheet name in Excel terms)
                sheet.Workbook.SetSheetName(0, validSheetName);

                // Parse incoming JSON
                try { root = JToken.Parse(reportdata); }
                catch (Exception jsonEx)
                {
                    // Unparseable JSON is reported to the caller as a data retrieval failure
                    // rather than as a bad request, and the parser's message goes only to the
                    // trace log.
                    TracerHelper.Info($"SaveVisualUnitAsExcel: invalid JSON input. {jsonEx.Message}", "Platform", "SaveVisualUnitAsExcel");
                    throw new FoundationsException(ERR_REPORT_DATA_NOT_FOUND, Validation_err_message_hints[ERR_REPORT_DATA_NOT_FOUND], false);
                }

                // Read header
                var headersNode = FindToken("Headers", "ComputedData.Headers");

                headerRows = new List<List<string>>();
                totalColumns = 0;

                // An array of headers may be nested and so produce several header rows; a single
                // object instead gives one flat header row of its property names.
                if (headersNode != null && headersNode.Type == JTokenType.Array)
                {
                    var headersArray = (JArray)headersNode;
                    var columnDepths = new Dictionary<int, int>(); // track max depth per column
                    // Each root header starts at the column after the previous one, so
                    // maxRootIndex ends as the total width of the header tree.
                    var maxRootIndex = 0;

                    foreach (var headerToken in headersArray)
                    {
                        maxRootIndex = BuildHeaderRows(headerToken, maxRootIndex, 0, columnDepths);
                    }

                    // ensure every header row has the same number of columns
                    totalColumns = headerRows.Count > 0 ? headerRows.Max(row => row.Count) : 0;
                    if (totalColumns == 0 && maxRootIndex > 0) totalColumns = maxRootIndex;
                    // Padding every header row to the widest one lets later code index
                    // headerRows[r][c] for any c below totalColumns.
                    foreach (var hr in headerRows)
                    {
                        while (hr.Count < totalColumns) hr.Add(string.Empty);
                    }
                }

                else if (headersNode != null && headersNode.Type == JTokenType.Object)
                {
                    // single header object (e.g. { "EncounterID": "a", "UnitCode": "2", ... })
                    var cols = new List<string>();
                    // Only property names are used and the values are ignored; for example,
                    // {"Encounter_ID": "a", "UnitCode": "2"} gives the columns EncounterID and
                    // UnitCode.
                    foreach (var prop in ((JObject)headersNode).Properties())
                    {
                        var colName = prop.Name;
                        if (!string.IsNullOrEmpty(colName))
                            colName = colName.Replace("_", "")
                                             .Trim();
                        cols.Add(colName);
                    }
                    headerRows.Add(cols);
                    totalColumns = cols.Count;
                }

                // Read Data
                var dataNode = FindToken("contentArrayObj", "contentArray", "Content", "ComputedData.contentArrayObj", "ComputedData.Content", "ComputedData.contentArray");

                // The footer lookup is independent of the content lookup, so a payload may have
                // footers without content and the other way round.
                var footerNode = FindToken("footerArrayObj", "footerArray", "footer", "Footers", "ComputedData.footerArrayObj", "ComputedData.footerArray", "ComputedData.footer");

                // Additional attempt: in some payloads the whole table is under root -> "ComputedData"

                if (dataNode == null && root.Type == JTokenType.Object)
                {
                    // Reached only when no FindToken path matched content. Here content and footer
                    // are read as direct children of ComputedData, and footerNode is reassigned
                    // from this lookup, which can replace a footer found earlier at the root.
                    var computed = root["ComputedData"];
                    if (computed != null)
                    {
                        dataNode = computed["contentArrayObj"] ?? computed["contentArray"] ?? computed["Content"];
                        footerNode = computed["footerArrayObj"] ?? computed["footerArray"] ?? computed["footer"] ?? computed["Footers"];
                    }
                }

                if (dataNode == null)
                {
                    // The last fallback also accepts a root property named "data", which no
                    // earlier lookup tried.
                    dataNode = root["contentArrayObj"] ?? root["contentArray"] ?? root["Content"] ?? root["data"];
                }

                var contentRows = new List<List<string>>();

                var footerRows = new List<List<string>>();

                // Normalize data node into List<List<string>>
                if (dataNode != null)
                {
                    // Every shape of content is flattened into string rows. Each cell goes through
                    // GetCellText, so a cell can be a plain value or an object carrying a "value"
                    // property.
                    if (dataNode.Type == JTokenType.Array)
                    {
                        foreach (var item in (JArray)dataNode)
                        {
                            // Only C# nulls are skipped here; a JSON null inside the array is a
                            // token of its own and falls to the scalar fallback below.
                            if (item == null) continue;

                            // 1. Handle direct Array rows [ { "value": "Asset src", ... }, ... ]
                            if (item.Type == JTokenType.Array)
                            {
                                var rowVals = new List<string>();
                                foreach (var cell in (JArray)item)
                                {
                                    rowVals.Add(ExportBL.GetCellText(cell));
                                }
                                contentRows.Add(rowVals);
                            }
                            // 2. Handle Rows presented as Objects { "0": {...}, "1": {...} } OR { "col1": "val1", ... }
                            else if (item.Type == JTokenType.Object)
                            {
                                var obj = (JObject)item;

                                // Check if this object looks like a map of index -> content (numeric keys)
                                bool isIndexedObjectRow = obj.Properties().All(p => Regex.IsMatch(p.Name, @"^\d+$"));

                                if (isIndexedObjectRow)
                                {
                                    // Sort by index key to maintain order
                                    var sortedRow = obj.Properties().OrderBy(p => int.Parse(p.Name));
                                    var rowVals = new List<string>();
                                    foreach (var prop in sortedRow)
                                    {
                                        rowVals.Add(ExportBL.GetCellText(prop.Value));
                                    }
                                    contentRows.Add(rowVals);
                                }
                                else
                                {
                                    // 3. Handle Rows presented as Objects with named keys { "EncounterID": "val", ... }
                                    // This handles cases where the UI sends a flat row object
                                    var rowVals = new List<string>();
                                    // Named-key rows keep the JSON property order and are never
                                    // matched to columns by name, so their properties must appear
                                    // in header order.
                                    foreach (var prop in obj.Properties())
                                    {
                                        rowVals.Add(ExportBL.GetCellText(prop.Value));
                                    }
                                    contentRows.Add(rowVals);
                                }
                            }
                            // 4. Fallback for simple strings
                            else
                            {
                                // A scalar item becomes a one-cell row, which is written only when
                                // the table has exactly one column.
                                contentRows.Add(new List<string> { item.ToString() });
                            }
                        }
                    }
                    else if (dataNode.Type == JTokenType.Object)
                    {
                        // object keyed by index -> each property corresponds to a row
                        var obj = (JObject)dataNode;
                        // Digit keys sort numerically, and any other key sorts after them as
                        // int.MaxValue; OrderBy is stable, so named keys keep their JSON order
                        // among themselves.
                        var ordered = obj.Properties().OrderBy(p => {
                            if (Regex.IsMatch(p.Name, @"^\d+$")) return int.Parse(p.Name);
                            return int.MaxValue;
                        });
                        foreach (var prop in ordered)
                        {
                            var val = prop.Value;
                            // An array value is one row of cells; any other value becomes a
                            // one-cell row.
                            if (val.Type == JTokenType.Array)
                            {
                                var rowVals = new List<string>();
                                foreach (var c in (JArray)val) rowVals.Add(ExportBL.GetCellText(c));
                                contentRows.Add(rowVals);
                            }
                            else
                            {
                                // Handle single object rows within key
                                contentRows.Add(new List<string> { ExportBL.GetCellText(val) });
                            }
                        }
                    }
                }

                // Sort contentRows by the selected column (sorting applied on the full sorted dataset)
                if (contentRows != null && contentRows.Count > 0 && 
                    !string.IsNullOrWhiteSpace(sortcolumn) && 
                    !string.IsNullOrWhiteSpace(sortorder) && 
                    int.TryParse(sortcolumn.Trim(), out sortColumnIndex))
                {
                    // The sort runs only when sortcolumn parses as an integer and sortorder is not
                    // blank. Any order other than "desc" (case-insensitive) sorts ascending.
                    // Footer rows are never sorted.
                    string direction = sortorder.Trim().Equals("desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";
                    var sortedContentRows = contentRows
                        .OrderBy(row => row, Comparer<List<string>>.Create((a, b) => {
                            // A column index outside a row gives an empty string, which
                            // GetSortableValue marks invalid. An out-of-range index therefore
                            // makes all rows compare equal, and the stable OrderBy keeps the
                            // original order.
                            int cIdx = sortColumnIndex;
                            string cellA = (cIdx >= 0 && cIdx < (a?.Count ?? 0)) ? (a[cIdx] ?? "") : "";
                            string cellB = (cIdx >= 0 && cIdx < (b?.Count ?? 0)) ? (b[cIdx] ?? "") : "";

                            var sortedA = GetSortableValue(cellA);
                            var sortedB = GetSortableValue(cellB);

                            // Types are ranked before values: ascending puts blanks and "-" first,
                            // then dates, then numbers, then text, and descending reverses the
                            // whole order. Example: ascending gives "-", "12/1/2023", "5", "10",
                            // "apple"; descending gives "apple", "10", "5", "12/1/2023", "-".
                            if (!sortedA.IsValid && !sortedB.IsValid) return 0;
                            if (!sortedA.IsValid) return direction == "asc" ? -1 : 1;
                            if (!sortedB.IsValid) return direction == "asc" ? 1 : -1;

                            if (sortedA.Date != null && sortedB.Date != null)
                            {
                                // Dates compare by the sign of their millisecond difference, so
                                // equal dates return 0.
                                long diffMs = (long)(sortedA.Date.Value - sortedB.Date.Value).TotalMilliseconds;
                                return direction == "asc" ? Math.Sign(diffMs) : -Math.Sign(diffMs);
                            }
                            if (sortedA.Date != null) return direction == "asc" ? -1 : 1;
                            if (sortedB.Date != null) return direction == "asc" ? 1 : -1;
                            // Text values carry Numeric = PositiveInfinity, so any number sorts
                            // before any text here; two text values tie on Numeric and go on to
                            // the string comparison.
                            if (sortedA.Numeric < sortedB.Numeric) return direction == "asc" ? -1 : 1;
                            if (sortedA.Numeric > sortedB.Numeric) return direction == "asc" ? 1 : -1;

                            // Text is compared ordinally, ignoring case; two equal numbers both
                            // have empty String fields and return 0.
                            int strCmp = String.Compare(sortedA.String, sortedB.String, StringComparison.OrdinalIgnoreCase);
                            if (strCmp != 0) return direction == "asc" ? strCmp : -strCmp;
                            return 0;
                        }))
                        .ToList();
                    // The sorted list replaces contentRows, so the sheet is written in sorted
                    // order.
                    contentRows = sortedContentRows;
                }

                // Normalize footer node into footerRows similar to content rows
                if (footerNode != null)
                {
                    // Footer shapes are flattened with the same cell rules as content, plus a few
                    // footer-only shapes.
                    if (footerNode.Type == JTokenType.Array)
                    {
                        var fa = (JArray)footerNode;
                        // Heuristic: if array is an array of cell objects (each has 'value'), treat as single row
                        if (fa.Count > 0 && fa.All(i => i.Type == JTokenType.Object && ((JObject)i).Properties().Any(p => p.Name == "value")))
                        {
                            // When every element is an object with a "value" property, the whole
                            // array is one row; for example, [{"value":"Total"},{"value":"42"}]
                            // gives ["Total","42"]. Otherwise each element is its own row.
                            var rowVals = fa.Select(c => ExportBL.GetCellText(c)).ToList();
                            footerRows.Add(rowVals);
                        }
                        else
                        {
                            // Each element becomes one footer row, using the same array,
                            // indexed-object, named-object and scalar rules as content rows.
                            foreach (var item in fa)
                            {
                                if (item.Type == JTokenType.Array)
                                {
                                    footerRows.Add(((JArray)item).Select(c => ExportBL.GetCellText(c)).ToList());
                                }
                                else if (item.Type == JTokenType.Object)
                                {
                                    // indexed object rows
                                    var obj = (JObject)item;
                                    bool isIndexedObjectRow = obj.Properties().All(p => Regex.IsMatch(p.Name, @"^\d+$"));
                                    if (isIndexedObjectRow)
                                    {
                                        var sortedRow = obj.Properties().OrderBy(p => int.Parse(p.Name));
                                        footerRows.Add(sortedRow.Select(p => ExportBL.GetCellText(p.Value)).ToList());
                                    }
                                    else
                                    {
                                        footerRows.Add(obj.Properties().Select(p => ExportBL.GetCellText(p.Value)).ToList());
                                    }
                                }
                                else
                                {
                                    footerRows.Add(new List<string> { item.ToString() });
                                }
                            }
                        }
                    }
                    else if (footerNode.Type == JTokenType.Object)
                    {
                        // If object keys look like indices -> rows
                        var fo = (JObject)footerNode;
                        // An object whose keys are all digits is either one row of scalars or a
                        // set of rows. An empty object passes both checks and adds one empty row,
                        // which NormalizeRow pads.
                        bool isIndexedObject = fo.Properties().All(p => Regex.IsMatch(p.Name, @"^\d+$"));
                        if (isIndexedObject)
                        {
                            var ordered = fo.Properties().OrderBy(p => int.Parse(p.Name));
                            // if values are arrays or simple -> split preserving row arrays
                            if (ordered.All(p => p.Value.Type != JTokenType.Array && p.Value.Type != JTokenType.Object))
                            {
                                // single row as object properties -> create one row containing values in key order
                                footerRows.Add(ordered.Select(p => ExportBL.GetCellText(p.Value)).ToList());
                            }
                            else
                            {
                                // If any value is an array or an object, each key becomes a row:
                                // an array gives its cells and anything else a one-cell row. For
                                // example, {"0": ["Sum","9"], "1": "note"} gives two rows.
                                foreach (var prop in ordered)
                                {
                                    if (prop.Value.Type == JTokenType.Array) footerRows.Add(((JArray)prop.Value).Select(c => ExportBL.GetCellText(c)).ToList());
                                    else footerRows.Add(new List<string> { ExportBL.GetCellText(prop.Value) });
                                }
                            }
                        }
                        else
                        {
                            // Named-key single footer row
                            footerRows.Add(fo.Properties().Select(p => ExportBL.GetCellText(p.Value)).ToList());
                        }
                    }
                    else
                    {
                        // A scalar footer becomes a single cell in the first column, and
                        // NormalizeRow pads the rest.
                        footerRows.Add(new List<string> { footerNode.ToString() });
                    }
                }

                // Without usable headers, the width comes from the widest content or footer row
                // and the headers are named Column1, Column2 and so on. With no rows and no
                // headers there is nothing to export, and the method fails.
                if (headerRows == null || headerRows.Count == 0 || totalColumns == 0)
                {
                    // fallback: infer columns from data rows (contentRows or footerRows)
                    var maxCols = 0;
                    if (contentRows != null && contentRows.Count > 0) maxCols = Math.Max(maxCols, contentRows.Max(r => r.Count));
                    if (footerRows != null && footerRows.Count > 0) maxCols = Math.Max(maxCols, footerRows.Max(r => r.Count));
                    if (maxCols == 0)
                    {
                        throw new FoundationsException(ERR_REPORT_DATA_NOT_FOUND, Validation_err_message_hints[ERR_REPORT_DATA_NOT_FOUND], false);
                    }
                    var headerNames = new List<string>();
                    // Example: rows of 3 and 4 cells give Column1 to Column4, and the 3-cell
                    // content rows are then skipped at write time, because content rows must match
                    // totalColumns exactly.
                    for (int i = 0; i < maxCols; i++) headerNames.Add($"Column{i + 1}");
                    headerRows = new List<List<string>> { headerNames };
                    totalColumns = headerNames.Count;
                }

                // Write header rows with merging for columns that span multiple header depths
                int dataRowIndex = 0;
                // Header rows take the top of the sheet starting at row 0, and dataRowIndex keeps
                // counting, so content and footers follow directly beneath them.
                foreach (var headerRow in headerRows)
                {
                    var row = sheet.CreateRow(dataRowIndex++);
                    for (int c = 0; c < totalColumns; c++)
                    {
                        var cell = row.CreateCell(c);
                        var headerText = (c < headerRow.Count) ? headerRow[c] : string.Empty;
                        cell.SetCellValue(headerText);
                    }
                }

                // Merge vertical header cells where deeper levels are empty
                var headerRowCount = headerRows.Count;
                if (headerRowCount > 0)
                {
                    // Vertical merges: if level 0 has a value and deeper rows are empty, merge down
                    for (int c = 0; c < totalColumns; c++)
                    {
                        // A top-level label is merged downward only when every lower header row is
                        // empty in its column. In the example ["A", {"Group": ["B","C"]}, "D"], A
                        // and D span both header rows, while Group does not.
                        if (headerRows[0].Count > c && !string.IsNullOrEmpty(headerRows[0][c]))
                        {
                            var topVal = headerRows[0][c];
                            bool anyBelowHas = false;
                            int lastRow = 0;
                            for (int r = 1; r < headerRowCount; r++)
                            {
                                if (headerRows[r].Count > c)
                                {
                                    var val = headerRows[r][c] ?? string.Empty;
                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        // hit a label in a deeper row -> stop merging downward
                                        lastRow = r - 1;
                                        // A label found lower down cancels the vertical merge for
                                        // this column entirely, even if it is several rows below.
                                        anyBelowHas = true;
                                        break;
                                    }
                                }
                                // consider empty cell as continuing the merge
                                lastRow = r;
                            }

                            // lastRow > 0 requires at least two header rows, so a single header
                            // row never gets vertical merges.
                            if (!anyBelowHas && lastRow > 0)
                            {
                                var mergeRange = new CellRangeAddress(0, lastRow, c, c);
                                sheet.AddMergedRegion(mergeRange);
                            }
                        }
                    }

                    // Horizontal merges per header row: merge adjacent empty cells into nearest non-empty left cell
                    for (int r = 0; r < headerRowCount; r++)
                    {
                        // Each label is stretched right over the following empty cells. It stops
                        // before the next label in this row, or before the next column that has a
                        // label in any higher row. In the example, Group spans columns 1 to 2 of
                        // row 0 and stops before D.
                        var row = headerRows[r];
                        int col = 0;
                        while (col < row.Count && col < totalColumns)
                        {
                            if (!string.IsNullOrEmpty(row[col]))
                            {
                                // find the next non-empty label to the right
                                int start = col;
                                int end = start;
                                // find next non-empty after start
                                int nextNonEmpty = -1;
                                for (int t = start + 1; t < row.Count && t < totalColumns; t++)
                                {
                                    // Checking the higher rows keeps a lower-row label from
                                    // spreading under a neighbouring header; in the example, C in
                                    // row 1 does not extend into column 3 because D sits above it.
                                    if (!string.IsNullOrEmpty(row[t]) || Enumerable.Range(0, r).Any(p => headerRows[p].Count > t && !string.IsNullOrEmpty(headerRows[p][t]))) { nextNonEmpty = t; break; }
                                }
                                // if nextNonEmpty == -1 then label extends to end
                                if (nextNonEmpty > 0)
                                {
                                    end = nextNonEmpty - 1;
                                }
                                else
                                {
                                    // extend to last column in this row or total columns
                                    end = Math.Min(totalColumns - 1, row.Count - 1);
                                }

                                // Only spans of two or more columns are registered as merged
                                // regions.
                                if (end > start)
                                {
                                    var mergeRange = new CellRangeAddress(r, r, start, end);
                                    sheet.AddMergedRegion(mergeRange);
                                }
                                // Jumping to the end of the span means the cells it covers are not
                                // examined again; col++ below then moves to the next unvisited
                                // column.
                                col = end; // move pointer
                            }
                            col++;
                        }
                    }
                }

                // Write content rows (skip invalid/too-short rows)
                if (contentRows != null && contentRows.Count > 0)
                {
                    foreach (var row in contentRows)
                    {
                        var skipRow = false;
                        // A content row is written only when its cell count equals totalColumns
                        // exactly; shorter or longer rows are dropped, whereas footer rows are
                        // padded or trimmed.
                        if (row == null || !(row.Count == totalColumns))
                        {
                            skipRow = true;
                        }
                        if (skipRow)
                        {
                            continue;
                        }

                        var excelRow = sheet.CreateRow(dataRowIndex++);
                        for (int c = 0; c < totalColumns; c++)
                        {
                            var cell = excelRow.CreateCell(c);
                            cell.SetCellValue((row[c] ?? string.Empty));
                        }
                    }
                }

                // Write footer rows as regular rows
                if (footerRows != null && footerRows.Count > 0)
                {
                    foreach (var footerRow in footerRows)
                    {
                        // Footers are always written after all content rows, whatever the sort
                        // order.
                        var formatted = NormalizeRow(footerRow);
                        var excelRow = sheet.CreateRow(dataRowIndex++);
                        for (int c = 0; c < totalColumns; c++)
                        {
                            var cell = excelRow.CreateCell(c);
                            cell.SetCellValue(formatted[c] ?? string.Empty);
                        }
                    }
                }

                // Auto-size columns (be defensive for very wide tables)
                for (int c = 0; c < totalColumns && c < 50; c++)
                {
                    // Only the first 50 columns are auto-sized, and a failure to size any one
                    // column is ignored so that it cannot abort the export.
                    try { sheet.AutoSizeColumn(c); } catch { }
                }

                // Write the workbook to the temporary file
                using (var fs = new FileStream(filePath, FileMode.Create))
                {
                    // The workbook is written to the temporary file and then read back whole, so
                    // storage receives the complete file bytes in memory.
                    workbook.Write(fs, false);
                }

                // Read the Excel file into a byte array
                byteArray = File.ReadAllBytes(filePath);

                TracerHelper.Info("SaveVisualUnitAsExcel file saved at temporary location :" + filePath, "Platform", "SaveVisualUnitAsExcel");

                if (byteArray == null)
                {
                    throw new FoundationsException(ERR_EXPORTREPORT_NOT_FOUND, Validation_err_message_hints[ERR_EXPORTREPORT_NOT_FOUND], false);
                }

                // The stream wraps the bytes just read, and its length is also passed to storage
                // as the original file size.
                var ms = new MemoryStream(byteArray);

                DTO_ObjectStorageAbstraction dTo_Abstraction = new DTO_ObjectStorageAbstraction();
                dTo_Abstraction.functionalmodule = Helper.FunctionalModule.ExcelExports; //ExcleExport
                dTo_Abstraction.ms = ms; //responseBytes
                // Storage receives the visual unit name as it is, while the caller later gets the
                // cleaned sheet name.
                dTo_Abstraction.filename = dTO_VisualUnit.Name;
                dTo_Abstraction.encrypt = false;
                dTo_Abstraction.originalFileSize = ms.Length;
                dTo_Abstraction.fromFile = tempFileName;
                dTo_Abstraction.consumingtype = "xlsx"; //xlsx for excel file & zip for not

                //create the object
                dTo_Abstraction = AbstractionBL.CreateObject(dTo_Abstraction);

                // A null result from CreateObject is reported as the export report not being
                // found.
                if (dTo_Abstraction == null)
                {
                    throw new FoundationsException(ERR_EXPORTREPORT_NOT_FOUND, Validation_err_message_hints[ERR_EXPORTREPORT_NOT_FOUND], false);

                }
                // Optional: Delete the file from the temporary location if needed
                if (File.Exists(filePath))
                {
                    // Deletion happens only after storage has returned an object.
                    File.Delete(filePath);
                    TracerHelper.Info("Export Report Controller-Temporary file deleted from the location: " + filePath, "Platform", "SaveVisualUnitAsExcel");
                }
                Guid objGuid = dTo_Abstraction.guid;
                if (objGuid.ToString() == null)
                {
                    throw new FoundationsException(HttpStatusCode.InternalServerError, ERR_EXPORTREPORT_CREATION_FAILED, Validation_err_message_hints[ERR_EXPORTREPORT_CREATION_FAILED], false);
                }

                TracerHelper.Info("Export file created with a guid: " + dTo_Abstraction.guid.ToString(), "Platform", "SaveVisualUnitAsExcel");

                // Update the DTO with the generated guid and file name
                dto_ExcelReport.Guid = dTo_Abstraction.guid;
                // FileName is the cleaned sheet name, so it is never empty and at most 31
                // characters long.
                dto_ExcelReport.FileName = validSheetName; // Display only the sheet name (sanitized), not full path
                return dto_ExcelReport;
            }
            catch (Exception e)
            {
                // Every failure, including the FoundationsExceptions thrown above, is logged with
                // its message and then rethrown to the caller.
                TracerHelper.Info($"Exception in ExportBL.SaveVisualUnitAsExcel: {e.Message}", "Platform", "SaveVisualUnitAsExcel");
                throw e;
            }
        }

        /// <summary>
        /// Reduces one cell token to text. An object yields its "value" property if present,
        /// otherwise its first property's value, and an object with no properties yields its own
        /// JSON text. Any other token yields its ToString form, so a JSON string comes out without
        /// quotes. Examples: {"value": 12} gives "12" and {"label": "x"} gives "x".
        /// </summary>
        internal static string GetCellText(JToken cellToken)
        {
            // Normalize a cell token (which might be an object with 'value' or a plain string)
            if (cellToken == null) return string.Empty;
            if (cellToken.Type == JTokenType.Object)
            {
                var vo = (JObject)cellToken;
                if (vo.TryGetValue("value", out var valToken)) return valToken?.ToString() ?? string.Empty;
                var prop = vo.Properties().FirstOrDefault();
                return prop == null ? vo.ToString() : prop.Value?.ToString() ?? string.Empty;
            }
            return cellToken.ToString();
        }

        /// <summary>
        /// Turns a cell's text into a sort key for the comparer in SaveVisualUnitAsExcel. IsValid
        /// is false for null, blank or "-"; recognised dates set Date; numbers set Numeric;
        /// anything else keeps the lowercased text, with Numeric set to PositiveInfinity so that
        /// text ranks after numbers.
        /// </summary>
        private static SortableValue GetSortableValue(string value)
        {
            var invalid = new SortableValue { IsValid = false, Numeric = 0, String = "", Date = null };
            if (value == null) return invalid;
            var s = value.Trim();
            if (s == "-" || s == "") return invalid;

            // Only the start of the text must match month/day/four-digit year, so "3/7/2024 10:30"
            // is read as March 7, 2024 and the time is ignored.
            var mdy = System.Text.RegularExpressions.Regex.Match(s, @"^(\d{1,2})/(\d{1,2})/(\d{4})");
            if (mdy.Success)
            {
                int month = int.Parse(mdy.Groups[1].Value);
                int day = int.Parse(mdy.Groups[2].Value);
                int year = int.Parse(mdy.Groups[3].Value);
                try
                {
                    // An impossible date such as 2/30/2024 makes the constructor throw; the
                    // exception is swallowed, and the text goes on to the later checks.
                    var dt = new DateTime(year, month, day);
                    if (dt.Year == year && dt.Month == month && dt.Day == day) return new SortableValue { IsValid = true, Numeric = double.PositiveInfinity, String = "", Date = dt };
                }
                catch { }
            }

            // YEAR - MONTH
            var monthDashYear = System.Text.RegularExpressions.Regex.Match(s, @"^(\d{4})\s*-\s*([A-Za-z]+)");
            // Matches a four-digit year, a dash and a word, so "2024 - March" becomes March 1,
            // 2024. The word must be a full English month name under the invariant culture, so
            // "2024 - Mar" is not treated as a date.
            if (monthDashYear.Success)
            {
                int year = int.Parse(monthDashYear.Groups[1].Value);
                string monthStr = monthDashYear.Groups[2].Value;
                if (DateTime.TryParseExact(monthStr, "MMMM", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var monthParsed))
                {
                    try { var dt = new DateTime(year, monthParsed.Month, 1); return new SortableValue { IsValid = true, Numeric = double.PositiveInfinity, String = "", Date = dt }; } catch { }
                }
            }

            // Thousands commas are removed before parsing, so "1,234.5" sorts as 1234.5. Parsing
            // uses the invariant culture, so the result does not depend on the server's locale.
            var cleanNum = s.Replace(",", "");
            if (double.TryParse(cleanNum, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var num)) return new SortableValue { IsValid = true, Numeric = num, String = "", Date = null };
            // Anything else sorts as lowercased text, which the comparer also compares ignoring
            // case.
            return new SortableValue { IsValid = true, Numeric = double.PositiveInfinity, String = s.ToLowerInvariant(), Date = null };
        }
    }
}
