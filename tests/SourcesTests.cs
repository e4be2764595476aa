/*
 * Each test builds a fresh product priced 10 and a CSV template through ArrangeAsync, points it at
 * one source, runs it and reloads the price; the price in the feed proves the file was imported.
 * Random names from NewName keep tests on the shared host apart in products, folders and remote
 * files. Runs go through RunTemplateAsync or through posts to the edit page, whose form field
 * names pick the action. Connection checks and failures are judged by the notification class in
 * the returned page and by the UpdateReport rows written for the template.
 */
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Text;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;
using MelveVo.Plugin.Feed.AutomaticUpdates.ImportManager;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Tests;

/// <summary>
/// Every file source run from the edit page, check connection and backups, through the running host; the FTP and
/// SFTP servers are the ones tests/run.sh starts (AU_FTP_*, AU_SFTP_*)
/// </summary>
[Collection("host")]
public class SourcesTests
{
    private const string EditUrl = "/Admin/AutomaticUpdates/Edit";
    private readonly HostFixture _host;

    public SourcesTests(HostFixture host) => _host = host;

    #region Utilities

    /// <summary>
    /// Throws with the variable's name instead of returning null when it is unset.
    /// </summary>
    private static string Env(string name) => Environment.GetEnvironmentVariable(name)
        ?? throw new InvalidOperationException($"{name} is not set: run the tests through tests/run.sh, which starts the FTP and SFTP servers");

    /// <summary>
    /// "s" plus the first 12 hex digits of a new GUID: 13 characters that always start with a
    /// letter.
    /// </summary>
    private static string NewName() => "s" + Guid.NewGuid().ToString("N")[..12];

    /// <summary>
    /// A header line, then one "sku;price" line per row, with prices in invariant culture so the
    /// decimal separator is always a dot: 12.5m is written "12.5".
    /// </summary>
    private static byte[] Csv(params (string Sku, decimal Price)[] rows) => Encoding.UTF8.GetBytes("sku;price\n" +
        string.Concat(rows.Select(r => $"{r.Sku};{r.Price.ToString(CultureInfo.InvariantCulture)}\n")));

    /// <summary>
    /// The bytes are read only after the archive is disposed, since ZipArchive writes its central
    /// directory on dispose.
    /// </summary>
    private static byte[] Zip(params (string Name, byte[] Bytes)[] entries)
    {
        using var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            foreach (var (name, bytes) in entries)
            {
                using var entry = zip.CreateEntry(name).Open();
                entry.Write(bytes);
            }
        return stream.ToArray();
    }

    /// <summary>
    /// Loopback host with passive mode on; only protocol, port and credentials vary.
    /// </summary>
    private static string FtpSettings(string protocol, string port, string user, string password) =>
        new ImportManagerAttributeParser().AddFTPSettings(null, protocol, "127.0.0.1", port, user, password, true);

    private static string FtpServer() => FtpSettings(FtpConstants.Ftp, Env("AU_FTP_PORT"), Env("AU_FTP_USER"), Env("AU_FTP_PASSWORD"));

    private static string SftpServer() => FtpSettings(FtpConstants.Sftp, Env("AU_SFTP_PORT"), Env("AU_SFTP_USER"), Env("AU_SFTP_PASSWORD"));

    /// <summary>A product priced 10 and a CSV template (sku;price, first line skipped) keyed by SKU</summary>
    private async Task<(Product Product, UpdateTemplate Template)> ArrangeAsync(Action<UpdateTemplate> setup)
    {
        var sku = NewName();
        var product = await _host.InsertAsync(new Product { Name = sku, Sku = sku, Price = 10, Published = true });
        var template = new UpdateTemplate
        {
            Name = "Sources " + sku,
            ImportFileTypeId = (int)ImportFileType.CSV,
            ColumnDelimiter = ";",
            SkipFirstLine = true,
            ProductKeyId = (int)ProductKey.Sku,
            FileSourceId = (int)FileSource.Folder
        };
        setup(template);
        await _host.InsertAsync(template);
        // Columns are added after the template insert because they need template.Id.
        await _host.InsertAsync(new UpdateColumn { ImportTemplateId = template.Id, ColumnSource = "sku", ColumnDestinationId = (int)ProductColumnDestination.Key });
        await _host.InsertAsync(new UpdateColumn { ImportTemplateId = template.Id, ColumnSource = "price", ColumnDestinationId = (int)ProductColumnDestination.Price });
        return (product, template);
    }

    private string NewFolder()
    {
        var folder = Path.Combine(_host.RootPath, "feeds", NewName());
        Directory.CreateDirectory(folder);
        return folder;
    }

    private async Task<string> CheckConnectionAsync(int id)
    {
        // The "checkftpconnection" field picks the check action; the page comes back with 200
        // either way, and the result is read from its notification.
        var response = await _host.PostFormAsync(EditUrl, ("Id", id.ToString()), ("checkftpconnection", "Check"));
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }

    private async Task UploadAsync(int id, string input, string fileName, byte[] bytes)
    {
        // Sends the template Id, the "starttasktemplate" button and the file under the given input
        // name, importfile or importzipfile.
        using var form = new MultipartFormDataContent
        {
            { new StringContent(id.ToString()), "Id" },
            { new StringContent("Run"), "starttasktemplate" },
            { new ByteArrayContent(bytes), input, fileName }
        };
        (await _host.Client.PostAsync(EditUrl, form)).EnsureSuccessStatusCode();
    }

    private async Task<decimal> PriceAsync(Product product) => (await _host.ReloadAsync(product)).Price;

    private async Task<List<UpdateReport>> ReportsAsync(UpdateTemplate template) =>
        (await _host.AllAsync<UpdateReport>()).Where(r => r.ImportTemplateId == template.Id).OrderBy(r => r.Id).ToList();

    /// <summary>
    /// Uploaded files are stored under content/files and the plugin's imports directory below the
    /// host root.
    /// </summary>
    private string UploadFolder => Path.Combine(_host.RootPath, "content", "files", AutomaticUpdatesDefaults.IMPORTS_DIRECTORY);

    /// <summary>Serves one file on 127.0.0.1 until disposed</summary>
    private sealed class FileServer : IDisposable
    {
        private readonly HttpListener _listener = new();

        /// <summary>
        /// Listens on a free loopback port and answers every request with the current Body from a
        /// background loop, which returns once closing the listener makes GetContextAsync throw.
        /// </summary>
        public FileServer(string path)
        {
            var prefix = $"http://127.0.0.1:{HostFixture.FreePort()}/";
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            // Url includes the given path and query, but every path gets the same Body.
            Url = prefix + path;
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch { return; }
                    await context.Response.OutputStream.WriteAsync(Body);
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }

        public byte[] Body { get; set; }

        public void Dispose() => _listener.Close();
    }

    #endregion

    #region Sources

    [Fact]
    public async Task FolderWithMaskImportsMatchingFilesAndDeletesThem()
    {
        var folder = NewFolder();
        var (product, template) = await ArrangeAsync(t =>
        {
            // The mask is part of FileFolder: stock-1.csv matches and is imported then deleted,
            // while other.csv, priced 99, is neither read nor deleted.
            t.FileFolder = Path.Combine(folder, "stock-*.csv");
            t.DeleteOldFile = true;
        });
        File.WriteAllBytes(Path.Combine(folder, "stock-1.csv"), Csv((product.Sku, 20m)));
        File.WriteAllBytes(Path.Combine(folder, "other.csv"), Csv((product.Sku, 99m)));

        await _host.RunTemplateAsync(template.Id);

        Assert.Equal(20m, await PriceAsync(product));
        Assert.False(File.Exists(Path.Combine(folder, "stock-1.csv")));
        Assert.True(File.Exists(Path.Combine(folder, "other.csv")));
    }

    [Fact]
    public async Task UrlSourceImportsServedFile()
    {
        // The query string in the path checks that URLs with parameters are fetched as given.
        using var server = new FileServer("prices.csv?key=1");
        var (product, template) = await ArrangeAsync(t =>
        {
            t.FileSourceId = (int)FileSource.Url;
            t.FileUrl = server.Url;
        });
        server.Body = Csv((product.Sku, 31m));

        await _host.RunTemplateAsync(template.Id);

        Assert.Equal(31m, await PriceAsync(product));
    }

    [Fact]
    public async Task ZipFromAnotherSourceImportsItsEntries()
    {
        using var server = new FileServer("prices.zip");
        var (product, template) = await ArrangeAsync(t =>
        {
            t.FileSourceId = (int)FileSource.Url;
            t.FileUrl = server.Url;
        });
        // The entry sits in a subfolder inside the archive and is still imported, with a single
        // Success report.
        server.Body = Zip(("prices/part.csv", Csv((product.Sku, 32m))));

        await _host.RunTemplateAsync(template.Id);

        Assert.Equal(32m, await PriceAsync(product));
        Assert.Equal(ReportLevel.Success, Assert.Single(await ReportsAsync(template)).ReportLevel);
    }

    [Fact]
    public async Task FtpSourceImportsAndDeletesFile()
    {
        var name = NewName();
        var (product, template) = await ArrangeAsync(t =>
        {
            t.FileSourceId = (int)FileSource.FTP;
            t.FTPSettingsXML = FtpServer();
            // For FTP the mask is relative to the server root, so the file is written straight
            // into AU_FTP_ROOT on local disk.
            t.FileMaskFTP = name + "*.csv";
            t.DeleteOldFile = true;
        });
        var file = Path.Combine(Env("AU_FTP_ROOT"), name + ".csv");
        File.WriteAllBytes(file, Csv((product.Sku, 33m)));

        await _host.RunTemplateAsync(template.Id);

        Assert.Equal(33m, await PriceAsync(product));
        Assert.False(File.Exists(file));
    }

    [Fact]
    public async Task SftpSourceImportsAndDeletesFile()
    {
        var name = NewName();
        var root = Env("AU_SFTP_ROOT");
        var (product, template) = await ArrangeAsync(t =>
        {
            t.FileSourceId = (int)FileSource.FTP;
            t.FTPSettingsXML = SftpServer();
            // For SFTP the mask carries the full root path in front of the name pattern.
            t.FileMaskFTP = $"{root}/{name}*.csv";
            t.DeleteOldFile = true;
        });
        var file = Path.Combine(root, name + ".csv");
        File.WriteAllBytes(file, Csv((product.Sku, 34m)));

        await _host.RunTemplateAsync(template.Id);

        Assert.Equal(34m, await PriceAsync(product));
        Assert.False(File.Exists(file));
    }

    [Fact]
    public async Task UploadedFileIsImportedAndRemoved()
    {
        // The template starts as Folder; the upload switches it to UploadFile, and the saved
        // Template_{id}Import.csv is removed after the import.
        var (product, template) = await ArrangeAsync(_ => { });

        await UploadAsync(template.Id, "importfile", "prices.csv", Csv((product.Sku, 35m)));

        Assert.Equal(35m, await PriceAsync(product));
        Assert.Equal(FileSource.UploadFile, (await _host.ReloadAsync(template)).FileSource);
        Assert.False(File.Exists(Path.Combine(UploadFolder, $"Template_{template.Id}Import.csv")));
    }

    [Fact]
    public async Task UploadedZipIsImportedAndRemoved()
    {
        var (product, template) = await ArrangeAsync(_ => { });

        await UploadAsync(template.Id, "importzipfile", "prices.zip", Zip(("prices.csv", Csv((product.Sku, 36m)))));

        Assert.Equal(36m, await PriceAsync(product));
        Assert.False(File.Exists(Path.Combine(UploadFolder, $"Template_{template.Id}Import.zip")));
        // The folder named by the template id, which held the zip's entries, must be gone as well.
        Assert.False(Directory.Exists(Path.Combine(UploadFolder, template.Id.ToString())));
    }

    #endregion

    #region Check connection

    [Fact]
    public async Task CheckConnectionToFtpSucceeds()
    {
        var (_, template) = await ArrangeAsync(t => t.FTPSettingsXML = FtpServer());

        var page = await CheckConnectionAsync(template.Id);

        Assert.Contains("notification-success", page);
        Assert.Equal(ReportLevel.Success, Assert.Single(await ReportsAsync(template)).ReportLevel);
    }

    [Fact]
    public async Task CheckConnectionToSftpSavesFingerprintThenRefusesAnother()
    {
        var parser = new ImportManagerAttributeParser();
        var (_, template) = await ArrangeAsync(t => t.FTPSettingsXML = SftpServer());

        // The first SFTP check succeeds and saves the server's fingerprint into the template's FTP
        // settings.
        Assert.Contains("notification-success", await CheckConnectionAsync(template.Id));
        template = await _host.ReloadAsync(template);
        Assert.NotEmpty(parser.GetFTPServerFingerprint(template.FTPSettingsXML));

        const string otherFingerprint = "SHA256:AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA";
        // A different fingerprint is written directly through the repository, bypassing the edit
        // page.
        template.FTPSettingsXML = parser.SetFTPServerFingerprint(template.FTPSettingsXML, otherFingerprint);
        await _host.WithServicesAsync(async sp =>
        {
            await sp.GetRequiredService<IRepository<UpdateTemplate>>().UpdateAsync(template);
            return 0;
        });

        // The next check fails with an Error report, and the stored fingerprint stays the replaced
        // one instead of being overwritten with the server's.
        Assert.Contains("notification-error", await CheckConnectionAsync(template.Id));
        Assert.Equal(ReportLevel.Error, (await ReportsAsync(template)).Last().ReportLevel);
        Assert.Equal(otherFingerprint, parser.GetFTPServerFingerprint((await _host.ReloadAsync(template)).FTPSettingsXML));
    }

    #endregion

    #region Backups

    [Fact]
    public async Task BackupIsWrittenListedDownloadedAndPurgedForItsTemplateOnly()
    {
        var folder = NewFolder();
        // An app-relative path; [2..] below strips "~/" to resolve it under the host root.
        var backupFolder = "~/App_Data/" + NewName();
        var (product, template) = await ArrangeAsync(t =>
        {
            t.FileFolder = folder;
            t.EnableBackUp = true;
            t.BackupFolder = backupFolder;
        });
        var bytes = Csv((product.Sku, 37m));
        File.WriteAllBytes(Path.Combine(folder, "feed.csv"), bytes);

        await _host.RunTemplateAsync(template.Id);

        var backups = Path.Combine(_host.RootPath, backupFolder[2..]);
        // Exactly one backup file, holding the same bytes as the imported feed.
        var backup = Assert.Single(Directory.GetFiles(backups));
        var name = Path.GetFileName(backup);
        Assert.Equal(bytes, File.ReadAllBytes(backup));
        Assert.Contains(name, await _host.Client.GetStringAsync($"{EditUrl}/{template.Id}"));
        Assert.Equal(bytes, await _host.Client.GetByteArrayAsync($"/Admin/AutomaticUpdates/DownloadBackup/{template.Id}?file={name}"));

        //a backup older than DeleteBackupAfterDays is purged; another template's ("{id}1") stays
        var otherTemplates = Path.Combine(backups, $"Import_{template.Id}1_20200101000000_feed.csv");
        // For template id 7 this name reads Import_71_...: the purge must match the whole id, not
        // a prefix of it.
        File.WriteAllBytes(otherTemplates, bytes);
        foreach (var file in new[] { backup, otherTemplates })
            File.SetCreationTime(file, DateTime.Now.AddDays(-30));
        // Backup purging happens in the scheduled task, not in the template run.
        await _host.RunScheduleTaskAsync();

        Assert.False(File.Exists(backup));
        Assert.True(File.Exists(otherTemplates));
    }

    #endregion

    #region Error paths

    [Fact]
    public async Task CheckConnectionToWrongHostFails()
    {
        // FreePort returns a port with nothing listening on it, so the connection fails.
        var (_, template) = await ArrangeAsync(t =>
            t.FTPSettingsXML = FtpSettings(FtpConstants.Ftp, HostFixture.FreePort().ToString(), "nobody", "nothing"));

        Assert.Contains("notification-error", await CheckConnectionAsync(template.Id));
        Assert.Equal(ReportLevel.Error, Assert.Single(await ReportsAsync(template)).ReportLevel);
    }

    [Fact]
    public async Task ZipEntryClimbingOutOfItsFolderIsSkipped()
    {
        var (product, template) = await ArrangeAsync(_ => { });
        var other = await _host.InsertAsync(new Product { Name = "other", Sku = NewName(), Price = 10, Published = true });
        var escaped = "escaped-" + NewName() + ".csv";

        // The "../" entry would land outside the extraction folder; it is skipped, so its 99 is
        // never applied, no file appears in the upload folder, and the report names the entry.
        await UploadAsync(template.Id, "importzipfile", "prices.zip",
            Zip(("prices.csv", Csv((product.Sku, 38m))), ("../" + escaped, Csv((other.Sku, 99m)))));

        Assert.Equal(38m, await PriceAsync(product));
        Assert.Equal(10m, await PriceAsync(other));
        Assert.False(File.Exists(Path.Combine(UploadFolder, escaped)));
        Assert.Contains("../" + escaped, Assert.Single(await ReportsAsync(template)).FullMessage);
    }

    #endregion
}
