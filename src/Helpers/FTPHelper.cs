/*
 * Connects to a remote server over SFTP (SSH.NET's SftpClient) or FTP/FTPES (FtpWebRequest) for an
 * update template, to test a connection, list matching files, download one file or delete one.
 * Each public method reads protocol, host, port, credentials and passive mode from the template's
 * FTPSettingsXML, rejects a blank protocol or host and trims one trailing slash from the host. It
 * then branches: ProtocolType.SFTP goes through SftpClient with a host-key check, and any other
 * protocol goes through a URL built from host, port and the folder part of FileMaskFTP. Failures
 * are caught and reported rather than thrown.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Feed.AutomaticUpdates.Core;
using MelveVo.Plugin.Feed.AutomaticUpdates.Extentions;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Helpers
{
    /// <summary>
    /// Holds no state: each method resolves its services from EngineContext.Current on every call
    /// and creates its own SftpClient or FtpWebRequest. Names from GetFilesAsync fit the file
    /// parameter of GetOneFileAsync and DeleteFileAsync. SFTP listings return full remote paths
    /// that SftpClient uses as given. FTP listings return bare names, which those methods join
    /// again to the folder of FileMaskFTP.
    /// </summary>
    public static class FTPHelper
    {
        /// <summary>
        /// Splits a mask at its last slash into a folder with a leading slash and a final segment.
        /// For example, "/in/sub/prices*.csv" gives folder "/in/sub" and file "prices*.csv".
        /// "prices.csv" gives folder "" and file "prices.csv". A null or blank mask gives "" for
        /// both, and "in/" gives folder "/in" with an empty file.
        /// </summary>
        public static void GetFolderAndFile(string filemask, out string folder, out string file)
        {
            if (string.IsNullOrWhiteSpace(filemask))
            {
                filemask = "";
            }
            // Only one leading slash is dropped. Without this step, "/in/a.csv" would split at
            // index 3 and the folder would become "//in".
            if (filemask.StartsWith("/"))
            {
                filemask = filemask.Substring(1);
            }
            file = filemask;
            folder = "";
            if (!string.IsNullOrWhiteSpace(filemask) && filemask.Contains("/"))
            {
                // LastIndexOf keeps every earlier segment in the folder, so "a/b/c.csv" splits at
                // index 3 into "/a/b" and "c.csv".
                var split = filemask.LastIndexOf("/");
                folder = "/" + filemask.Substring(0, split);
                file = filemask.Substring(split + 1);
            }
        }

        /// <summary>
        /// Turns a glob mask into an anchored, case-insensitive regex over whole file names. For
        /// example, "stock_*.csv" becomes "^stock_.*\.csv$", which matches "STOCK_01.CSV" but not
        /// "stock_01.csv.bak".
        /// </summary>
        private static Regex BuildFileMaskRegex(string? fileMask)
        {
            string mask = (fileMask ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(mask))
            {
                // A null, empty or whitespace-only mask falls back to "*", which gives "^.*$" and
                // lets every name through.
                mask = "*";
            }
            // Escape runs first so characters such as "." stay literal. Only afterwards are the
            // escaped glob symbols turned back into wildcards: "\*" becomes ".*" and "\?" becomes
            // ".", so "a?.txt" becomes "^a.\.txt$".
            string pattern = "^" + Regex
                .Escape(mask)
                //Handle the the glob style wildcard symbols that are also special regex symbols
                .Replace(@"\*", ".*")
                .Replace(@"\?", ".")
                + "$";
            return new Regex(pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Returns true only when the SFTP client reports IsConnected after Connect, or when the
        /// FTP server answers a directory listing of its root. A null template or a blank protocol
        /// or host returns false without saving any report. Every other outcome is stored on the
        /// template through SaveReportAsync, at Success or Error level.
        /// </summary>
        public async static Task<bool> CheckConnectionAsync(Domain.UpdateTemplate importTemplate)
        {
            if (importTemplate == null)
            {
                return false;
            }

            // The report starts with the UTC time and the template id. Later steps only append to
            // it, and it is saved once at the end of whichever branch runs.
            List<string> reportMessages = [$"Report for template {DateTime.UtcNow}",
                $"Template identifier: {importTemplate.Id}"];

            var protocol = string.Empty;
            var hostname = string.Empty;
            var port = string.Empty;
            var username = string.Empty;
            var password = string.Empty;
            var passivemode = false;
            var importManagerAttributeParser = EngineContext.Current.Resolve<IImportManagerAttributeParser>();
            // The parser fills all six values from the template's XML; the initial empty values
            // are overwritten by the out parameters.
            importManagerAttributeParser.GetFTPSettings(importTemplate.FTPSettingsXML, out protocol, out hostname, out port, out username, out password, out passivemode);

            if (string.IsNullOrWhiteSpace(protocol))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(hostname))
            {
                return false;
            }

            bool isconnected = false;
            protocol = protocol.ToLower();
            // Removes a single trailing slash, so "myhost/" becomes "myhost", but "myhost//" still
            // ends in one slash.
            if (hostname.EndsWith("/"))
                hostname = hostname.Substring(0, hostname.Length - 1);

            if (protocol == ProtocolType.SFTP)
            {
                hostname = hostname.ToLower();
                if (hostname.StartsWith("sftp://"))
                {
                    hostname = hostname.Substring(7);
                }

                var pathsftp = "";

                // A host setting may carry a path. For example, "myhost/in" gives pathsftp "/in/"
                // and host "myhost". Because of the check indexpath > 0, a host that starts with
                // "/" is left whole.
                var indexpath = hostname.IndexOf('/');
                if (indexpath > 0)
                {
                    pathsftp = hostname.Substring(indexpath) + "/";
                    hostname = hostname.Substring(0, indexpath);
                }

                int portsftp = 0;
                // TryParse leaves 0 when the port is blank or not a number, and 0 then becomes the
                // SSH default 22. So "" or "abc" gives 22, while "2222" stays 2222.
                int.TryParse(port, out portsftp);

                if (portsftp == 0)
                    portsftp = 22;

                SftpHostKeyCheck? hostKeyCheck = null;
                try
                {
                    // The using declaration disposes the client when the try block ends, which
                    // closes the session on success and on exception.
                    using var sftp = new SftpClient(hostname, portsftp, username, password);
                    // CheckHostKey runs before Connect, so whatever it sets up on the client is in
                    // place during the handshake. Its result is declared outside the try so the
                    // catch can still append host-key details through AddHostKeyError.
                    hostKeyCheck = sftp.CheckHostKey(importTemplate);
                    sftp.Connect();
                    if (sftp.IsConnected)
                    {
                        isconnected = true;

                        // The host key is saved only after a successful connection, and its
                        // messages go into the same report that is saved as Success.
                        await ServerFingerprintHelper.SaveHostKeyAsync(importTemplate, hostKeyCheck, reportMessages);
                        reportMessages.Add($"Connection is successfull.");
                        await importTemplate.SaveReportAsync(reportMessages, ReportLevel.Success);
                    }
                }
                catch (Exception exc)
                {
                    // Any failure, including a rejected host key, authentication or an unreachable
                    // host, ends here. The report is then saved at Error level.
                    reportMessages.Add($"Connect error: {exc.Message}");
                    hostKeyCheck.AddHostKeyError(reportMessages);
                    await importTemplate.SaveReportAsync(reportMessages, ReportLevel.Error);
                }
            }
            else
            {
                // The port becomes a URL suffix, so "21" gives ":21", and a blank port gives ""
                // and leaves the port to the URI's scheme default.
                if (!string.IsNullOrWhiteSpace(port))
                {
                    port = $":{port}";
                }
                else
                {
                    port = "";
                }

                // The URL scheme comes from the ProtocolType.FTPS constant for both FTP and FTPES;
                // only EnableSsl differs between them. No folder is added, so the test lists the
                // server's root, for example "myhost:21" after the scheme.
                var ftppath = string.Format("{0}://{1}{2}", ProtocolType.FTPS, hostname, port);
                try
                {
                    // A malformed host or port makes new Uri throw before any request is made. The
                    // general catch below reports that error.
                    FtpWebRequest request = WebRequest.Create(new Uri(ftppath)) as FtpWebRequest;
                    request.Method = WebRequestMethods.Ftp.ListDirectory;
                    request.UsePassive = passivemode;
                    request.Credentials = new NetworkCredential(username, password);
                    // FTPES turns on TLS and forces passive mode whatever the configured
                    // passivemode says. UseCertificateValidation has to run before
                    // GetResponseAsync, because that call opens the connection.
                    if (protocol == ProtocolType.FTPES)
                    {
                        request.EnableSsl = true;
                        request.UsePassive = true;
                        ftppath.UseCertificateValidation(importTemplate);
                    }
                    // Getting a response is the success test: the server accepted the login and
                    // the listing command. The response body is not read and is only disposed.
                    using var response = await request.GetResponseAsync();

                    isconnected = true;
                    reportMessages.Add($"Connection is successfull.");
                    await importTemplate.SaveReportAsync(reportMessages, ReportLevel.Success);
                }
                catch (WebException wexc)
                {
                    // When the server replied, the exception carries an FtpWebResponse whose
                    // status code, for example 530 after a failed login, is added to the report.
                    // Without a reply the code prints as empty.
                    var response = wexc.Response as FtpWebResponse;
                    reportMessages.Add($"Connect error: {wexc.Message}, {response?.StatusCode}");
                    // Receives the same ftppath string that was passed to
                    // UseCertificateValidation, so both calls refer to one URL.
                    ftppath.AddCertificateError(reportMessages);
                    await importTemplate.SaveReportAsync(reportMessages, ReportLevel.Error);
                }
                catch (Exception exc)
                {
                    reportMessages.Add($"Connect error: {exc.Message}");
                    ftppath.AddCertificateError(reportMessages);
                    await importTemplate.SaveReportAsync(reportMessages, ReportLevel.Error);
                }
            }

            // Also returns false when Connect returns but IsConnected is false; in that case no
            // report is saved.
            return isconnected;
        }

        /// <summary>
        /// Get List of file to import
        /// </summary>
        /// <param name="importTemplate">Import template</param>
        /// <param name="errors">If exceptions, errors list to return</param>
        /// <returns>List of files</returns>
        public async static Task<IList<string>> GetFilesAsync(Domain.UpdateTemplate importTemplate, List<string> errors)
        {
            // The debug flag is read once per call. Debug lines go to a separate logger, while
            // failures are always written to errors and to the platform ILogger.
            var automaticUpdatesSettings = EngineContext.Current.Resolve<AutomaticUpdatesSettings>();
            var showDebugInfo = automaticUpdatesSettings.showDebugInfo;
            var zendatraLogger = new ZENDATRALogger(showDebugInfo);
            List<string> files = [];
            var strProtocol = string.Empty;
            var strHost = string.Empty;
            var strPort = string.Empty;
            var strUsername = string.Empty;
            var strPassword = string.Empty;
            var blnPassiveMode = false;
            var importManagerAttributeParser = EngineContext.Current.Resolve<IImportManagerAttributeParser>();
            importManagerAttributeParser.GetFTPSettings(importTemplate.FTPSettingsXML, out strProtocol, out strHost, out strPort, out strUsername, out strPassword, out blnPassiveMode);

            // Unlike CheckConnectionAsync, missing settings are recorded in errors and an empty
            // list is returned. An empty result therefore means failure only when errors has
            // grown.
            if (string.IsNullOrWhiteSpace(strProtocol))
            {
                errors.Add($"Protocol must be indicated");
                return files;
            }

            if (string.IsNullOrWhiteSpace(strHost))
            {
                errors.Add($"Host must be indicated");
                return files;
            }

            strProtocol = strProtocol.ToLower();
            if (strHost.EndsWith("/"))
                strHost = strHost.Substring(0, strHost.Length - 1);

            if (strProtocol == ProtocolType.SFTP)
            {
                if (showDebugInfo)
                {
                    await zendatraLogger.LogMessageAsync($"GetFilesAsync - Start SFTP connection");
                }
                // This prefix check ignores case and keeps the host's original case, unlike the
                // other three methods, which lowercase the host first.
                if (strHost.StartsWith("sftp://", StringComparison.OrdinalIgnoreCase))
                {
                    strHost = strHost.Substring(7);
                }

                var strPath = "";

                // A path in the host setting gives the default folder. For example, "myhost/in"
                // gives strPath "/in" and host "myhost".
                var indexpath = strHost.IndexOf('/');
                if (indexpath > 0)
                {
                    strPath = strHost.Substring(indexpath);
                    strHost = strHost.Substring(0, indexpath);
                }

                // A folder in the file mask overrides the host's path. For example,
                // "/in/sub/stock*.csv/" is trimmed to "in/sub/stock*.csv", which gives strPath
                // "in/sub" and mask "stock*.csv". A mask without a slash keeps the host's folder.
                var strFilterMask = (importTemplate.FileMaskFTP ?? "").Trim();
                if (!string.IsNullOrEmpty(strFilterMask))
                {
                    if (strFilterMask.StartsWith("/"))
                    {
                        strFilterMask = strFilterMask.Substring(1);
                    }
                    if (strFilterMask.EndsWith("/"))
                    {
                        strFilterMask = strFilterMask.Substring(0, strFilterMask.Length - 1);
                    }
                    if (strFilterMask.Contains("/"))
                    {
                        var split = strFilterMask.LastIndexOf("/");
                        // Requiring split > 0 leaves a mask such as "//a" (which becomes "/a"
                        // after trimming) unsplit, so the whole "/a" stays the name filter.
                        if (split > 0)
                        {
                            strPath = strFilterMask.Substring(0, split);
                            strFilterMask = strFilterMask.Substring(split + 1);
                        }
                    }
                }
                // Normalizes the folder to have one leading slash and no trailing slash, with "/"
                // when empty. So "in/sub" becomes "/in/sub" and "" becomes "/".
                if (strPath.EndsWith("/"))
                    strPath = strPath.Substring(0, strPath.Length - 1);

                if (string.IsNullOrEmpty(strPath))
                {
                    strPath = "/";
                }
                else if (!strPath.StartsWith("/"))
                {
                    strPath = "/" + strPath;
                }

                int intPortSFTP = 0;
                int.TryParse(strPort, out intPortSFTP);

                if (intPortSFTP == 0)
                    intPortSFTP = 22;

                // Debug lines are buffered here and written in one log call only after the listing
                // succeeds. A failed listing discards them.
                var sb = new StringBuilder();
                if (showDebugInfo)
                {
                    sb.AppendLine($"GetFilesAsync - SFTP connection data: Host: {strHost}, Port: {intPortSFTP}, folder: {strPath}, strFileterMask: {strFilterMask}");
                }

                // The regex is built from the final name segment only, because the folder has
                // already been moved into strPath.
                var filterExpression = BuildFileMaskRegex(strFilterMask);
                SftpHostKeyCheck? hostKeyCheck = null;
                try
                {
                    using (var sftp = new SftpClient(strHost, intPortSFTP, strUsername, strPassword))
                    {
                        hostKeyCheck = sftp.CheckHostKey(importTemplate);
                        sftp.Connect();
                        // Saves the checked host key after Connect. It receives the caller's
                        // errors list, so any messages it records reach the caller.
                        await ServerFingerprintHelper.SaveHostKeyAsync(importTemplate, hostKeyCheck, errors);
                        // Lists a single folder without recursing. Subdirectories are skipped by
                        // the IsDirectory check.
                        foreach (var file in sftp.ListDirectory(strPath))
                        {
                            if (!file.IsDirectory)
                            {
                                if (showDebugInfo)
                                {
                                    sb.AppendLine($"GetFilesAsync - Process: {file.FullName}");
                                }
                                // A file is kept only if both the glob regex and the template's
                                // IsImportFile accept its name. FullName, the full remote path
                                // such as "/in/stock1.csv", is added because the SFTP branches of
                                // GetOneFileAsync and DeleteFileAsync use the given file as the
                                // remote path.
                                if (filterExpression.IsMatch(file.Name) && importTemplate.IsImportFile(file.Name, true))
                                {
                                    files.Add(file.FullName);
                                }
                            }
                        }
                    }
                    if (showDebugInfo)
                    {
                        await zendatraLogger.LogMessageAsync(sb.ToString());
                    }
                }
                catch (Exception exc)
                {
                    // The error goes into errors together with any host-key details. The ILogger
                    // entry is written whether or not debug info is on.
                    errors.Add($"Error get files list: {exc.Message}");
                    hostKeyCheck.AddHostKeyError(errors);
                    if (showDebugInfo)
                    {
                        await zendatraLogger.LogMessageAsync($"GetFilesAsync - Get items list error - Template ID: {importTemplate.Id}, error: {exc.Message}");
                    }
                    await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"InventoryManager. Getting list files at FTP/SFTP server - Error. Template ID: {importTemplate.Id}", exc);
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(strPort))
                {
                    strPort = $":{strPort}";
                }
                else
                {
                    strPort = "";
                }

                string folderpath = ""; string strFilter = "";
                // The folder and the name filter both come from FileMaskFTP; the host setting's
                // path is not split off in this branch. For example, "/in/stock*.csv" gives "/in"
                // and "stock*.csv".
                GetFolderAndFile(importTemplate.FileMaskFTP, out folderpath, out strFilter);

                // Builds the listing URL, for example host "myhost", port ":21" and folder "/in".
                // When the mask has no folder, the URL ends at the port.
                var ftppath = string.Format("{0}://{1}{2}{3}", ProtocolType.FTPS, strHost, strPort, folderpath);
                if (showDebugInfo)
                {
                    await zendatraLogger.LogMessageAsync($"GetFilesAsync - SFTP connection data: ftppath: {ftppath}");
                }
                try
                {
                    FtpWebRequest request = WebRequest.Create(new Uri(ftppath)) as FtpWebRequest;
                    // ListDirectory returns names only, one per line, which the loop below
                    // collects.
                    request.Method = WebRequestMethods.Ftp.ListDirectory;
                    request.UseBinary = true;
                    request.UsePassive = blnPassiveMode;
                    request.KeepAlive = true;
                    request.Credentials = new NetworkCredential(strUsername, strPassword);
                    if (strProtocol == ProtocolType.FTPES)
                    {
                        request.EnableSsl = true;
                        // As in CheckConnectionAsync, FTPES forces passive mode and TLS, and
                        // certificate validation is set before the request is sent.
                        request.UsePassive = true;
                        ftppath.UseCertificateValidation(importTemplate);
                    }
                    var fileList = new List<string>();
                    using (var response = (FtpWebResponse)await request.GetResponseAsync())
                    {
                        using (var sr = new StreamReader(response.GetResponseStream()))
                        {
                            // Reads the whole listing into fileList first, so filtering starts
                            // only after the response has been fully read and disposed.
                            while (!sr.EndOfStream)
                            {
                                fileList.Add(await sr.ReadLineAsync());
                            }
                        }
                    }
                    if (showDebugInfo)
                    {
                        // Make a string containing all the files.
                        StringBuilder sb = new();
                        sb.AppendLine($"GetFilesAsync - FTP connection data");
                        sb.AppendLine("Parameters:");
                        sb.AppendLine($"  Protocol: {strProtocol}");
                        sb.AppendLine($"  Hostname: {strHost}");
                        sb.AppendLine($"  Port: {strPort}");
                        sb.AppendLine($"  PassiveMode: {blnPassiveMode}");
                        sb.AppendLine($"  Folder: {folderpath}");
                        sb.AppendLine($"  FileMask: {strFilter}");
                        sb.AppendLine($"GetFilesAsync - SFTP connection data: ftppath: {ftppath}, found {fileList.Count()} files:");
                        foreach (var file in fileList)
                        {
                            sb.AppendLine($"	{file}");
                        }
                        await zendatraLogger.LogMessageAsync(sb.ToString());
                    }
                    var filterExpression = BuildFileMaskRegex(strFilter);
                    foreach (var file in fileList)
                    {
                        // IsImportFile sees the raw listing line. The name is then split with
                        // GetFolderAndFile because a server may prefix names with their folder, so
                        // "in/stock1.csv" becomes "stock1.csv" before the glob is matched.
                        if (importTemplate.IsImportFile(file, true))
                        {
                            string path = "";
                            string filename = "";
                            GetFolderAndFile(file, out path, out filename);
                            if (filterExpression.IsMatch(filename))
                            {
                                // Only the bare name is returned. GetOneFileAsync and
                                // DeleteFileAsync rebuild the full URL from the folder of
                                // FileMaskFTP, so they must receive the same template.
                                files.Add(filename);
                            }
                        }
                    }
                    if (showDebugInfo)
                    {
                        // Make a string containing all the files to process.
                        StringBuilder sb = new();
                        sb.AppendLine($"GetFilesAsync - SFTP found {files.Count()} files to process at this folder: {ftppath}");
                        foreach (var file in files)
                        {
                            sb.AppendLine($"	{file}");
                        }
                        await zendatraLogger.LogMessageAsync(sb.ToString());
                    }
                }
                catch (WebException wexc)
                {
                    // The FTP status code, such as 550 for a missing folder, is included when the
                    // server replied.
                    var response = wexc.Response as FtpWebResponse;
                    errors.Add($"Get files list error: {wexc.Message}, {response?.StatusCode}");
                    ftppath.AddCertificateError(errors);
                    if (showDebugInfo)
                    {
                        await zendatraLogger.LogMessageAsync($"Get files list error - Template ID: {importTemplate.Id}, error: {wexc.Message}, response status: {response?.StatusCode}");
                    }
                    await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"InventoryManager. Getting list files at FTP/SFTP server - Error. Template ID: {importTemplate.Id}", wexc);
                }
                catch (Exception exc)
                {
                    errors.Add($"Get files list error: {exc.Message}");
                    ftppath.AddCertificateError(errors);
                    if (showDebugInfo)
                    {
                        await zendatraLogger.LogMessageAsync($"Get files list error - Template ID: {importTemplate.Id}, error: {exc.Message}");
                    }
                    await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"InventoryManager. Getting list files at FTP/SFTP server - Error. Template ID: {importTemplate.Id}", exc);
                }
            }
            // Files found before an exception are not returned in the SFTP branch, because the
            // catch leaves the list as it was. The FTP branch adds names only after the listing
            // has been fully read, so on failure it returns an empty list.
            return files;
        }

        /// <summary>
        /// Get one file from FTP server
        /// </summary>
        /// <param name="importTemplate">Import template</param>
        /// <param name="file">FTP file to get</param>
        /// <param name="errors">If exceptions, errors list to return</param>
        /// <returns>File as byte array</returns>
        public async static Task<byte[]> GetOneFileAsync(Domain.UpdateTemplate importTemplate, string file, List<string> errors)
        {
            // Returns the file's bytes, or null after adding an entry to errors. A blank file name
            // or missing settings return null before any connection is made.
            var automaticUpdatesSettings = EngineContext.Current.Resolve<AutomaticUpdatesSettings>();
            var showDebugInfo = automaticUpdatesSettings.showDebugInfo;
            var zendatraLogger = new ZENDATRALogger(showDebugInfo);
            if (showDebugInfo)
            {
                await zendatraLogger.LogMessageAsync($"GetOneFileAsync. Template id: {importTemplate.Id}, file: {file}");
            }
            if (string.IsNullOrWhiteSpace(file))
            {
                errors.Add("GetOneFileAsync: File is empty");
                return null;
            }

            byte[] byteArray = null;
            var protocol = string.Empty;
            var hostname = string.Empty;
            var port = string.Empty;
            var username = string.Empty;
            var password = string.Empty;
            var passivemode = false;
            var importManagerAttributeParser = EngineContext.Current.Resolve<IImportManagerAttributeParser>();
            importManagerAttributeParser.GetFTPSettings(importTemplate.FTPSettingsXML, out protocol, out hostname, out port, out username, out password, out passivemode);

            if (string.IsNullOrWhiteSpace(protocol))
            {
                errors.Add($"Protocol must be indicated. File {file}");
                return null;
            }

            if (string.IsNullOrWhiteSpace(hostname))
            {
                errors.Add($"Hostname must be indicated. File {file}");
                return null;
            }

            protocol = protocol.ToLower();
            if (hostname.EndsWith("/"))
                hostname = hostname.Substring(0, hostname.Length - 1);

            // In the SFTP branch the file argument is used as the remote path exactly as given, so
            // it should be a full path such as the FullName values GetFilesAsync returns.
            if (protocol == ProtocolType.SFTP)
            {
                if (showDebugInfo)
                {
                    await zendatraLogger.LogMessageAsync($"GetOneFileAsync. File: {file}, SFTP protocol");
                }
                hostname = hostname.ToLower();
                if (hostname.StartsWith("sftp://"))
                {
                    hostname = hostname.Substring(7);
                }

                var pathsftp = "";

                var indexpath = hostname.IndexOf('/');
                if (indexpath > 0)
                {
                    // pathsftp is only written to the debug log; it is not combined with the file
                    // path.
                    pathsftp = hostname.Substring(indexpath) + "/";
                    hostname = hostname.Substring(0, indexpath);
                }

                int portsftp = 0;
                int.TryParse(port, out portsftp);

                if (portsftp == 0)
                    portsftp = 22;

                if (showDebugInfo)
                {
                    await zendatraLogger.LogMessageAsync($"GetOneFileAsync. File: {file}, host: {hostname}, port: {portsftp}, username: {username}, path: {pathsftp}");
                }
                SftpHostKeyCheck? hostKeyCheck = null;
                try
                {
                    using var sftp = new SftpClient(hostname, portsftp, username, password);
                    hostKeyCheck = sftp.CheckHostKey(importTemplate);
                    sftp.Connect();

                    // Here the host key is saved with null instead of a message list, so no
                    // host-key note is added to errors on success.
                    await ServerFingerprintHelper.SaveHostKeyAsync(importTemplate, hostKeyCheck, null);

                    using MemoryStream ms = new();
                    // Downloads the whole file into memory before returning, so memory use grows
                    // with file size.
                    sftp.DownloadFile(file, ms);
                    byteArray = ms.ToArray();
                    // Disconnects explicitly before the using declaration disposes the client.
                    sftp.Disconnect();
                }
                catch (Exception exc)
                {
                    errors.Add($"Getting file {file} at FTP/SFTP server Error. Message: {exc.Message}");
                    hostKeyCheck.AddHostKeyError(errors);
                    if (showDebugInfo)
                    {
                        await zendatraLogger.LogMessageAsync($"GetOneFileAsync. Getting file at FTP/SFTP server - Error. Template ID: {importTemplate.Id}, file: {file}, error: {exc.Message}");
                    }
                    await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"inventory. Getting {file} at FTP/SFTP server - Error. Template ID: {importTemplate.Id}", exc);
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(port))
                {
                    port = $":{port}";
                }
                else
                {
                    port = "";
                }

                string folderpath = ""; string filepath = "";
                // Only the folder part of FileMaskFTP is used; the name-filter part is ignored
                // because the exact file is already known.
                GetFolderAndFile(importTemplate.FileMaskFTP, out folderpath, out filepath);

                // Joins the folder and the bare name from GetFilesAsync. For example, host
                // "myhost", port ":21", mask "/in/stock*.csv" and file "stock1.csv" give
                // "myhost:21/in/stock1.csv" after the scheme. Without a folder it is
                // "myhost:21/stock1.csv".
                var ftppath = $"{ProtocolType.FTPS}://{hostname}{port}{folderpath}/{file}";
                if (showDebugInfo)
                {
                    await zendatraLogger.LogMessageAsync($"GetOneFileAsync. File: {file}, ftppath: {ftppath}");
                }

                try
                {
                    FtpWebRequest request = WebRequest.Create(new Uri(ftppath)) as FtpWebRequest;
                    request.Method = WebRequestMethods.Ftp.DownloadFile;
                    request.UseBinary = true;
                    request.UsePassive = passivemode;
                    request.KeepAlive = true;
                    request.Credentials = new NetworkCredential(username, password);
                    // NoCacheNoStore makes every download fetch the file from the server rather
                    // than from a local cache.
                    request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    if (protocol == ProtocolType.FTPES)
                    {
                        request.EnableSsl = true;
                        request.UsePassive = true;
                        ftppath.UseCertificateValidation(importTemplate);
                    }
                    using var response = (FtpWebResponse)await request.GetResponseAsync();
                    MemoryStream ms = new();
                    using (Stream dataStream = response.GetResponseStream())
                    {
                        // Copies the response stream into memory synchronously. byteArray is set
                        // only after the copy finishes, so a failure partway leaves it null.
                        dataStream.CopyTo(ms);
                    }
                    byteArray = ms.ToArray();
                }
                catch (WebException wexc)
                {
                    var response = wexc.Response as FtpWebResponse;
                    errors.Add($"Getting {file} at FTP/SFTP server - Error. Message: {wexc.Message}, response status: {response?.StatusCode}");
                    ftppath.AddCertificateError(errors);
                    if (showDebugInfo)
                    {
                        await zendatraLogger.LogMessageAsync($"GetOneFileAsync. Getting file at FTP/SFTP server - Error. Template ID: {importTemplate.Id}, file: {file}, error: {wexc.Message}, response status: {response?.StatusCode}");
                    }
                    await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"inventory. Getting {file} at FTP/SFTP server - Error. Template ID: {importTemplate.Id}", wexc);
                }
                catch (Exception exc)
                {
                    errors.Add($"Getting {file} at FTP/SFTP server - Error. Message: {exc.Message}");
                    ftppath.AddCertificateError(errors);
                    if (showDebugInfo)
                    {
                        await zendatraLogger.LogMessageAsync($"GetOneFileAsync. Getting file at FTP/SFTP server - Error. Template ID: {importTemplate.Id}, file: {file}, error: {exc.Message}");
                    }
                    await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"inventory. Getting {file} at FTP/SFTP server - Error. Template ID: {importTemplate.Id}", exc);
                }
            }

            // Stays null whenever the try in either branch failed.
            return byteArray;
        }

        /// <summary>
        /// Delete file at FTP server
        /// </summary>
        /// <param name="importTemplate">Template</param>
        /// <param name="file">File to delete</param>
        public async static Task DeleteFileAsync(Domain.UpdateTemplate importTemplate, string file, List<string> errors)
        {
            // Returns nothing. A failed deletion shows only as an entry in errors and in the log,
            // so callers have to check errors.
            var automaticUpdatesSettings = EngineContext.Current.Resolve<AutomaticUpdatesSettings>();
            var showDebugInfo = automaticUpdatesSettings.showDebugInfo;
            var zendatraLogger = new ZENDATRALogger(showDebugInfo);
            if (showDebugInfo)
            {
                await zendatraLogger.LogMessageAsync($"DeleteFileAsync - Start. Template Id: {importTemplate.Id}, file: {file}");
            }
            var protocol = string.Empty;
            var hostname = string.Empty;
            var port = string.Empty;
            var username = string.Empty;
            var password = string.Empty;
            var passivemode = false;
            var importManagerAttributeParser = EngineContext.Current.Resolve<IImportManagerAttributeParser>();
            importManagerAttributeParser.GetFTPSettings(importTemplate.FTPSettingsXML, out protocol, out hostname, out port, out username, out password, out passivemode);

            if (string.IsNullOrWhiteSpace(protocol))
            {
                errors.Add($"Protocol must be indicated. File: {file}");
                return;
            }

            if (string.IsNullOrWhiteSpace(hostname))
            {
                errors.Add($"Hostname must be indicated. File: {file}");
                return;
            }

            protocol = protocol.ToLower();
            if (hostname.EndsWith("/"))
                hostname = hostname.Substring(0, hostname.Length - 1);

            // As in GetOneFileAsync, the file argument is the remote path as given, and pathsftp
            // appears only in the debug log.
            if (protocol == ProtocolType.SFTP)
            {
                if (showDebugInfo)
                {
                    await zendatraLogger.LogMessageAsync($"DeleteFileAsync - SFTP File: {file}");
                }
                hostname = hostname.ToLower();
                if (hostname.StartsWith("sftp://"))
                {
                    hostname = hostname.Substring(7);
                }

                var pathsftp = "";

                var indexpath = hostname.IndexOf('/');
                if (indexpath > 0)
                {
                    pathsftp = hostname.Substring(indexpath) + "/";
                    hostname = hostname.Substring(0, indexpath);
                }

                int portsftp = 0;
                int.TryParse(port, out portsftp);

                if (portsftp == 0)
                    portsftp = 22;

                if (showDebugInfo)
                {
                    await zendatraLogger.LogMessageAsync($"DeleteFileAsync - SFTP File: {file}, host: {hostname}, port: {portsftp}, username: {username}, path: {pathsftp}");
                }
                SftpHostKeyCheck? hostKeyCheck = null;
                try
                {
                    using var sftp = new SftpClient(hostname, portsftp, username, password);
                    // The host key is checked before Connect, but unlike the other methods it is
                    // not saved here after a successful connection.
                    hostKeyCheck = sftp.CheckHostKey(importTemplate);
                    sftp.Connect();
                    // Deletes the exact path passed in, with no mask or folder applied. A missing
                    // file throws and is reported through the catch.
                    sftp.DeleteFile(file);
                    sftp.Disconnect();
                }
                catch (Exception exc)
                {
                    errors.Add($"Deleting {file} at FTP/SFTP server - Error. Message: {exc.Message}");
                    hostKeyCheck.AddHostKeyError(errors);
                    if (showDebugInfo)
                    {
                        await zendatraLogger.LogMessageAsync($"DeleteFileAsync - Deleting file at FTP/SFTP server - Error. Template ID: {importTemplate.Id}, file: {file}, error: {exc.Message}");
                    }
                    await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"inventory. Delete {file} at FTP/SFTP server - Error. Template ID: {importTemplate.Id}", exc);
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(port))
                {
                    port = $":{port}";
                }
                else
                {
                    port = "";
                }

                string folderpath = ""; string filepath = "";
                // The folder is rebuilt from FileMaskFTP in the same way as in GetOneFileAsync.
                // This makes the delete URL match the download URL for the same template and name.
                GetFolderAndFile(importTemplate.FileMaskFTP, out folderpath, out filepath);

                var ftppath = $"{ProtocolType.FTPS}://{hostname}{port}{folderpath}/{file}";
                if (showDebugInfo)
                {
                    await zendatraLogger.LogMessageAsync($"DeleteFileAsync - ftppath: {ftppath}");
                }

                try
                {
                    FtpWebRequest request = WebRequest.Create(new Uri(ftppath)) as FtpWebRequest;
                    // DeleteFile sends a delete command for the path in the URL; no data is
                    // transferred.
                    request.Method = WebRequestMethods.Ftp.DeleteFile;
                    request.UseBinary = true;
                    request.UsePassive = passivemode;
                    request.KeepAlive = true;
                    request.Credentials = new NetworkCredential(username, password);
                    request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    if (protocol == ProtocolType.FTPES)
                    {
                        request.EnableSsl = true;
                        request.UsePassive = true;
                        ftppath.UseCertificateValidation(importTemplate);
                    }
                    // Getting a response means the server accepted the deletion. The response is
                    // only disposed.
                    using var response = (FtpWebResponse)await request.GetResponseAsync();
                }
                catch (WebException wexc)
                {
                    // A server refusal, such as status 550, arrives here as a WebException with
                    // the status code attached.
                    var response = wexc.Response as FtpWebResponse;
                    errors.Add($"Deleting {file} at FTP/SFTP server - Error. Message: {wexc.Message}, response status: {response?.StatusCode}");
                    ftppath.AddCertificateError(errors);
                    if (showDebugInfo)
                    {
                        await zendatraLogger.LogMessageAsync($"DeleteFileAsync - Deleting file at FTP/SFTP server - Error. Template ID: {importTemplate.Id}, file: {file}, error: {wexc.Message}, response status: {response?.StatusCode}");
                    }
                    await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"inventory. Delete {file} at FTP/SFTP server - Error. Template ID: {importTemplate.Id}", wexc);
                }
                catch (Exception exc)
                {
                    errors.Add($"Deleting {file} at FTP/SFTP server - Error. Message: {exc.Message}");
                    ftppath.AddCertificateError(errors);
                    if (showDebugInfo)
                    {
                        await zendatraLogger.LogMessageAsync($"DeleteFileAsync - Deleting file at FTP/SFTP server - Error. Template ID: {importTemplate.Id}, file: {file}, error: {exc.Message}");
                    }
                    await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"inventory. Delete {file} at FTP/SFTP server - Error. Template ID: {importTemplate.Id}", exc);
                }
            }
        }
    }
}
