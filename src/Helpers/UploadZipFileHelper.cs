using System.IO.Compression;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Extentions;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;

/// <summary>
/// Provides utility methods for handling file uploads, including ZIP archive extraction and file retrieval for imports.
/// </summary>
public static class UploadZipFileHelper
{
    /// <summary>
    /// Asynchronously retrieves a list of file paths to be imported based on the specified import template.
    /// </summary>
    /// <param name="importTemplate">The update template that defines the import configuration and file source type.</param>
    /// <param name="errors">A list to which any error messages encountered during file retrieval will be added.</param>
    /// <returns>
    /// A list of file paths retrieved according to the import template; returns an empty list if no files are found or an error occurs.
    /// </returns>
    public static async Task<IList<string>> GetFilesAsync(UpdateTemplate importTemplate, List<string> errors)
    {
        List<string> files = [];
        var settings = EngineContext.Current.Resolve<AutomaticUpdatesSettings>();
        bool showDebugInfo = settings.showDebugInfo;
        var zendatraLogger = new ZENDATRALogger(showDebugInfo);
        var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
        var dir = fileProvider.Combine(fileProvider.MapPath("~/content/files"), AutomaticUpdatesDefaults.IMPORTS_DIRECTORY);
        string importfile = fileProvider.Combine(dir, UploadZipFileHelper.CreateImportFileName(importTemplate));
        if (!fileProvider.FileExists(importfile))
        {
            errors.Add("Uploded file doesn't exist.");
            return files;
        }
        if(importTemplate.FileSource == FileSource.UploadZipFile)
        {
            string unZipFolder = fileProvider.Combine(dir, importTemplate.Id.ToString());
            try
            {
                //delete if exists
                if (fileProvider.DirectoryExists(unZipFolder))
                {
                    fileProvider.DeleteDirectory(unZipFolder);
                }
                fileProvider.CreateDirectory(unZipFolder);

                var fileBytes = await fileProvider.ReadAllBytesAsync(importfile);
                using (var inputStream = new MemoryStream(fileBytes))
                using (var archiveFile = new ZipArchive(inputStream))
                {
                    foreach (var zipEntry in archiveFile.Entries)
                    {
                        if (!string.IsNullOrEmpty(zipEntry.Name))
                        {
                            // Sanitize entry path to prevent Zip Slip path traversal
                            string? destinationPath = LocalFileHelper.GetPathInsideFolder(unZipFolder, zipEntry.FullName);
                            if (destinationPath == null)
                            {
                                errors.Add($"Skipped unsafe zip entry (path traversal): {zipEntry.FullName}");
                                continue;
                            }
                            string directoryPath = fileProvider.GetDirectoryName(destinationPath);
                            if (!fileProvider.DirectoryExists(directoryPath))
                                fileProvider.CreateDirectory(directoryPath);

                            zipEntry.ExtractToFile(destinationPath, overwrite: true); //Extract the file to local directory
                            if (importTemplate.IsImportFile(destinationPath))
                            {
                                files.Add(destinationPath);
                            }
                        }
                    }
                }
                if(files.Count == 0)
                {
                    errors.Add("Import file (ZIP) doesn't contain a file to import.");
                }
            }
            catch (Exception exc)
            {
                errors.Add($"Import file (ZIP) {importfile}. Error message: {exc.Message}");
                if (showDebugInfo)
                    await zendatraLogger.LogMessageAsync($"Import template ID: {importTemplate.Id} Import file (ZIP) {importfile}. Error message: {exc.Message}");
            }
        }
        else if (importTemplate.FileSource == FileSource.UploadFile)
        {
            files.Add(importfile);
        }
        return files;
    }

    /// <summary>
    /// Asynchronously reads all bytes from the specified file.
    /// </summary>
    /// <param name="importTemplate">The update template associated with the import operation, used for logging and error handling.</param>
    /// <param name="file">The path to the file to read.</param>
    /// <param name="errors">A list to which any error messages encountered during the operation are added.</param>
    /// <returns>
    /// A task that represents the asynchronous read operation. The task result contains the file's bytes, or null if the file could not be read.
    /// </returns>
    public static async Task<byte[]> GetOneFileAsync(UpdateTemplate importTemplate, string file, List<string> errors)
    {
        if (string.IsNullOrWhiteSpace(file))
        {
            errors.Add("File name is empty or contains no characters.");
            return null;
        }
        var settings = EngineContext.Current.Resolve<AutomaticUpdatesSettings>();
        bool showDebugInfo = settings.showDebugInfo;
        var zendatraLogger = new ZENDATRALogger(showDebugInfo);
        var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
        try
        {
            return await fileProvider.ReadAllBytesAsync(file);
        }
        catch (Exception exc)
        {
            errors.Add($"File {file} is locked by another application or you have no permission to read it. Error message: {exc.Message}");
            if (showDebugInfo)
                await zendatraLogger.LogMessageAsync($"Import template ID: {importTemplate.Id} File {file} is locked by another application or you have no permission to read it. Error message: {exc.Message}");
            var logger = EngineContext.Current.Resolve<Nop.Services.Logging.ILogger>();
            await logger.ErrorAsync($"File {file} is locked by another application or you have no permission to read it.(Import template ID: {importTemplate.Id}) ", exc);
            return null;
        }
    }

    /// <summary>
    /// Constructs the full file path for the specified import file using the provided import template.
    /// </summary>
    /// <param name="importTemplate">The import template used to determine the directory for the import file.</param>
    /// <param name="file">The name of the import file.</param>
    /// <returns>The full path to the specified import file.</returns>
    public static string GetFilePath(UpdateTemplate importTemplate, string file)
    {
        var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
        var dir = fileProvider.Combine(fileProvider.MapPath("~/content/files"), AutomaticUpdatesDefaults.IMPORTS_DIRECTORY);
        return fileProvider.Combine(dir, importTemplate.Id.ToString(), file);
    }

    /// <summary>
    /// Asynchronously deletes the import file and its associated directory for the specified update template.
    /// </summary>
    /// <remarks>
    /// This method attempts to delete the import file and directory without throwing exceptions if the files do not exist or if an error occurs during deletion.
    /// </remarks>
    /// <param name="importTemplate">The update template whose import file and directory are to be deleted.</param>
    public static Task DeleteFileAsync(UpdateTemplate importTemplate)
    {
        var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
        var dir = fileProvider.Combine(fileProvider.MapPath("~/content/files"), AutomaticUpdatesDefaults.IMPORTS_DIRECTORY);
        string zipfile = fileProvider.Combine(dir, UploadZipFileHelper.CreateImportFileName(importTemplate));
        string unZipFolder = fileProvider.Combine(dir, importTemplate.Id.ToString());
        try
        {
            //delete if exists
            if (fileProvider.FileExists(zipfile))
            {
                fileProvider.DeleteFile(zipfile);
            }
            if (fileProvider.DirectoryExists(unZipFolder))
            {
                fileProvider.DeleteDirectory(unZipFolder);
            }
        }
        catch
        {
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Creates the filename for an imported file based on the specified import template.
    /// </summary>
    /// <param name="importTemplate">The import template containing the file source and import file type information.</param>
    /// <returns>A string representing the import file name, formatted according to the template and file type.</returns>
    public static string CreateImportFileName(UpdateTemplate importTemplate)
    {
        string fileType = ".csv";
        if(importTemplate.FileSource == FileSource.UploadZipFile)
            fileType = ".zip";
        else if (importTemplate.FileSource == FileSource.UploadFile)
        {
            switch (importTemplate.ImportFileType)
            {
                case ImportFileType.XML:
                    fileType = ".xml";
                    break;
                case ImportFileType.TXT:
                    fileType = ".txt";
                    break;
                case ImportFileType.CSV:
                    fileType = ".csv";
                    break;
                case ImportFileType.XLSX:
                    fileType = ".xlsx";
                    break;
            }
        }
        return $"Template_{importTemplate.Id}Import{fileType}";
    }
}
