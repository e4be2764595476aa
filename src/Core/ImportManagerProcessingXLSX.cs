/*
 * Turns the bytes of an uploaded Excel workbook into row items for an import template. Column
 * mappings are prepared first, and if there are none nothing is read. The first worksheet is
 * scanned over its used rows and columns, with each cell turned into a string. The first row is
 * checked against the mappings, then each row goes to the shared row reader. Read failures are
 * caught, added to the error list and logged, and the rows collected up to that point are
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ClosedXML.Excel;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core
{
    /// <summary>
    /// A product feed parser that imports data from a Excel XLSX file.
    /// </summary>
    public class ImportManagerProcessingXLSX : ImportManagerProcessingAbstract, IImportManagerProcessingXLSX
    {
        public ImportManagerProcessingXLSX(TestDataPlugin vsn, 
            Logger.ZENDATRALogger zendatraLogger, 
            AutomaticUpdatesSettings pluginSettings)
            : base(vsn, zendatraLogger, pluginSettings)
        {
        }
        /// <summary>
        /// Create Row Items from Read Excel file
        /// Implementation of the abstract method.
        /// </summary>
        protected override async Task<IList<RowItem>> CreatReadRowItemsAsync(UpdateTemplate importTemplate,
            byte[] byteArray,
            string file, List<string> errors)
        {
            var rowItems = new List<RowItem>();

            // A null template or byte array returns an empty list without adding any error.
            if (importTemplate == null || byteArray == null)
                return rowItems;

            // Some lines below append to this builder whether or not showDebugInfo is set, but the
            // text is only logged when it is set.
            StringBuilder debug = new(); // _debugging

            if(showDebugInfo)
                debug.AppendLine($"Import feed: #{importTemplate.Id}, {file}, bytes: {byteArray.Length}"); // _debugging

            #region Load Mappings
            var colMappings = await PrepareColumnMappingsAsync(importTemplate, errors);
            if (!colMappings.Any()) // No cols to work with
                return rowItems; // error already logged in PrepareColumnMappingsAsync.
            #endregion
 
            #region Read file into array rows with columns
            try
            {
                // Both the stream and the workbook are disposed when the try block is left,
                // including on the early return after a failed header check.
                await using var stream = new MemoryStream(byteArray);
                debug.AppendLine("Open file"); // _debugging
                using var workbook = new XLWorkbook(stream);
                {
                    debug.AppendLine("File read"); // _debugging
                    var worksheet = workbook.Worksheets.FirstOrDefault();
                    if (worksheet == null)
                        throw new NopException("Uploaded file contains no worksheet");
                    var rowNumber = 0;

                    // The loops use the used range, so leading blank rows and columns are skipped;
                    // for data in B3:D10 rows 3 to 10 are read and each yields exactly three
                    // strings.
                    var firstRow = worksheet.FirstRowUsed().RowNumber();
                    var lastRow = worksheet.LastRowUsed().RowNumber();
                    var firstColumn = worksheet.FirstColumnUsed().ColumnNumber();
                    var lastColumn = worksheet.LastColumnUsed().ColumnNumber();
                    for (int currentRow = firstRow; currentRow <= lastRow; currentRow++)
                    {
                        // Get row data into a list<string>
                        var rows = new List<string>();
                        for (int colNumber = firstColumn; colNumber <= lastColumn; colNumber++)
                        {
                            var cell = worksheet.Row(currentRow).Cell(colNumber);
                            // Numbers use the invariant culture, so 1234.5 becomes "1234.5" on any
                            // server locale; blank cells become empty strings so positions stay
                            // aligned with the column mappings.
                            if (cell != null && cell.Value.IsNumber)
                                rows.Add(cell.Value.GetNumber().ToString(CultureInfo.InvariantCulture));
                            else if (cell != null && !cell.Value.IsBlank)
                                rows.Add(cell.Value.ToString());
                            else
                                rows.Add("");
                        }
                        // READ ONE ROW
                        rowNumber++;
                        if(showDebugInfo)
                            debug.AppendLine($"Excel read row: {rowNumber}"); // _debugging
                        // rowNumber counts rows within the used range from 1, so the header check
                        // runs on the first used row even when it is sheet row 3.
                        if (rowNumber == 1)
                        {    // check header column names to saved template field names
                            // A failed header check stops the whole read and returns an empty
                            // list.
                            if (!await ValidateFirstRowFromListAsync(importTemplate, rows, colMappings, file, errors)) // errors logged in the method
                                return rowItems;
                            // When SkipFirstLine is false, the header row is also parsed as a data
                            // row.
                            if (importTemplate.SkipFirstLine) // skip first line
                                continue;
                        }
                        var rowItem = await ReadOneRowItemAsync(importTemplate, rowNumber, rows, colMappings, file, errors);
                        // Rows that the shared reader rejects come back as null and are dropped.
                        if (rowItem != null)
                            rowItems.Add(rowItem);
                    }

                }

            }
            catch (Exception ex)
            {
                if (showDebugInfo)
                    debug.AppendLine($"_ READ EXCEPTION 1 :{ex.Message }"); // _debugging

                // Rows added before the exception stay in the list that is returned.
                errors.Add(string.Format("CreatReadRowItems oper1 Error reading input file {0}: {1}", file, ex.Message));

                await EngineContext.Current.Resolve<Nop.Services.Logging.ILogger>()
                    .ErrorAsync($"Error reading file {file}, import template #{importTemplate.Id}", ex);
                // log error reading the file.
            }

            #endregion
            if (showDebugInfo)
                await LogMessageAsync(debug.ToString()); // logging
            return rowItems; // it is OK (maybe) the errors is still empty ....
        }
        public async Task ExecuteImportAsync(UpdateTemplate importTemplate, bool fake=false)
        {
            // The fake flag is passed to the base import unchanged.
            await ExecuteImportBaseAsync(importTemplate, fake);
        }
    }
}
