/*
 * Turns an XML feed file into product update rows by reading the template's column mappings, one
 * of which is an element path that names the repeating row element and the key child inside it.
 * The other mapped paths are cut down to names relative to that row element. The file is then
 * loaded from the byte array and walked down to the row container. Each row is read into a RowItem
 * holding a key plus stock or price values. Problems are collected in the shared errors list
 * rather than thrown, and ExecuteImportAsync hands the whole run to the base class's import
 * routine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core;

/// <summary>
/// Represents the import manager processing XML
/// </summary>
public class ImportManagerProcessingXML : ImportManagerProcessingAbstract, IImportManagerProcessingXML
{
    #region Ctor

    /// <summary>
    /// All dependencies go straight to the base class; this class keeps no state of its own.
    /// </summary>
    public ImportManagerProcessingXML(TestDataPlugin vsn, ZENDATRALogger zendatraLogger, AutomaticUpdatesSettings pluginSettings) : base(vsn, zendatraLogger, pluginSettings)
    {

    }

    #endregion

    /// <summary>
    /// Creat row items which should get processed
    /// </summary>
    /// <param name="importTemplate">Import template</param>
    /// <param name="byteArray">File as byte array</param>
    /// <param name="file">File path</param>
    /// <param name="errors">Error collection</param>
    /// <returns>Rows to be processed</returns>
    #region Main Import XML method

    protected override async Task<IList<RowItem>> CreatReadRowItemsAsync(UpdateTemplate importTemplate, byte[] byteArray, string file, List<string> errors)
    {
        // The result list is returned even on early exits, so callers always get a list, which is
        // empty when the template or file bytes are null or the configuration is invalid.
        var updatedItems = new List<RowItem>();
        if (importTemplate is null || byteArray is null)
            return updatedItems;

        // Debug text is buffered here and written in one LogMessageAsync call, only when
        // showDebugInfo is set, either at the end or at an early return.
        var sb = new StringBuilder();

        if (showDebugInfo)
            sb.AppendLine($"Processing XML import template ID {importTemplate.Id}, file: {file}, bytes: {byteArray.Length}");

        // The mappings are keyed by the integer value of ProductColumnDestination, which is why
        // later lookups such as the price markup index them by destination.
        var columnMappings = await PrepareColumnMappingsAsync(importTemplate, errors);
        if (columnMappings is null || !columnMappings.Any())
        {
            if (showDebugInfo)
            {
                sb.AppendLine("XML: no column mappings found for template.");
                await LogMessageAsync(sb.ToString());
            }
            return updatedItems;
        }

        // The Key mapping's source is a full path ending in the key element, e.g.
        // "/Root/Products/Product/Sku", and it drives how the whole file is navigated.
        string rowXPath = "";
        if (columnMappings.ContainsKey((int)ProductColumnDestination.Key))
            rowXPath = columnMappings[(int)ProductColumnDestination.Key].ColumnSourceName;

        if (string.IsNullOrWhiteSpace(rowXPath))
        {
            errors.Add(string.Format("Row column name can not be empty for a selected import template. Template Name: {0}", importTemplate.Name));
            if (showDebugInfo)
            {
                sb.AppendLine("XML: row column (type 1) missing.");
                await LogMessageAsync(sb.ToString());
            }
            return updatedItems;
        }

        if (showDebugInfo)
            sb.AppendLine(CultureInfo.InvariantCulture, $"XML row XPath source: {rowXPath}");

        // Count "/" symbols in the row xpath (it can contain attribute after the last "/")
        var slashCount = rowXPath.Count(c => c == '/');
        // At least two separators are needed so that both a row element name and a key name can be
        // cut off the end, e.g. "/Product/Sku" has two.
        if (slashCount < 2)
        {
            errors.Add(string.Format("Row column name in XML file must consist of three (or more) subelements. Column source: {0}", rowXPath));
            if (showDebugInfo)
            {
                sb.AppendLine(CultureInfo.InvariantCulture, $"XML row XPath '{rowXPath}', '/' separators: {slashCount}");
                await LogMessageAsync(sb.ToString());
            }
            return updatedItems;
        }

        // Trace for "/Root/Products/Product/Sku": rowAttribute becomes "Sku", the key element
        // inside each row, and rowXPath becomes "/Root/Products/Product".
        string rowAttribute = rowXPath.Substring(rowXPath.LastIndexOf('/') + 1);
        rowXPath = rowXPath.Substring(0, rowXPath.LastIndexOf('/'));
        // The offset is 22 + 1 = 23 in the example, so it strips the row element's full path plus
        // the following slash from other column paths.
        int rowOffset = rowXPath.Length + 1; // slash before rowColumn

        // In the example, rowElementName is "Product" and rowXPath becomes "/Root/Products", which
        // splits into the container segments "Root" and "Products".
        string rowElementName = rowXPath.Substring(rowXPath.LastIndexOf('/') + 1);
        rowXPath = rowXPath.Substring(0, rowXPath.LastIndexOf('/'));

        string[] xPath = rowXPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        // This line is appended even without debug mode, but the buffer is only written out when
        // showDebugInfo is set.
        sb.AppendLine(CultureInfo.InvariantCulture, $"XML configured row attribute: '{rowAttribute}', row element: {rowElementName}");

        // Convert columns to be relative to the row (convert columns to attributes of row)
        if (!string.IsNullOrWhiteSpace(rowXPath))
        {
            // Column paths are changed in place on the mapping objects, e.g.
            // "/Root/Products/Product/Price" (length 28) becomes "Price". Paths no longer than the
            // offset are left unchanged, and the key column itself becomes "Sku". Nothing is
            // shortened when the container path is empty.
            foreach (var item in columnMappings)
            {
                if (item.Value.ColumnSourceName.Length > rowOffset)
                    item.Value.ColumnSourceName = item.Value.ColumnSourceName.Substring(rowOffset);
            }
        }

        if (showDebugInfo)
        {
            foreach (var item in columnMappings)
                sb.AppendLine(CultureInfo.InvariantCulture, $"XPath: {item.Value.ColumnSourceName}");
        }

        try
        {
            using var ms = new MemoryStream(byteArray);
            if (showDebugInfo)
                sb.AppendLine("Loading XML import file ...");

            // DTDs are ignored and no XmlResolver is set, so no external resources are fetched
            // while reading. Whitespace-only text nodes are dropped.
            using var reader = XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, IgnoreWhitespace = true });
            // XElement.Load returns the document's root element, so rowContainer starts at the
            // root rather than above it.
            var rowContainer = XElement.Load(reader);

            // A segment is followed only if the current element has a child of that name. Segments
            // not found, such as the root's own name "Root" in the example, are skipped rather
            // than failing.
            foreach (var s in xPath)
            {
                if (rowContainer.Elements(XName.Get(s)).Any())
                    rowContainer = rowContainer.Element(XName.Get(s));
            }

            if (showDebugInfo)
                sb.AppendLine(CultureInfo.InvariantCulture, $"Row element: {rowElementName}. Number of '{rowElementName}' rows found: {rowContainer.Elements(XName.Get(rowElementName)).Count()}");

            // Row numbers count every row element, including rejected ones, starting at 1, so the
            // number in a missing-key error points to the element's position in the file.
            int rowNumber = 0;
            foreach (var row in rowContainer.Elements(XName.Get(rowElementName)))
            {
                rowNumber++;
                var hasValue = false;

                var rowId = row.Element(XName.Get(rowAttribute));
                // Rows without a key element or with a blank key are reported and skipped. No
                // RowItem is created for them.
                if (rowId is null || string.IsNullOrWhiteSpace(rowId.Value))
                {
                    errors.Add(string.Format("File source: '{0}'! Missing key or wrong column mapping at: {1}", file, rowNumber));
                    continue;
                }

                var item = new RowItem() { Key = rowId.Value };

                // Column level
                foreach (var cm in columnMappings)
                {
                    // Each column starts from the row element again, so a nested lookup for one
                    // column does not affect the next.
                    var rowLevel = row;
                    var source = cm.Value.ColumnSourceName;

                    if (string.IsNullOrWhiteSpace(source))
                        continue;

                    // Extract subelement from LvL-2 column before processing Lvl-1 columns
                    if (source.Contains("@lvl-2"))
                    {
                        source = source.Replace("@lvl-2", "");
                        var lvl2 = source.Substring(0, source.LastIndexOf('/'));
                        source = source.Substring(source.LastIndexOf('/') + 1);

                        foreach (var s in lvl2.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                            rowLevel = rowLevel?.Element(XName.Get(s));
                    }

                    // A missing column is not an error. It is only logged in debug mode, directly
                    // rather than through the buffer, and the row keeps any values from other
                    // columns.
                    if ((rowLevel is null) || !rowLevel.Elements(XName.Get(source)).Any())
                    {
                        if (showDebugInfo)
                            await LogMessageAsync($"XML column '{source}' not found in row '{item.Key}' of template {importTemplate.Id}, file: {file}");
                        continue;
                    }

                    // Every child with the column's name is processed, so when several exist, the
                    // last non-blank parsable one sets the value.
                    foreach (var node in rowLevel.Elements(XName.Get(source)))
                    {
                        var value = node.Value;
                        if (string.IsNullOrWhiteSpace(value))
                            continue;

                        // Destinations not listed here, including Key, fall through to the default
                        // branch and are ignored.
                        switch ((ProductColumnDestination)cm.Value.ColumnDestinationId)
                        {
                            // integer
                            case ProductColumnDestination.Stock:
                                // NumberStyles.Number with the invariant culture accepts thousands
                                // separators, so "1,200" gives 1200. A decimal point parses only
                                // when the fractional digits are zero: "12.00" parses but "12.5"
                                // does not.
                                if (int.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var integerValue))
                                {
                                    item.Quantity = integerValue;
                                    hasValue = true;
                                }
                                else
                                    errors.Add(string.Format("String '{0}' to be converted to Stock is not integer, file source: '{1}'! Product: {2}", value, file, item.Key));
                                break;

                            case ProductColumnDestination.Price:
                                if (ReadDecimalValue(importTemplate, value, out var decimalValue))
                                {
                                    // Markup is a percentage taken from this destination's own
                                    // mapping: a value of 50 with markup 20 becomes 50 × 120 / 100
                                    // = 60. A negative markup lowers the value.
                                    var markup = columnMappings[(int)ProductColumnDestination.Price].PriceMarkup;
                                    if (markup != decimal.Zero)
                                        decimalValue = decimalValue * (100 + markup) / 100;

                                    item.Price = decimalValue;
                                    hasValue = true;
                                }
                                else
                                    errors.Add(string.Format("String '{0}' to be converted to Price is not decimal, file source: '{1}'! Product: {2}", value, file, item.Key));
                                break;

                            case ProductColumnDestination.OldPrice:
                                if (ReadDecimalValue(importTemplate, value, out var oldPriceDecimalValue))
                                {
                                    var markup = columnMappings[(int)ProductColumnDestination.OldPrice].PriceMarkup;
                                    if (markup != decimal.Zero)
                                        oldPriceDecimalValue = oldPriceDecimalValue * (100 + markup) / 100;

                                    item.OldPrice = oldPriceDecimalValue;
                                    hasValue = true;
                                }
                                else
                                    errors.Add(string.Format("String '{0}' to be converted to OldPrice is not decimal, file source: '{1}'! Product: {2}", value, file, item.Key));
                                break;

                            case ProductColumnDestination.ProductCost:
                                if (ReadDecimalValue(importTemplate, value, out var productCostDecimalValue))
                                {
                                    var markup = columnMappings[(int)ProductColumnDestination.ProductCost].PriceMarkup;
                                    if (markup != decimal.Zero)
                                        productCostDecimalValue = productCostDecimalValue * (100 + markup) / 100;

                                    item.ProductCost = productCostDecimalValue;
                                    hasValue = true;
                                }
                                else
                                    errors.Add(string.Format("String '{0}' to be converted to ProductCost is not decimal, file source: '{1}'! Product: {2}", value, file, item.Key));
                                break;

                            case ProductColumnDestination.OverriddenPrice:
                                if (ReadDecimalValue(importTemplate, value, out var overridenPriceDecimalValue))
                                {
                                    // Unlike the other price fields, no markup is applied here.
                                    // HasOverriddenPrice is set only when a value parses.
                                    item.HasOverriddenPrice = true;
                                    item.OverriddenPrice = overridenPriceDecimalValue;
                                    hasValue = true;
                                }
                                else
                                    errors.Add(string.Format("String '{0}' to be converted to OverriddenPrice is not decimal, file source: '{1}'! Product: {2}", value, file, item.Key));
                                break;

                            case ProductColumnDestination.BasepriceAmount:
                                if (ReadDecimalValue(importTemplate, value, out var basePriceAmountDecimalValue))
                                {
                                    var markup = columnMappings[(int)ProductColumnDestination.BasepriceAmount].PriceMarkup;
                                    if (markup != decimal.Zero)
                                        basePriceAmountDecimalValue = basePriceAmountDecimalValue * (100 + markup) / 100;

                                    item.BasepriceAmount = basePriceAmountDecimalValue;
                                    hasValue = true;
                                }
                                else
                                    errors.Add(string.Format("String '{0}' to be converted to BasepriceAmount is not decimal, file source: '{1}'! Product: {2}", value, file, item.Key));
                                break;

                            case ProductColumnDestination.BasepriceBaseAmount:
                                if (ReadDecimalValue(importTemplate, value, out var basePriceBaseAmountDecimalValue))
                                {
                                    var markup = columnMappings[(int)ProductColumnDestination.BasepriceBaseAmount].PriceMarkup;
                                    if (markup != decimal.Zero)
                                        basePriceBaseAmountDecimalValue = basePriceBaseAmountDecimalValue * (100 + markup) / 100;

                                    item.BasepriceBaseAmount = basePriceBaseAmountDecimalValue;
                                    hasValue = true;
                                }
                                else
                                    errors.Add(string.Format("String '{0}' to be converted to BasepriceBaseAmount is not decimal, file source: '{1}'! Product: {2}", value, file, item.Key));
                                break;

                            default:
                                break;
                        }
                    }
                }

                // Only rows where at least one value parsed are returned. Rows with a key but no
                // usable values are dropped without an error.
                if (hasValue)
                    updatedItems.Add(item);
            }
        }
        catch (Exception ex)
        {
            if (showDebugInfo)
                sb.AppendLine(string.Format("Error processing row: {0}", ex.Message));
            // An exception ends processing of the remaining rows. Rows already added to
            // updatedItems are still returned after the error is recorded.
            errors.Add($"Error with {file}: {ex.Message}");

            // The logger is resolved from the engine's service container at the point of failure,
            // not injected through the constructor.
            var logger = EngineContext.Current.Resolve<ILogger>();
            await logger.ErrorAsync($"XML import file '{file}', Error loading data in import, Template ID: {importTemplate.Id}", ex);
        }

        if (showDebugInfo)
        {
            // The count reports rows returned, not rows found, so skipped and valueless rows are
            // not included.
            sb.AppendLine(string.Format("XML rows processed: {0}", updatedItems.Count));
            await LogMessageAsync(sb.ToString());
        }
        return updatedItems;
    }

    public async Task ExecuteImportAsync(UpdateTemplate importTemplate, bool fake = false)
    {
        // The fake flag is passed through unchanged; how it alters the run is decided by the base
        // class.
        await ExecuteImportBaseAsync(importTemplate, fake);
    }
    #endregion
}
