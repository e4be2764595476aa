/*
 * Turns a CSV file held in memory as bytes into row items for the shared import routine, which
 * ExecuteImportAsync starts. Parsing uses CsvFileReader with the template's delimiter, enclosure
 * and encoding. Column mapping, first-row validation and per-row conversion come from base-class
 * methods. Debug text is gathered in a builder and written out only when showDebugInfo is set.
 */
using System.Text;
using MelveVo.Plugin.Feed.AutomaticUpdates.Core;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.ImportManager;

public class ImportManagerProcessingCSV : ImportManagerProcessingAbstract, IImportManagerProcessingCSV
{
    public ImportManagerProcessingCSV(TestDataPlugin vsn, ZENDATRALogger zendatraLogger, AutomaticUpdatesSettings pluginSettings)
        : base(vsn, zendatraLogger, pluginSettings)
    {

    }

    /// <summary>
    /// Returns an empty list when the template or bytes are null, when no column mappings exist, or
    /// when the first row fails validation. Otherwise it collects every parsed row that converts to
    /// a non-null item. Problems are reported through the errors list rather than thrown.
    /// </summary>
    protected override async Task<IList<RowItem>> CreatReadRowItemsAsync(UpdateTemplate importTemplate, byte[] byteArray, string file, List<string> errors)
    {
        List<RowItem> rowItems = new List<RowItem>();

        if (importTemplate == null || byteArray == null)
            return rowItems;

        StringBuilder debug = new StringBuilder();

        if (showDebugInfo)
        {
            debug.AppendLine($"CreatReadRowItemsAsync CSV > templateId= {importTemplate.Id} file= {file} ");
        }

        //Create MappingColumns
        IDictionary<int, ColumnMapping> colMappings = await PrepareColumnMappingsAsync(importTemplate, errors);
        if (!colMappings.Any())
        {
     
            if (showDebugInfo)
            {
                await LogMessageAsync(debug.ToString());
            }
            return rowItems; //no column mapping defined
        }
        try
        {
            Encoding fileEncoding = GetEncoding(importTemplate);

            using var stream = new System.IO.MemoryStream(byteArray);

            debug.AppendLine("CreatReadRowItemsAsync CSV > CsvFileReader reader...");

            string separator = importTemplate.ColumnDelimiter;
            string enclosure = importTemplate.FieldEnclosure;

            using (CsvFileReader reader = new CsvFileReader(stream, fileEncoding, separator, enclosure))
            {
                // One CsvRow is reused for the whole file. ReadRowAsync overwrites its fields in
                // place and removes extra ones, so row.ToList() gives each callee its own copy of
                // the current values.
                CsvRow row = new CsvRow();
                int rowNumber = 0;

                while (await reader.ReadRowAsync(row))
                {
                    // The reader skips empty lines, so rowNumber counts non-empty rows, not
                    // physical lines. A quoted field that spans line breaks still belongs to one
                    // row and counts once.
                    rowNumber++;

                    if (showDebugInfo)
                    {
                        debug.AppendLine($"CreatReadRowItemsAsync CSV > rowNumber= {rowNumber}; CsvFileReader Separator= {separator} items= '{string.Join(separator, row)}'");
                    }

                    if (rowNumber == 1)
                    {
                        //ValidateFirstRow
                        if (!await ValidateFirstRowFromListAsync(importTemplate, row.ToList(), colMappings, file, errors))
                        {

                            if (showDebugInfo)
                            {
                                debug.AppendLine($"CreatReadRowItemsAsync CSV > ValidateFirstRowFromListAsync errors= { string.Join(separator, errors)}");
                                await LogMessageAsync(debug.ToString());
                            }

                            return rowItems;
                        }

                        // The first row is validated even when SkipFirstLine is set. Skipping only
                        // keeps that row out of the returned items.
                        if (importTemplate.SkipFirstLine)
                            continue;
                    }

                    //Create and check row
                    RowItem rowItem = await ReadOneRowItemAsync(importTemplate, rowNumber, row.ToList(), colMappings, file, errors);
                    if (rowItem != null)
                    {
                        rowItems.Add(rowItem);
                    }
                }
            }

        }
        catch (Exception ex)
        {
            if (showDebugInfo)
            {
                debug.AppendLine($"CreatReadRowItemsAsync CSV > Exception= {ex.Message}\n");
            }

            // An exception stops reading but keeps the items gathered so far. After the message is
            // added to errors and logged, those items are still returned.
            errors.Add($@"{file} Exception= {ex.Message}");

            await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"additional import source: Read file ({file}) from Template {importTemplate.Id} returned error.", ex);
        }

        if (showDebugInfo)
        {
            await LogMessageAsync(debug.ToString());
        }

        return rowItems;
    }


    //************************************** public ****************************
    /// <summary>
    /// Execute the Import Aggregator
    /// </summary>
    /// <param name="importTemplate"></param>
    public async Task ExecuteImportAsync(UpdateTemplate importTemplate, bool fake = false)
    {

        // The fake flag is passed unchanged to the base routine, which does all of the work.
        await ExecuteImportBaseAsync(importTemplate, fake);

    }

}
