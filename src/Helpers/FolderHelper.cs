/*
 * Finds, reads and deletes import files for an update template through nopCommerce's file
 * provider. Each method resolves the plugin settings, the provider and the logger from the engine
 * container on every call. GetFilesAsync turns the template's folder setting into a directory and
 * a search pattern, lists the matching files, then narrows them by the template's file type.
 * GetOneFileAsync and DeleteFileAsync each take one file path. Failures inside the try blocks are
 * not rethrown: each adds a message to the caller's errors list, writes to the debug log when
 * enabled and to the nopCommerce error log, then returns an empty list, null or nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Helpers
{
    public static class FolderHelper
    {
        /// <summary>
        /// Never returns null: on a blank folder, a missing directory or a caught exception, the
        /// list is empty and the reason is in errors.
        /// </summary>
        public static async Task<IList<string>> GetFilesAsync(UpdateTemplate importTemplate, List<string> errors)
        {
            var result = new List<string>();

            // This check runs before any services are resolved, so a blank folder setting costs
            // nothing beyond the error message.
            if (string.IsNullOrWhiteSpace(importTemplate.FileFolder))
            {
                errors.Add("File folder is not specified for this template. Please define the folder path to import files.");
                return result;
            }

            var automaticUpdatesSettings = EngineContext.Current.Resolve<AutomaticUpdatesSettings>();
            bool showDebugInfo = automaticUpdatesSettings.showDebugInfo;
            var zendatraLogger = new ZENDATRALogger(showDebugInfo);
            var fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();
            
            try
            {
                var folderPath = importTemplate.FileFolder;
                
                // Check if the path is absolute (rooted) 
                if (!System.IO.Path.IsPathRooted(folderPath))
                {
                    // For relative paths, use nopCommerce's file provider to resolve the path
                    folderPath = fileProvider.MapPath(folderPath);
                }
                
                if (showDebugInfo)
                {
                    await zendatraLogger.LogMessageAsync($"Update Template ID {importTemplate.Id}, folderPath: '{folderPath}', original FileFolder: '{importTemplate.FileFolder}'");
                }

                //try to get the list of all defined files using supported patterns in the selected folder
                var dir = folderPath;
                var pattern = "*.*";
                // Splits the path so its last segment can act as a file pattern, for example
                // "C:\Imports\*.csv" becomes dir "C:\Imports" and pattern "*.csv".
                var directorypath = fileProvider.GetDirectoryName(folderPath);
                var directoryFilename = fileProvider.GetFileName(folderPath);

                // Without a directory part, such as a bare root path, the whole path stays the
                // directory with pattern "*.*".
                if (!string.IsNullOrEmpty(directorypath))
                {
                    // A last segment with a wildcard or a dot-extension is treated as a pattern,
                    // so "C:\Imports\Daily" keeps "*.*" but a folder named "Feed.v2" would be read
                    // as a file pattern.
                    if (directoryFilename.Contains("*") || directoryFilename.Contains("?") 
                        || System.IO.Path.HasExtension(directoryFilename))
                    {
                        dir = directorypath;
                        pattern = directoryFilename;
                    }
                }

                if (showDebugInfo)
                {
                    await zendatraLogger.LogMessageAsync(
                        $"Update Template ID {importTemplate.Id},  Full folderPath '{folderPath}', pattern: '{pattern}', dir: '{dir}'");
                }

                if (fileProvider.DirectoryExists(dir))
                {
                    var dirFiles = fileProvider.EnumerateFiles(dir, pattern, true);
                    // The extension filter is case-insensitive and applies on top of the pattern,
                    // for example "*.*" with CSV keeps "a.CSV" and "b.tsv" but drops "c.txt"; a
                    // file type with no case here keeps every matched file.
                    switch (importTemplate.ImportFileType)
                    {
                        case ImportFileType.CSV:
                            dirFiles = dirFiles.Where(s => s.ToLower().EndsWith(@".csv") || s.ToLower().EndsWith(@".tsv"));
                            break;
                        case ImportFileType.TXT:
                            dirFiles = dirFiles.Where(s => s.ToLower().EndsWith(@".txt") || s.ToLower().EndsWith(@".dat"));
                            break;
                        case ImportFileType.XLSX:
                            dirFiles = dirFiles.Where(s => s.ToLower().EndsWith(@".xlsx") || s.ToLower().EndsWith(@".xlsm"));
                            break;
                        case ImportFileType.XML:
                            dirFiles = dirFiles.Where(s => s.ToLower().EndsWith(@".xml") || s.ToLower().EndsWith(@".acx"));
                            break;
                    }
                    
                    foreach (var file in dirFiles)
                    {
                        result.Add(file);
                    }
                }
                else
                {
                    // The message names the resolved directory, not the original setting, which
                    // helps when a relative path was mapped somewhere unexpected.
                    errors.Add($"Folder or files not found ({dir}). Please check your settings.");
                }
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the caller; the full exception goes to the
                // nopCommerce log below.
                errors.Add($"Problem getting files from Folder ({importTemplate.FileFolder}): {ex.Message}");
                if (showDebugInfo)
                {
                    await zendatraLogger.LogMessageAsync($"Update Template ID {importTemplate.Id}, Error getting files from Folder {importTemplate.FileFolder}, error: {ex.Message}");
                }
                await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"Error getting files from Folder ({importTemplate.FileFolder}) importing into Template ID {importTemplate.Id}",ex);
            }

            return result;
        }
        
        /// <summary>
        /// Returns null both for a blank name and for a read failure, so callers must check for
        /// null rather than an empty array.
        /// </summary>
        public static async Task<byte[]> GetOneFileAsync(UpdateTemplate importTemplate, string file, List<string> errors)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                errors.Add("File name is not specified.");
                return null;
            }

            var automaticUpdatesSettings = EngineContext.Current.Resolve<AutomaticUpdatesSettings>();
            bool showDebugInfo = automaticUpdatesSettings.showDebugInfo;
            var zendatraLogger = new ZENDATRALogger(showDebugInfo);
            var fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();
            
            try
            {
                // Loads the whole file into memory in one read.
                return await fileProvider.ReadAllBytesAsync(file);
            }
            catch (Exception ex)
            {
                errors.Add($"Problem getting file: {file}, error: {ex.Message}");
                if (showDebugInfo)
                {
                    await zendatraLogger.LogMessageAsync($"Update Template ID {importTemplate.Id}, Error getting file: {file}, error: {ex.Message}");
                }
                await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"Error getting file: {file} importing into Template ID {importTemplate.Id}",ex);
                return null;
            }
        }
        
        /// <summary>
        /// Has no blank-name check, unlike GetOneFileAsync, so a blank path reaches DeleteFile and
        /// any exception it throws ends up in errors.
        /// </summary>
        public static async Task DeleteFileAsync(UpdateTemplate importTemplate, string file, List<string> errors)
        {
            var automaticUpdatesSettings = EngineContext.Current.Resolve<AutomaticUpdatesSettings>();
            bool showDebugInfo = automaticUpdatesSettings.showDebugInfo;
            var zendatraLogger = new ZENDATRALogger(showDebugInfo);
            var fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();
            
            try
            {
                // This call is synchronous even though the method is async; the awaits happen only
                // in the error path.
                fileProvider.DeleteFile(file);
            }
            catch (Exception ex)
            {
                errors.Add($"Problem deleting file ({file}), error: {ex.Message}");
                if (showDebugInfo)
                {
                    await zendatraLogger.LogMessageAsync($"Update Template ID {importTemplate.Id}, Error deleting file ({file}), error: {ex.Message}");
                }
                await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"Error deleting file ({file}) importing into Template ID {importTemplate.Id}",ex);
            }
        }
    }
}
