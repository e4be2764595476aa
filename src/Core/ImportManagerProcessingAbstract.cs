/*
 * Runs one import pass for an update template and turns each fetched file into product updates
 * plus a saved report. ExecuteImportBaseAsync drives it: it fetches the file list from the
 * template's source, downloads each file, backs it up and unpacks .zip archives. It hands each
 * payload to ImportItemsAsync, which calls the overridable CreatReadRowItemsAsync to parse rows
 * and sends each row to the product update service. Derived readers build column mappings with
 * PrepareColumnMappingsAsync, resolve named columns with ValidateFirstRowFromListAsync and turn
 * each row into a RowItem with ReadOneRowItemAsync. One shared errors list becomes the run's
 * report, and the worst ReportLevel across all files becomes its status.
 */
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Extentions;
using MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using MelveVo.Plugin.Feed.AutomaticUpdates.Services;
using Nop.Core.Caching;
using Nop.Core.Domain.Customers;
using Nop.Core.Infrastructure;
using Nop.Services.Customers;
using Nop.Services.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core
{
    /// <summary>
    /// Represents a abstract processing Automatic Updates service
    /// </summary>
    public abstract class ImportManagerProcessingAbstract
    {
        #region Properties

        /// <summary>
        /// Used only for the licence check at the start of each run, which can stop the import
        /// before any file is read.
        /// </summary>
        private readonly TestDataPlugin _testDataPlugin;
        /// <summary>
        /// Copied once from the plugin settings in the constructor, so a settings change reaches
        /// only instances created afterwards.
        /// </summary>
        protected bool showDebugInfo;
        /// <summary>
        /// Writes the debug trace that LogMessageAsync produces; nothing is written to it while
        /// showDebugInfo is false.
        /// </summary>
        protected readonly ZENDATRALogger _zendatraLogger;
        /// <summary>
        /// Products updated in the current run. ExecuteImportAsync sets it to zero at the start and
        /// ImportItemsAsync adds each file's count; a value above zero makes the run clear the
        /// static cache.
        /// </summary>
        protected int totalEntityUpdated;

        #endregion

        #region Ctor

        /// <summary>
        /// Registers the code-pages provider once per process. Without it, Encoding.GetEncoding
        /// with a numeric code page, as used in GetEncoding, throws on .NET Core because those code
        /// pages are not built in.
        /// </summary>
        static ImportManagerProcessingAbstract()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// The settings are read only here. Only the debug flag is kept, not the settings object.
        /// </summary>
        protected ImportManagerProcessingAbstract(TestDataPlugin testDataPlugin, ZENDATRALogger zendatraLogger, AutomaticUpdatesSettings pluginSettings)
        {
            _testDataPlugin = testDataPlugin;
            showDebugInfo = pluginSettings.showDebugInfo;
            _zendatraLogger = zendatraLogger;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shared gate for debug output. Most callers test showDebugInfo before calling as well, so
        /// the interpolated message is never built when debugging is off.
        /// </summary>
        protected async Task LogMessageAsync(string message)
        {
            if (showDebugInfo)
                await _zendatraLogger.LogMessageAsync(message);
        }

        /// <summary>
        /// Maps the template's EncodingId to the encoding that derived readers use to decode file
        /// bytes. Any id not matched below, including unknown values, falls back to UTF-8.
        /// </summary>
        protected Encoding GetEncoding(UpdateTemplate importTemplate)
        {
            // The Auto setting gives the runtime's default encoding and does no detection from the
            // file content.
            if (importTemplate.EncodingId == (int)EncodingAdjustment.Auto)
                return Encoding.Default;
            if (importTemplate.EncodingId == (int)EncodingAdjustment.UTF8)
                return Encoding.UTF8;
            if (importTemplate.EncodingId == (int)EncodingAdjustment.Unicode)
                return Encoding.Unicode;
            if (importTemplate.EncodingId == (int)EncodingAdjustment.Windows1251)
                return Encoding.GetEncoding(1251);
            if (importTemplate.EncodingId == (int)EncodingAdjustment.ISO88597)
                return Encoding.GetEncoding(28597);

            // Fallback for an EncodingId that matches no listed adjustment.
            return Encoding.UTF8;
        }

        #region File methods

        /// <summary>
        /// Dispatches to the helper for the template's source. Each helper adds its own failures to
        /// errors, so an empty result together with errors means a failed listing rather than a
        /// folder with no files.
        /// </summary>
        protected async Task<IList<string>> GetFilesAsync(UpdateTemplate importTemplate, List<string> errors)
        {
            switch (importTemplate.FileSource)
            {
                case FileSource.Folder: return await FolderHelper.GetFilesAsync(importTemplate, errors);
                case FileSource.Url: return await FileUrlHelper.GetFilesAsync(importTemplate, errors);
                case FileSource.FTP: return await FTPHelper.GetFilesAsync(importTemplate, errors);
                // Both upload kinds are served by the same helper, which handles a plain uploaded
                // file as well as a zip.
                case FileSource.UploadZipFile:
                case FileSource.UploadFile: return await UploadZipFileHelper.GetFilesAsync(importTemplate, errors);
                // An unrecognised source yields an empty list and no error, so the run ends
                // silently without saving a report.
                default: return [];
            }
        }

        /// <summary>
        /// Returns null when the source matches no case; the caller treats null the same as an
        /// empty file.
        /// </summary>
        protected async Task<byte[]> GetOneFileBinaryAsync(UpdateTemplate importTemplate, string file, List<string> errors)
        {
            byte[] byteArray = null;
            switch (importTemplate.FileSource)
            {
                case FileSource.Folder: byteArray = await FolderHelper.GetOneFileAsync(importTemplate, file, errors); break;
                case FileSource.Url: byteArray = await FileUrlHelper.GetOneFileAsync(importTemplate, file, errors); break;
                case FileSource.FTP: byteArray = await FTPHelper.GetOneFileAsync(importTemplate, file, errors); break;
                case FileSource.UploadZipFile:
                case FileSource.UploadFile: byteArray = await UploadZipFileHelper.GetOneFileAsync(importTemplate, file, errors); break;
            }
            return byteArray;
        }

        /// <summary>
        /// Only folder and FTP sources delete files here. URL sources are never deleted, and
        /// uploaded files are removed separately by ExecuteImportBaseAsync once the run has
        /// finished.
        /// </summary>
        protected async Task DeleteFileAsync(UpdateTemplate importTemplate, string file, List<string> errors)
        {
            switch (importTemplate.FileSource)
            {
                case FileSource.Folder: await FolderHelper.DeleteFileAsync(importTemplate, file, errors); break;
                case FileSource.FTP: await FTPHelper.DeleteFileAsync(importTemplate, file, errors); break;
            }
        }

        /// <summary>
        /// For URL sources the query string is stripped so that the name used for extension checks,
        /// backup names and report lines is the bare file name.
        /// </summary>
        private static string GetLocalFileName(UpdateTemplate importTemplate, string file)
        {
            if (importTemplate.FileSource != FileSource.Url)
                return file;

            return LocalFileHelper.RemoveUrlQuery(file);
        }

        /// <summary>
        /// Writes a timestamped copy of the downloaded bytes before import. Failures only add to
        /// errors and the log, so a backup problem never stops the import of that file.
        /// </summary>
        private async Task BackupFileAsync(UpdateTemplate importTemplate, string file, byte[] byteArray, List<string> errors)
        {
            // Backups need both the flag and a non-blank folder; either one missing skips the
            // backup with no message.
            if (!importTemplate.EnableBackUp || string.IsNullOrWhiteSpace(importTemplate.BackupFolder))
                return;

            if (showDebugInfo)
                await LogMessageAsync($"FTPServiceID: {importTemplate.Id} backup file '{file}'");

            // Without a name there is nothing to build the backup file name from, so this is
            // reported and skipped.
            if (string.IsNullOrWhiteSpace(file))
            {
                errors.Add("Backup: the file name is empty");
                return;
            }

            try
            {
                INopFileProvider fileProvider = EngineContext.Current.Resolve<INopFileProvider>();

                string backupFolder = importTemplate.BackupFolder;
                // A relative setting is resolved through the file provider, so a value such as
                // "~/backup" lands under the application root while an absolute path is used
                // unchanged.
                if (!Path.IsPathRooted(backupFolder))
                    backupFolder = fileProvider.MapPath(backupFolder);

                if (showDebugInfo)
                    await LogMessageAsync($"FTPServiceID: {importTemplate.Id} backupFolder: '{backupFolder}' setting: '{importTemplate.BackupFolder}'");

                if (!fileProvider.DirectoryExists(backupFolder))
                    fileProvider.CreateDirectory(backupFolder);

                string localFileName = GetLocalFileName(importTemplate, file);
                string extension = fileProvider.GetFileExtension(localFileName);
                // A file the template would not import gets an extra ".bak" suffix, so a
                // non-import file "data.txt" is saved as "...data.txt.bak", while an import file
                // keeps its own extension.
                if (!importTemplate.IsImportFile(localFileName, true))
                    extension += ".bak";

                // The name is Import_{template id}_{UTC time as yyyyMMddHHmmss}_{base
                // name}{extension}. Because the timestamp has one-second resolution, two backups
                // of the same file within one second get the same name.
                string backupFileName = $"Import_{importTemplate.Id}_{DateTime.UtcNow.ToString("yyyyMMddHHmmss")}_{fileProvider.GetFileNameWithoutExtension(localFileName)}{extension}";

                if (showDebugInfo)
                    await LogMessageAsync($"FTPServiceID: {importTemplate.Id} backup file name: '{backupFileName}'");

                // The full downloaded payload is written, so for a zip this is the whole archive
                // and not the extracted entries.
                await fileProvider.WriteAllBytesAsync(fileProvider.Combine(backupFolder, backupFileName), byteArray);
            }
            catch (Exception exc)
            {
                // The message goes into the run report as well as the debug trace and the platform
                // log.
                errors.Add($"Error backup file {file} Message:'{exc.Message}'");

                if (showDebugInfo)
                    await LogMessageAsync($"FTPServiceID: {importTemplate.Id} ERROR backup file {file} Message:'{exc.Message}'");

                await EngineContext.Current.Resolve<ILogger>()
                    .ErrorAsync($"Error backup file {file} FTPServiceID: {importTemplate.Id}", exc);
            }
        }

        #endregion

        #region Import methods

        /// <summary>
        /// Builds the destination-to-source column map from the template's stored columns, keyed by
        /// destination id. The result is either empty or contains the Key (SKU) destination, which
        /// ReadOneRowItemAsync relies on when it indexes that entry directly.
        /// </summary>
        protected async Task<IDictionary<int, ColumnMapping>> PrepareColumnMappingsAsync(UpdateTemplate importTemplate, List<string> errors)
        {
            Dictionary<int, ColumnMapping> columnMappings = [];

            IList<UpdateColumn> columns = await EngineContext.Current
                .Resolve<IAutomaticUpdatesService>()
                .GetImportColumnsByImportTemplateIdAsync(importTemplate.Id);

            foreach (var column in columns)
            {
                // A destination id of zero marks an unmapped column and is skipped.
                if (column.ColumnDestinationId != 0)
                {
                    int destinationId = column.ColumnDestinationId;
                    // Only the first column for each destination is kept; later duplicates and
                    // blank source values are ignored without a message.
                    if (!columnMappings.ContainsKey(destinationId) && !string.IsNullOrWhiteSpace(column.ColumnSource))
                    {
                        //is read by column name
                        ColumnMapping colMapping = new()
                        {
                            ColumnDestinationId = column.ColumnDestinationId,
                            ColumnSourceId = 0,
                            ColumnSourceName = column.ColumnSource,
                            PriceMarkup = column.PriceMarkup
                        };
                        //read by column #
                        if (int.TryParse(column.ColumnSource, out int columnIndex))
                        {
                            // A numeric source is taken as a zero-based index and marked resolved.
                            // A source of "3" reads the fourth cell, while "Price" keeps
                            // ColumnSourceId 0 and waits for ValidateFirstRowFromListAsync to
                            // resolve it by header name.
                            colMapping.ColumnSourceId = columnIndex;
                            colMapping.HasMapping = true;
                        }

                        // Mappings added here and still unresolved by name are the ones
                        // ValidateFirstRowFromListAsync later completes in place.
                        columnMappings.Add(destinationId, colMapping);
                    }
                }
            }

            if (showDebugInfo)
            {
                StringBuilder stringBuilder = new();

                stringBuilder.AppendLine($"ImportTemplate: {importTemplate.Id} ColumnMappings:");
                foreach (KeyValuePair<int, ColumnMapping> col in columnMappings)
                    stringBuilder.AppendLine($"destID:{col.Key} sourceId:{col.Value.ColumnSourceId} sourceName:'{col.Value.ColumnSourceName}'");

                await LogMessageAsync(stringBuilder.ToString());
            }

            // An empty map is returned with an error so the caller can stop before reading any
            // rows.
            if (!columnMappings.Any())
            {
                errors.Add($"Required mapping columns in the template: {importTemplate.Name} were not found!");
                return columnMappings;
            }

            // Without a SKU mapping no row can be matched to a product, so every mapping is
            // discarded and the caller receives an empty map.
            if (!columnMappings.ContainsKey((int)ProductColumnDestination.Key))
            {
                columnMappings.Clear();
                if (showDebugInfo)
                    await LogMessageAsync($"Required mapping column 'SKU' in the template: {importTemplate.Name} was not found!");
                errors.Add($"Required mapping column 'SKU' in the template: {importTemplate.Name} was not found!");
            }

            return columnMappings;
        }

        /// <summary>
        /// Resolves name-based mappings against a header row, where rows holds the cells of that
        /// first row. The ColumnMapping objects are changed in place, so after one successful call
        /// the same map needs no further lookups.
        /// </summary>
        protected async Task<bool> ValidateFirstRowFromListAsync(UpdateTemplate importTemplate, List<string> rows,
            IDictionary<int, ColumnMapping> colMappings, string file, List<string> errors)
        {
            // Nothing to resolve when every mapping already has an index, either numeric or found
            // by an earlier call.
            if (!colMappings.Any(cm => !cm.Value.HasMapping))
                return true;

            if (showDebugInfo)
                await LogMessageAsync($"FTPServiceID: {importTemplate.Id} file:'{file}' read column names from the first row");

            List<string> badColumnNames = [];
            // Each unresolved mapping is searched for separately, so two mappings with the same
            // name both resolve to the same cell.
            foreach (KeyValuePair<int, ColumnMapping> cm in colMappings.Where(cm => !cm.Value.HasMapping))
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    // The comparison ignores case and blank cells, and the first match wins. With
                    // the header ["SKU","Qty","Price"], a mapping named "price" gets
                    // ColumnSourceId 2.
                    if (!string.IsNullOrWhiteSpace(rows[i]) && cm.Value.ColumnSourceName.Equals(rows[i], StringComparison.InvariantCultureIgnoreCase))
                    {
                        cm.Value.ColumnSourceId = i;
                        cm.Value.HasMapping = true;
                        break;
                    }
                }

                if (showDebugInfo)
                    await LogMessageAsync($"FTPServiceID: {importTemplate.Id} file:'{file}' column:'{cm.Value.ColumnSourceName}' sourceId:{cm.Value.ColumnSourceId}");

                // Names with no matching header cell are collected so that all of them are
                // reported together rather than only the first.
                if (!cm.Value.HasMapping)
                    badColumnNames.Add(cm.Value.ColumnSourceName);
            }

            // Any unresolved name fails the whole file, with one error line per missing column.
            if (badColumnNames.Any())
            {
                foreach (string columnName in badColumnNames)
                    errors.Add($"Column '{columnName}' was not found in the file {file}");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Entry point for a run. The finally block removes uploaded files even when the import
        /// throws, so an upload is never processed twice.
        /// </summary>
        protected async Task ExecuteImportBaseAsync(UpdateTemplate importTemplate, bool fake = false)
        {
            try
            {
                await ExecuteImportAsync(importTemplate, fake);
            }
            finally
            {
                // Uploaded files are deleted here, after the run, whatever its outcome and whether
                // or not fake is set.
                if (importTemplate.FileSource == FileSource.UploadZipFile || importTemplate.FileSource == FileSource.UploadFile)
                    await UploadZipFileHelper.DeleteFileAsync(importTemplate);
            }
        }

        /// <summary>
        /// Processes every file in order and accumulates a single report. When fake is true, rows
        /// are parsed and counted but products are not updated and source files are not deleted.
        /// </summary>
        private async Task ExecuteImportAsync(UpdateTemplate importTemplate, bool fake = false)
        {
            //license check
            if ((await _testDataPlugin.GetLicenseStatusAsync()) is LicenseStatus.Expired or LicenseStatus.TrialExpired)
            {
                // An expired licence stops the run before any file is fetched and saves only the
                // licence message as a warning.
                var importTemplateLocal = importTemplate;
                List<string> localErrors = [await _testDataPlugin.GetMessageAboutLicenceAsync()];
                await importTemplateLocal.SaveReportAsync(localErrors, ReportLevel.Warning);
                return;
            }

            List<string> errors = [];
            ReportLevel reportLevel = ReportLevel.Success;
            // Resets the shared counter so that cache clearing reflects only this run.
            totalEntityUpdated = 0;

            if (showDebugInfo)
                await LogMessageAsync($"FTPServiceID: {importTemplate.Id} start ImportItems! fake={fake}");

            IList<string> fileList = await GetFilesAsync(importTemplate, errors);
            // No files means nothing to report unless the listing itself failed; an empty source
            // with no errors saves no report at all.
            if (!fileList.Any())
            {
                if (showDebugInfo)
                    await LogMessageAsync($"FTPServiceID: {importTemplate.Id} FTP file List is empty fake={fake}");

                // Listing failures are saved as an Error report so the problem shows up in the
                // template's history.
                if (errors.Any())
                    await importTemplate.SaveReportAsync(errors, ReportLevel.Error);

                return;
            }
            else
            {
                if (showDebugInfo)
                {
                    StringBuilder stringBuilder = new();

                    stringBuilder.AppendLine($"FTPServiceID: {importTemplate.Id} file List: ");
                    foreach (string file in fileList)
                        stringBuilder.AppendLine($" '{file}'");

                    await LogMessageAsync(stringBuilder.ToString());
                }

                foreach (string file in fileList)
                {
                    string localFileName = GetLocalFileName(importTemplate, file);
                    // The file name is added to the report list as a header line, so the messages
                    // that follow it belong to this file.
                    errors.Add(localFileName);

                    if (showDebugInfo)
                        await LogMessageAsync($"FTPServiceID: {importTemplate.Id} read file '{file}'");

                    // Download errors are collected separately so that this file can be told apart
                    // from earlier ones and skipped on its own.
                    List<string> fileErrors = [];
                    byte[] byteArray = await GetOneFileBinaryAsync(importTemplate, file, fileErrors);

                    // A download failure marks the whole run as Error and moves on to the next
                    // file without a backup or import.
                    if (fileErrors.Any())
                    {
                        reportLevel = ReportLevel.Error;
                        errors.AddRange(fileErrors);

                        continue;
                    }

                    // Null or zero-length content is only a warning, and the level is raised
                    // without lowering an Error already recorded for an earlier file.
                    if (byteArray is null || byteArray.Length == 0)
                    {
                        errors.Add($"{localFileName} was empty");

                        if (reportLevel < ReportLevel.Warning)
                            reportLevel = ReportLevel.Warning;

                        continue;
                    }

                    if (showDebugInfo)
                        await LogMessageAsync($"FTPServiceID: {importTemplate.Id} import file '{file}'");

                    // The backup happens after a successful download and before parsing, so the
                    // stored copy exists even when the import of that file fails.
                    await BackupFileAsync(importTemplate, file, byteArray, errors);

                    ReportLevel currentReportLevel = ReportLevel.Success;

                    // The zip decision uses the local name's extension, so for URL sources a query
                    // string does not stop an archive from being detected.
                    if (localFileName.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
                    {
                        INopFileProvider fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
                        try
                        {
                            int extractedFileCount = 0;
                            using (MemoryStream memoryStream = new(byteArray))
                            using (ZipArchive zip = new(memoryStream))
                            {
                                foreach (ZipArchiveEntry entry in zip.Entries)
                                {
                                    if (showDebugInfo)
                                        await LogMessageAsync($"FTPServiceID: {importTemplate.Id} extract '{entry.FullName}' from archive '{file}'");

                                    // Entries with an empty Name are directory entries in the
                                    // archive and carry no data.
                                    if (string.IsNullOrEmpty(entry.Name))
                                        continue;

                                    // Entries the template does not accept as import files are
                                    // skipped without a report line.
                                    if (!importTemplate.IsImportFile(entry.Name, false))
                                        continue;

                                    // The entry is written to the report as a header line for its
                                    // own messages, just as plain files are.
                                    errors.Add($"{entry}");

                                    // Entries pass through a fixed folder under App_Data, which is
                                    // created on first use.
                                    string extractPath = fileProvider.MapPath("~/App_Data/AutomaticUpdates/Extract");
                                    if (!fileProvider.DirectoryExists(extractPath))
                                        fileProvider.CreateDirectory(extractPath);

                                    // Entry paths that would resolve outside the extract folder
                                    // return null and are skipped with a warning instead of being
                                    // written.
                                    string extractedFilePath = LocalFileHelper.GetPathInsideFolder(extractPath, entry.FullName);
                                    if (extractedFilePath is null)
                                    {
                                        errors.Add($"Skip file '{entry.FullName}' because it is placed outside the import folder.");
                                        if (currentReportLevel < ReportLevel.Warning)
                                            currentReportLevel = ReportLevel.Warning;
                                        continue;
                                    }

                                    string directoryPath = fileProvider.GetDirectoryName(extractedFilePath);
                                    if (!string.IsNullOrEmpty(directoryPath) && !fileProvider.DirectoryExists(directoryPath))
                                        fileProvider.CreateDirectory(directoryPath);

                                    if (showDebugInfo)
                                        await LogMessageAsync($"FTPServiceID: {importTemplate.Id} extractPath: {extractPath}, curFolder: '{extractedFilePath}'");

                                    // Overwriting is allowed so that a file left from an earlier
                                    // run with the same path does not make extraction fail.
                                    entry.ExtractToFile(extractedFilePath, true);

                                    // The entry is read back and the temporary file is deleted at
                                    // once, so only the bytes in memory remain for the import.
                                    byte[] entryBytes = await fileProvider.ReadAllBytesAsync(extractedFilePath);
                                    fileProvider.DeleteFile(extractedFilePath);

                                    if (entryBytes is null || entryBytes.Length == 0)
                                    {
                                        errors.Add($"{entry.FullName} was empty");

                                        if (currentReportLevel < ReportLevel.Warning)
                                            currentReportLevel = ReportLevel.Warning;

                                        continue;
                                    }

                                    // Only non-empty entries that reach the import are counted;
                                    // skipped, unsafe and empty entries do not count.
                                    extractedFileCount++;
                                    ReportLevel entryReportLevel = await ImportItemsAsync(importTemplate, entryBytes, entry.FullName, errors, fake);
                                    if (currentReportLevel < entryReportLevel)
                                        currentReportLevel = entryReportLevel;
                                }
                            }

                            // An archive that produced nothing to import fails this file even when
                            // every entry was skipped only with warnings.
                            if (extractedFileCount == 0)
                            {
                                errors.Add($"No files were found for import in the file: {localFileName}");
                                currentReportLevel = ReportLevel.Error;
                            }
                        }
                        catch (Exception exc)
                        {
                            if (showDebugInfo)
                                await LogMessageAsync($"FTPServiceID: {importTemplate.Id} ERROR ImportItems {file} Message:'{exc.Message}'");

                            await EngineContext.Current.Resolve<ILogger>()
                                .ErrorAsync($"FTPServiceID: {importTemplate.Id} ERROR ImportItems {file}", exc);

                            errors.Add($"{Environment.NewLine} Error import file {localFileName} Message:'{exc.Message}'");
                            currentReportLevel = ReportLevel.Error;
                        }
                    }
                    else
                    {
                        currentReportLevel = await ImportItemsAsync(importTemplate, byteArray, localFileName, errors, fake);
                    }

                    // Levels are compared by enum value, so the run keeps the highest level seen
                    // across all files.
                    if (reportLevel < currentReportLevel)
                        reportLevel = currentReportLevel;

                    // The source file is deleted only after a real run whose result for this file
                    // was not Error; a warning such as row-level failures still allows deletion.
                    if (importTemplate.DeleteOldFile && !fake && currentReportLevel != ReportLevel.Error)
                        await DeleteFileAsync(importTemplate, file, errors);
                }
            }

            // Cached data is cleared only when at least one product was updated, so a test run or
            // a run that updated nothing leaves the cache alone.
            if (totalEntityUpdated > 0)
            {
                await EngineContext.Current.Resolve<IStaticCacheManager>().ClearAsync();

                if (showDebugInfo)
                    await LogMessageAsync($"FTPServiceID: {importTemplate.Id} CLEAR CASH TOTAL entity updated:{totalEntityUpdated}");
            }

            // The report is saved once, after all files, with every message and the worst level of
            // the run.
            await importTemplate.SaveReportAsync(errors, reportLevel);

            //Release used memory
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            // With compaction set to CompactOnce just above, this collection also compacts the
            // large object heap, where large file buffers from the run are held.
            GC.Collect();
        }

        /// <summary>
        /// Parses one payload into rows and applies them. Its messages are gathered locally and
        /// appended to errors at the end, after the header line the caller added for this file.
        /// </summary>
        private async Task<ReportLevel> ImportItemsAsync(UpdateTemplate importTemplate, byte[] byteArray, string file, List<string> errors, bool fake)
        {
            ReportLevel reportLevel = ReportLevel.Success;
            List<string> messages = [];

            // Reader messages, such as invalid cells or missing columns, go into messages and do
            // not stop the rows that did parse.
            IList<RowItem> rowItems = await CreatReadRowItemsAsync(importTemplate, byteArray, file, messages);
            // Drops this method's reference to the file bytes before the possibly long update
            // loop.
            byteArray = null;

            if (showDebugInfo)
                await LogMessageAsync($"FTPServiceID: {importTemplate.Id} file:'{file}' rows read: {rowItems.Count}");

            if (!rowItems.Any())
            {
                if (showDebugInfo)
                    await LogMessageAsync($"FTPServiceID: {importTemplate.Id} file:'{file}' no rows for import");

                // No rows together with reader messages counts as a failed file; no rows and no
                // messages, such as an empty sheet, is only a warning.
                reportLevel = messages.Any() ? ReportLevel.Error : ReportLevel.Warning;
                errors.AddRange(messages);
                errors.Add($"No rows for import were found in the file {file}");
                return reportLevel;
            }

            // Rows parsed but with reader messages give a partial import, reported as a warning.
            if (messages.Any())
                reportLevel = ReportLevel.Warning;

            messages.Add($"Rows read: {rowItems.Count}");

            int updatedCount = 0;
            int errorCount = 0;

            if (fake)
            {
                messages.Add("Test mode: products were not updated");
            }
            else
            {
                // The service is resolved once per file and reused for every row.
                IUpdateProductService updateProductService = EngineContext.Current.Resolve<IUpdateProductService>();
                if (updateProductService == null)
                    return reportLevel;

                if (showDebugInfo)
                    await LogMessageAsync($"file:'{file}' start update products");

                int rowNumber = 0;
                foreach (RowItem rowItem in rowItems)
                {
                    rowNumber++;
                    string errorMessage = "";

                    try
                    {
                        // Each row is applied on its own; a false result carries the service's
                        // message and counts as a row error instead of an exception.
                        var (success, message) = await updateProductService.ImportEntityAsync(importTemplate, rowItem);
                        if (success)
                            updatedCount++;
                        else
                            errorMessage = message;
                    }
                    catch (Exception exc)
                    {
                        // An exception fails only this row, so the remaining rows of the file are
                        // still applied.
                        errorMessage = exc.Message;

                        if (showDebugInfo)
                        {
                            StringBuilder stringBuilder = new();
                            stringBuilder.AppendLine($"ERROR row {rowNumber} file:'{file}'");
                            stringBuilder.AppendLine($"Message: {exc.Message}");
                            if (exc.InnerException != null)
                            {
                                Exception innerException = exc.InnerException;
                                // The loop walks down to the innermost exception, whose message
                                // usually names the underlying cause.
                                while (innerException.InnerException != null)
                                    innerException = innerException.InnerException;
                                stringBuilder.AppendLine($"InnerException: {innerException.Message}");
                            }

                            await LogMessageAsync(stringBuilder.ToString());
                        }
                    }

                    // A blank message means the row succeeded, which also covers an unsuccessful
                    // result that came with an empty message.
                    if (string.IsNullOrWhiteSpace(errorMessage))
                        continue;

                    if (showDebugInfo)
                        await LogMessageAsync($"row {rowNumber} Sku:'{rowItem.Key}' error: {errorMessage}");

                    errorCount++;
                    // Row failures lower the file's result to a warning, never to Error, so the
                    // source file can still be deleted afterwards.
                    reportLevel = ReportLevel.Warning;
                    messages.Add($"Row {rowNumber}: {errorMessage}");
                }

                if (showDebugInfo)
                    await LogMessageAsync($"Products updated: {updatedCount}");

                // The file's updates are added to the run total that decides whether the cache is
                // cleared.
                totalEntityUpdated += updatedCount;
            }

            // In test mode errorCount stays zero, so the summary reports zero products updated.
            if (errorCount == 0)
            {
                messages.Add($"Products updated: {updatedCount}");
            }
            else
            {
                reportLevel = ReportLevel.Warning;
                messages.Add($"Errors: {errorCount}, products updated: {updatedCount}");
            }

            errors.AddRange(messages);
            return reportLevel;
        }

        /// <summary>
        /// Default reader that yields no rows; derived classes override it to parse their file
        /// format into RowItems, usually with the helpers below.
        /// </summary>
        protected virtual Task<IList<RowItem>> CreatReadRowItemsAsync(UpdateTemplate importTemplate, byte[] byteArray, string file, List<string> errors)
        {
            return Task.FromResult<IList<RowItem>>(new List<RowItem>());
        }

        #endregion

        #region Read RowItem

        /// <summary>Pattern of a number with "," as thousands separator.</summary>
        private static readonly Regex ThousandsSeparatorPattern =
            new(@"^\d{1,3}(\,\d{3})+(\.\d+)?$", RegexOptions.Compiled);

        /// <summary>
        /// Parses a decimal using the template's delimiter and invariant culture. With the Comma
        /// delimiter every comma becomes a point, so "12,50" gives 12.50, while "1.234,56" becomes
        /// "1.234.56" and fails.
        /// </summary>
        protected bool ReadDecimalValue(UpdateTemplate importTemplate, string strvalue, out decimal decimalvalue)
        {
            decimalvalue = decimal.Zero;

            // With the point delimiter a comma is accepted only in a thousands-grouped form such
            // as "1,234.56", which parses to 1234.56, so "12,5" is rejected instead of being read
            // as 125.
            if (importTemplate.DecimalDelimiter == DecimalDelimiter.Comma)
                strvalue = strvalue.Replace(",", ".");
            else if (strvalue.Contains(',') && !ThousandsSeparatorPattern.IsMatch(strvalue))
                return false;

            // NumberStyles.Number allows surrounding spaces, a leading sign, grouping commas and a
            // decimal point.
            return decimal.TryParse(strvalue, NumberStyles.Number, CultureInfo.InvariantCulture, out decimalvalue);
        }

        /// <summary>
        /// Parses a date with the template's exact format, or with "yyyy-MM-dd HH:mm:ss" when none
        /// is set.
        /// </summary>
        protected bool ReadDateTimeValue(UpdateTemplate importTemplate, string strvalue, out DateTime dateTimevalue)
        {
            string dateTimeFormat = importTemplate.DateTimeFormat;
            if (string.IsNullOrWhiteSpace(dateTimeFormat))
                dateTimeFormat = "yyyy-MM-dd HH:mm:ss";

            // DateTimeStyles.None leaves the result's Kind unspecified; no conversion to or from
            // UTC is made.
            return DateTime.TryParseExact(strvalue, dateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTimevalue);
        }

        /// <summary>
        ///     Read value from row
        /// </summary>
        /// <param name="rows">The row list</param>
        /// <param name="colMappings">Column mappings</param>
        /// <param name="columnId">Column destination ID</param>
        /// <param name="value">Out value</param>
        /// <returns>Read success</returns>
        protected bool ReadValue(List<string> rows, IDictionary<int, ColumnMapping> colMappings, int columnId, out string value)
        {
            // value is always assigned, so callers get "" when the column is unmapped or missing
            // from this row.
            value = "";
            if (!colMappings.ContainsKey(columnId))
                return false;

            // A row shorter than the mapped index is a missing value, not an error; the short-row
            // error is added by ReadOneRowItemAsync.
            if (rows.Count <= colMappings[columnId].ColumnSourceId)
                return false;

            value = rows[colMappings[columnId].ColumnSourceId];
            return true;
        }

        /// <summary>
        /// Wraps ReadValue so that callers can tell an unmapped or absent column (HasValue false)
        /// apart from a mapped cell that is empty (HasValue true with "").
        /// </summary>
        protected async Task<ProductValue> ReadProductValueAsync(UpdateTemplate importTemplate, int rowNumber, List<string> rows,
            IDictionary<int, ColumnMapping> colMappings, string file, ProductColumnDestination columnDestination)
        {
            ProductValue productValue = new();

            string value = "";
            // Only a value actually read is logged and marked; otherwise Value stays "".
            if (ReadValue(rows, colMappings, (int)columnDestination, out value))
            {
                if (showDebugInfo)
                    await LogMessageAsync($"FTPServiceID: {importTemplate.Id} file:'{file}' productValue rowNumber: {rowNumber} value:'{value}' columnDestination: {columnDestination}");

                productValue.HasValue = true;
            }
            // Value is set on both paths, so it is never null after this call.
            productValue.Value = value;

            return productValue;
        }

        /// <summary>
        /// Turns one row's cells into a RowItem, or returns null when the row has no SKU, no usable
        /// value, or an incomplete tier price. Parse problems are added to errors, and the row is
        /// still returned if some other field succeeded.
        /// </summary>
        protected async Task<RowItem> ReadOneRowItemAsync(UpdateTemplate importTemplate, int rowNumber, List<string> rows,
            IDictionary<int, ColumnMapping> colMappings, string file, List<string> errors)
        {
            // Each mapping that points past the end of this row adds its own error line, so a
            // short row can produce several messages.
            int columnCount = rows.Count;
            foreach (var column in colMappings)
                if (columnCount < column.Value.ColumnSourceId + 1)
                    errors.Add($"File {file} line {rowNumber}:  the number of columns: {columnCount} is not enough to map column {column.Value.ColumnSourceId}?");

            if (showDebugInfo)
                await LogMessageAsync($"FTPServiceID: {importTemplate.Id} file:'{file}' rows count:{rows.Count} rowNumber: {rowNumber}");

            #region get SKU from row

            // Relies on PrepareColumnMappingsAsync having kept the Key mapping; reading this entry
            // from a map without it would throw.
            string sku = "";
            if (rows.Count > colMappings[(int)ProductColumnDestination.Key].ColumnSourceId)
                sku = rows[colMappings[(int)ProductColumnDestination.Key].ColumnSourceId];

            // A blank SKU drops the row, because nothing else can identify the product.
            if (string.IsNullOrWhiteSpace(sku))
            {
                errors.Add($"File {file} line {rowNumber}: SKU is empty!");
                return null;
            }

            RowItem rowItem = new()
            {
                Key = sku
            };

            if (showDebugInfo)
                await LogMessageAsync($"FTPServiceID: {importTemplate.Id} file:'{file}' Sku:'{sku}' rowNumber:{rowNumber}");

            #endregion

            // Set only when a field that counts as an update parses. A row whose mapped cells all
            // fail to parse is dropped even though it has a SKU.
            bool hasValue = false;

            #region Stock

            // A mapped but empty stock cell fails to parse and is reported; it is not treated as
            // "no change".
            ProductValue productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.Stock);
            if (productValue.HasValue)
            {
                // NumberStyles.Number rejects a decimal stock such as "5.5" for an int, but
                // accepts grouped input such as "1,000".
                if (int.TryParse(productValue.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out int quantity))
                {
                    rowItem.Quantity = quantity;
                    hasValue = true;
                }
                else
                    errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'Stock' is not a valid number");
            }

            #endregion

            #region Price

            productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.Price);
            if (productValue.HasValue)
            {
                // The same parse, markup and error pattern is repeated below for OldPrice,
                // ProductCost and the base-price amounts.
                if (ReadDecimalValue(importTemplate, productValue.Value!, out var price))
                {
                    var priceMarkup = colMappings[(int)ProductColumnDestination.Price].PriceMarkup;
                    // Markup is a percentage taken from this column's mapping: a price of 200 with
                    // markup 15 becomes 200 × 115 / 100 = 230, and a markup of -10 gives 180.
                    if (priceMarkup != decimal.Zero)
                        price = price * (100 + priceMarkup) / 100;
                    rowItem.Price = price;
                    hasValue = true;
                }
                else
                    errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'Price' is not a valid number");
            }

            #endregion

            #region OldPrice

            productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.OldPrice);
            if (productValue.HasValue)
            {
                if (ReadDecimalValue(importTemplate, productValue.Value!, out var oldPrice))
                {
                    var priceMarkup = colMappings[(int)ProductColumnDestination.OldPrice].PriceMarkup;
                    if (priceMarkup != decimal.Zero)
                        oldPrice = oldPrice * (100 + priceMarkup) / 100;
                    rowItem.OldPrice = oldPrice;
                    hasValue = true;
                }
                else
                    errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'OldPrice' is not a valid number");
            }

            #endregion

            #region ProductCost

            productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.ProductCost);
            if (productValue.HasValue)
            {
                if (ReadDecimalValue(importTemplate, productValue.Value!, out var productCost))
                {
                    var priceMarkup = colMappings[(int)ProductColumnDestination.ProductCost].PriceMarkup;
                    if (priceMarkup != decimal.Zero)
                        productCost = productCost * (100 + priceMarkup) / 100;
                    rowItem.ProductCost = productCost;
                    hasValue = true;
                }
                else
                    errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'ProductCost' is not a valid number");
            }

            #endregion

            #region OverriddenPrice

            productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.OverriddenPrice);
            if (productValue.HasValue)
            {
                // A blank cell in a mapped OverriddenPrice column sets the override to null, which
                // removes the override rather than skipping the field, and no markup is applied to
                // this column.
                if (string.IsNullOrWhiteSpace(productValue.Value))
                {
                    rowItem.HasOverriddenPrice = true;
                    rowItem.OverriddenPrice = null;
                    hasValue = true;
                }
                else
                {
                    if (ReadDecimalValue(importTemplate, productValue.Value, out var overriddenPrice))
                    {
                        rowItem.HasOverriddenPrice = true;
                        rowItem.OverriddenPrice = overriddenPrice;
                        hasValue = true;
                    }
                    else
                        errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'OverriddenPrice' is not a valid number");
                }
            }

            #endregion

            #region BasepriceAmount

            productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.BasepriceAmount);
            if (productValue.HasValue)
            {
                if (ReadDecimalValue(importTemplate, productValue.Value!, out var basepriceAmount))
                {
                    var priceMarkup = colMappings[(int)ProductColumnDestination.BasepriceAmount].PriceMarkup;
                    if (priceMarkup != decimal.Zero)
                        basepriceAmount = basepriceAmount * (100 + priceMarkup) / 100;
                    rowItem.BasepriceAmount = basepriceAmount;
                    hasValue = true;
                }
                else
                    errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'BasepriceAmount' is not a valid number");
            }

            #endregion

            #region BasepriceBaseAmount

            productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.BasepriceBaseAmount);
            if (productValue.HasValue)
            {
                if (ReadDecimalValue(importTemplate, productValue.Value!, out var basepriceBaseAmount))
                {
                    var priceMarkup = colMappings[(int)ProductColumnDestination.BasepriceBaseAmount].PriceMarkup;
                    if (priceMarkup != decimal.Zero)
                        basepriceBaseAmount = basepriceBaseAmount * (100 + priceMarkup) / 100;
                    rowItem.BasepriceBaseAmount = basepriceBaseAmount;
                    hasValue = true;
                }
                else
                    errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'BasepriceBaseAmount' is not a valid number");
            }

            #endregion

            #region WarehouseId and WarehouseReservedQuantity

            productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.WarehouseId);
            if (productValue.HasValue)
            {
                // The warehouse id alone does not make the row valid; hasValue is set only when
                // the reserved quantity also parses, and that column is read only after a valid
                // id.
                if (int.TryParse(productValue.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out int warehouseId))
                {
                    rowItem.WarehouseId = warehouseId;

                    // The reserved quantity is checked only inside the valid-id branch, so it is
                    // ignored when there is no warehouse id.
                    productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.WarehouseReservedQuantity);
                    if (productValue.HasValue)
                    {
                        if (int.TryParse(productValue.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out int reservedQuantity))
                        {
                            rowItem.WarehouseReservedQuantity = reservedQuantity;
                            hasValue = true;
                        }
                        else
                            errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'WarehouseReservedQuantity' is not a valid number");
                    }
                }
                else
                    errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'WarehouseId' is not a valid number");
            }

            #endregion

            #region TierPrice

            // Tier pricing is considered only when both the quantity and the price columns are
            // present in this row.
            ProductValue tierPrice_Quantity_value = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.TierPrice_Quantity);
            productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.TierPrice_Price);

            // Once both are present the row must produce a complete tier price, or the check at
            // the end of this block drops the whole row, whatever other fields it holds.
            if (tierPrice_Quantity_value.HasValue && productValue.HasValue)
            {
                if (int.TryParse(tierPrice_Quantity_value.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out int tierPrice_Quantity))
                {
                    rowItem.TierPrice_Quantity = tierPrice_Quantity;
                    hasValue = true;
                }
                else
                    errors.Add($"{tierPrice_Quantity_value.Value} file:'{file}' rowNumber:{rowNumber} column:'TierPrice_Quantity' is not a valid number");

                // The tier price gets its own markup, just like the main price.
                if (ReadDecimalValue(importTemplate, productValue.Value!, out var tierPrice_Price))
                {
                    var priceMarkup = colMappings[(int)ProductColumnDestination.TierPrice_Price].PriceMarkup;
                    if (priceMarkup != decimal.Zero)
                        tierPrice_Price = tierPrice_Price * (100 + priceMarkup) / 100;
                    rowItem.TierPrice_Price = tierPrice_Price;
                    //do not set hasValue as this is validity criteria
                }
                else
                    errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'TierPrice_Price' is not a valid number");

                productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.TierPrice_StoreId);
                // The store, role and date columns are optional: blank cells are skipped and only
                // non-blank values that fail to parse are reported.
                if (productValue.HasValue && !string.IsNullOrWhiteSpace(productValue.Value))
                {
                    if (int.TryParse(productValue.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out int storeId))
                        rowItem.TierPrice_StoreId = storeId;
                    else
                        errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'TierPrice_StoreId' is not a valid number");
                }

                productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.TierPrice_CustomerRoleId);
                if (productValue.HasValue && !string.IsNullOrWhiteSpace(productValue.Value))
                {
                    if (int.TryParse(productValue.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out int customerRoleId))
                        rowItem.TierPrice_CustomerRoleId = customerRoleId;
                    else
                        rowItem.TierPrice_CustomerRoleId = (await EngineContext.Current.Resolve<ICustomerService>().GetCustomerRoleBySystemNameAsync(productValue.Value!))?.Id;

                    // A numeric value is used as the role id without lookup; any other text is
                    // looked up by system name, and a name with no match leaves the id null and is
                    // reported.
                    if (rowItem.TierPrice_CustomerRoleId == null)
                        errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'TierPrice_CustomerRoleId' the Customer role was not found");
                }

                productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.TierPrice_StartDateTimeUtc);
                if (productValue.HasValue && !string.IsNullOrWhiteSpace(productValue.Value))
                {
                    if (ReadDateTimeValue(importTemplate, productValue.Value, out var dateTimeVal))
                        rowItem.TierPrice_StartDateTimeUtc = dateTimeVal;
                    else
                        errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'TierPrice_StartDateTimeUtc' is not a valid DateTime");
                }

                productValue = await ReadProductValueAsync(importTemplate, rowNumber, rows, colMappings, file, ProductColumnDestination.TierPrice_EndDateTimeUtc);
                if (productValue.HasValue && !string.IsNullOrWhiteSpace(productValue.Value))
                {
                    if (ReadDateTimeValue(importTemplate, productValue.Value, out var dateTimeVal))
                        rowItem.TierPrice_EndDateTimeUtc = dateTimeVal;
                    else
                        errors.Add($"{productValue.Value!} file:'{file}' rowNumber:{rowNumber} column:'TierPrice_EndDateTimeUtc' is not a valid DateTime");
                }

                // A row whose tier quantity or price is not set is discarded entirely, after its
                // errors have already been recorded.
                if (rowItem.TierPrice_Quantity == null || rowItem.TierPrice_Price == null)
                    return null;
            }

            #endregion

            // Rows that reach here with no parsed updatable field are discarded, and
            // ImportItemsAsync never sees them.
            if (!hasValue)
                return null;

            return rowItem;
        }

        #endregion

        #endregion

        #region Nested class

        /// <summary>
        /// Result of ReadProductValueAsync: it separates a column that is not there from one that
        /// is present but empty.
        /// </summary>
        public class ProductValue
        {
            /// <summary>
            /// True only when the column is mapped and the row is long enough to contain it.
            /// </summary>
            public bool HasValue { get; set; } = false;
            public string Value { get; set; }
        }

        #endregion
    }
}
