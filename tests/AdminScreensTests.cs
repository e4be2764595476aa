/*
 * Drives the plugin's admin settings page and its template, column and report screens over HTTP
 * through the shared host fixture, posting forms with the same keys the pages post and then
 * checking the returned HTML or the rows saved in the database. Each test inserts its own
 * templates, columns and reports under names of its own, and finds them by name or id instead of
 * counting on an empty store. Grid endpoints are read through GridAsync, which asks for one page
 * of up to 1000 rows and returns copies of the JSON rows. Tests that need other plugin settings go
 * through WithSettingsAsync, which saves the change before the test body and always saves the
 * earlier values back afterwards.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Feed.AutomaticUpdates.Core;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Tests;

/// <summary>
/// The settings page and template management, posted as their pages post them
/// </summary>
[Collection("host")]
public class AdminScreensTests
{
    private const string Templates = "/Admin/AutomaticUpdates";
    private const string Settings = "/Admin/AutomaticUpdatesSettings";
    private readonly HostFixture _host;

    public AdminScreensTests(HostFixture host) => _host = host;

    #region Utilities

    /// <summary>
    /// Any status other than 200 fails the test here, so a call also checks that the page renders,
    /// not only that its body has the text.
    /// </summary>
    private async Task<string> GetPageAsync(string url)
    {
        var response = await _host.Client.GetAsync(url);
        Assert.Equal(200, (int)response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>Posts the edit page's multipart form; a file goes as the named file input.</summary>
    private async Task<HttpResponseMessage> PostMultipartAsync(string url, (string Name, string Content)? file, params (string Key, string Value)[] fields)
    {
        // Keys are added in the order given, and a key may repeat; the create test posts DayOfWeek
        // twice so that two days are bound.
        var content = new MultipartFormDataContent();
        foreach (var (key, value) in fields)
            content.Add(new StringContent(value), key);
        // With no file the body holds only the fields. A file is sent as text/csv under the input
        // name the caller gives, with a fixed file name; the ReadColumnNames tests use the name
        // importcsvfile.
        if (file is { } f)
        {
            var fileContent = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(f.Content));
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("text/csv");
            content.Add(fileContent, f.Name, "columns.csv");
        }
        return await _host.Client.PostAsync(url, content);
    }

    /// <summary>Posts a grid's request and returns the rows of its JSON answer.</summary>
    private async Task<List<JsonElement>> GridAsync(string action, params (string Key, string Value)[] fields)
    {
        // Start 0 with Length 1000 gives Page 0 / 1000 + 1 = 1 and PageSize 1000, so one page
        // holds every row a test can create. The caller's filter fields are appended after these
        // three keys.
        var response = await _host.PostFormAsync($"{Templates}/{action}", [("Draw", "1"), ("Start", "0"), ("Length", "1000"), .. fields]);
        using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        // Clone is needed because the document is disposed when this method returns, and elements
        // of a disposed JsonDocument can no longer be read.
        return json.RootElement.GetProperty("data").EnumerateArray().Select(e => e.Clone()).ToList();
    }

    /// <summary>
    /// Every inserted template has a comma delimiter and SkipFirstLine set; the copy test checks
    /// that this comma carries over to the copy.
    /// </summary>
    private Task<UpdateTemplate> InsertTemplateAsync(string name, ImportFileType type = ImportFileType.CSV, string ftpXml = null) =>
        _host.InsertAsync(new UpdateTemplate { Name = name, ImportFileType = type, ColumnDelimiter = ",", SkipFirstLine = true, FTPSettingsXML = ftpXml });

    /// <summary>
    /// The parser is resolved from the provider that WithServicesAsync passes in, and the
    /// synchronous result is wrapped in a completed task because that method expects one.
    /// </summary>
    private Task<T> WithParserAsync<T>(Func<IImportManagerAttributeParser, T> action) =>
        _host.WithServicesAsync(sp => Task.FromResult(action(sp.GetRequiredService<IImportManagerAttributeParser>())));

    /// <summary>Runs code against the saved plugin settings, then puts the saved ones back.</summary>
    private async Task WithSettingsAsync(Action<AutomaticUpdatesSettings> change, Func<Task> action)
    {
        // Settings are loaded twice: the load in saved is only kept for restoring, and the load in
        // changed is edited and saved for the test body.
        var saved = await _host.WithServicesAsync(sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync<AutomaticUpdatesSettings>());
        var changed = await _host.WithServicesAsync(sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync<AutomaticUpdatesSettings>());
        change(changed);
        // The lambda returns 0 only because WithServicesAsync expects a result; the value is
        // thrown away.
        await _host.WithServicesAsync(async sp => { await sp.GetRequiredService<ISettingService>().SaveSettingAsync(changed); return 0; });
        try
        {
            await action();
        }
        finally
        {
            // This runs even when an assertion in the test body throws, so later tests in the host
            // collection see the earlier settings again.
            await _host.WithServicesAsync(async sp => { await sp.GetRequiredService<ISettingService>().SaveSettingAsync(saved); return 0; });
        }
    }

    #endregion

    #region Settings page

    [Fact]
    public async Task ConfigureLinkOfPluginListOpensSettingsPage()
    {
        var plugins = await GetPageAsync("/Admin/Plugin/List");
        // Group 1 is the href of the first link with class configure on the plugin list; with no
        // such link it is empty and the equality below fails.
        var url = Regex.Match(plugins, "class=\"configure\" href=\"([^\"]+)\"").Groups[1].Value;

        Assert.Equal(_host.BaseUrl + "/AutomaticUpdates/Configure", url);
        Assert.Contains("id=\"license-status\"", await GetPageAsync(url));
    }

    [Fact]
    public async Task SettingsPageShowsValuesLicenceStoreUrlAndTimeoutWarning()
    {
        // 12 and 99999 are values the form would not show by default, so finding them on the page
        // proves it reads the saved settings.
        await WithSettingsAsync(s => { s.DeleteLogAfterDays = 12; s.TaskRunTimeout = 99999; }, async () =>
        {
            var page = await GetPageAsync($"{Settings}/Configure");

            Assert.Contains("name=\"DeleteLogAfterDays\" value=\"12\"", page);
            // An unregistered licence shows an empty trial-end cell, and the store URL is shown
            // with a trailing slash.
            Assert.Contains($"id=\"license-status\">{LicenseStatus.Unregistered}<", page);
            Assert.Contains($"id=\"store-url\">{_host.BaseUrl}/<", page);
            Assert.Contains("id=\"trial-end\"></td>", page);
            // The apostrophe appears as &#x27; because the page HTML-encodes the warning text.
            Assert.Contains("id=\"task-run-timeout-warning\">The plugin&#x27;s task run timeout (99999 s)", page);
        });
    }

    [Fact]
    public async Task SaveSettingsKeepsTaskSecretAndVersion()
    {
        // TaskSecret is set before the post and is absent from the form, so it must survive the
        // save unchanged.
        await WithSettingsAsync(s => s.TaskSecret = "kept-secret", async () =>
        {
            // The empty save key selects the save action; the other values (7, 8, 60, true) are
            // read back below from the stored settings.
            var page = await (await _host.PostFormAsync($"{Settings}/Configure", ("DeleteLogAfterDays", "7"), ("DeleteBackupAfterDays", "8"),
                ("TaskRunTimeout", "60"), ("SendBackInStockNotifications", "true"), ("UseLoadBalancer", "false"), ("save", ""))).Content.ReadAsStringAsync();

            var settings = await _host.WithServicesAsync(sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync<AutomaticUpdatesSettings>());
            Assert.Contains("The configuration has been updated successfully.", page);
            Assert.Equal((7, 8, 60, true), (settings.DeleteLogAfterDays, settings.DeleteBackupAfterDays, settings.TaskRunTimeout, settings.SendBackInStockNotifications));
            // Version must still be 110 after the save, although the form posts no Version.
            Assert.Equal(("kept-secret", 110), (settings.TaskSecret, settings.Version));
            // A fresh GET must show the saved 8, so the value is read from the store and not only
            // echoed from the post.
            Assert.Contains("name=\"DeleteBackupAfterDays\" value=\"8\"", await GetPageAsync($"{Settings}/Configure"));
        });
    }

    [Fact]
    public async Task DebugLogIsWrittenDownloadedAndCleared()
    {
        // Debug info is switched on so that the ExtendTrial call writes the log entry the next
        // step downloads.
        await WithSettingsAsync(s => s.showDebugInfo = true, async () =>
        {
            await _host.PostFormAsync($"{Settings}/ExtendTrial");

            // The log file download must contain the text of the trial renewal attempt just made.
            Assert.Contains("Renew trial", await GetPageAsync($"{Settings}/GetLogFile"));

            await _host.PostFormAsync($"{Settings}/ClearLogFile");

            // After ClearLogFile the download is an empty string, not a missing file, since
            // GetPageAsync also demands status 200.
            Assert.Equal("", await GetPageAsync($"{Settings}/GetLogFile"));
        });
    }

    [Fact]
    public async Task ExtendTrialShowsTheRefusalAsError()
    {
        var page = await (await _host.PostFormAsync($"{Settings}/ExtendTrial")).Content.ReadAsStringAsync();

        // The \s* lets any whitespace stand between the error notification's tag and the refusal
        // text, which is shown because the licence server refuses the renewal.
        Assert.Matches("notification-error\">\\s*The licence server refused to renew the trial period.", page);
    }

    #endregion

    #region Templates

    [Fact]
    public async Task TemplateListFiltersByFileType()
    {
        var csv = await InsertTemplateAsync("list-csv");
        var xml = await InsertTemplateAsync("list-xml", ImportFileType.XML);
        // The template list page is opened and must answer 200 before its grid is queried.
        await GetPageAsync("/Admin/AutomaticUpdates/ImportTemplate");

        // Only XML templates may be returned, so the CSV template inserted just before must be
        // missing from the ids.
        var ids = (await GridAsync("List", ("ImportFileTypeId", ((int)ImportFileType.XML).ToString()))).Select(t => t.GetProperty("id").GetInt32()).ToList();

        Assert.Contains(xml.Id, ids);
        Assert.DoesNotContain(csv.Id, ids);
    }

    [Fact]
    public async Task CreateTemplateSavesFieldsFtpSettingsAndSchedule()
    {
        await GetPageAsync($"{Templates}/Create");

        // The numeric ids are turned into enums by the controller; the assertion below expects
        // ImportFileTypeId 4 to be TXT, and ProductKeyId, DecimalDelimiterId and FileSourceId 1 to
        // be Sku, Comma and Url. The save-continue key chooses the action that redirects to the
        // edit page.
        var response = await PostMultipartAsync($"{Templates}/Create", null, ("Id", "0"), ("Name", "created"), ("ImportFileTypeId", "4"),
            ("EncodingId", "1"), ("ProductKeyId", "1"), ("ColumnDelimiter", ";"), ("FieldEnclosure", "\""), ("DecimalDelimiterId", "1"),
            ("FileSourceId", "1"), ("FileUrl", "http://127.0.0.1/f.txt"), ("RemoveTierPrices", "true"), ("EmailAccountId", "1"),
            ("FTPSettings.Protocol", "FTP"), ("FTPSettings.HostName", "127.0.0.1"), ("FTPSettings.Port", "2121"),
            ("FTPSettings.UserName", "user"), ("FTPSettings.Password", "secret"), ("FTPSettings.PassiveMode", "true"),
            ("DayOfWeek", "1"), ("DayOfWeek", "3"), ("Hours", "01:30:00 AM"), ("save-continue", ""));

        var template = Assert.Single(await _host.AllAsync<UpdateTemplate>(), t => t.Name == "created");
        // RequestMessage belongs to the last request sent, so after the redirect is followed its
        // path is the edit page of the new template.
        Assert.EndsWith($"/Edit/{template.Id}", response.RequestMessage.RequestUri.AbsolutePath);
        Assert.Equal((ImportFileType.TXT, ProductKey.Sku, DecimalDelimiter.Comma, FileSource.Url, true, 1),
            (template.ImportFileType, template.ProductKey, template.DecimalDelimiter, template.FileSource, template.RemoveTierPrices, template.EmailAccountId));
        // FTP and schedule values are stored as XML strings on the template, so they are read back
        // through the parser's out parameters; the port comes back as the string 2121.
        var (ftp, days, times) = await WithParserAsync(p =>
        {
            p.GetFTPSettings(template.FTPSettingsXML, out var protocol, out var host, out var port, out var user, out var password, out var passive);
            p.GetSheduleSettings(template.SheduleSettingsXML, out var d, out var t);
            return ((protocol, host, port, user, password, passive), d, t);
        });
        Assert.Equal(("FTP", "127.0.0.1", "2121", "user", "secret", true), ftp);
        // The two DayOfWeek values posted are kept as separate entries, in post order.
        Assert.Equal(["1", "3"], days);
        Assert.Equal(["01:30:00 AM"], times);
    }

    [Fact]
    public async Task CreateTemplateWithEmptyNameIsRefusedWithValidatorMessage()
    {
        // The count before and after must match, proving the invalid post inserted no template.
        var before = (await _host.AllAsync<UpdateTemplate>()).Count;

        var response = await PostMultipartAsync($"{Templates}/Create", null, ("Id", "0"), ("Name", ""), ("ImportFileTypeId", "1"), ("save", ""));

        // The validator's message must appear in the validation span for Name on the re-rendered
        // form.
        Assert.Contains("field-validation-error\" data-valmsg-for=\"Name\" data-valmsg-replace=\"true\">Please provide a name.", await response.Content.ReadAsStringAsync());
        Assert.Equal(before, (await _host.AllAsync<UpdateTemplate>()).Count);
    }

    [Fact]
    public async Task EditTemplateWithEmptyPasswordKeepsSavedPassword()
    {
        // The saved password is written into the template's FTP XML with the parser itself, so the
        // test starts from a stored password without posting one.
        var xml = await WithParserAsync(p => p.AddFTPSettings(null, "FTP", "old-host", "21", "user", "saved-password", false));
        var template = await InsertTemplateAsync("edit-me", ftpXml: xml);
        await GetPageAsync($"{Templates}/Edit/{template.Id}");

        // The password field is posted empty while the host name changes, and the assertion below
        // expects the host to change and the stored password to stay.
        await PostMultipartAsync($"{Templates}/Edit/{template.Id}", null, ("Id", template.Id.ToString()), ("Name", "edited"), ("ImportFileTypeId", "1"),
            ("ColumnDelimiter", ","), ("FTPSettings.Protocol", "FTP"), ("FTPSettings.HostName", "new-host"), ("FTPSettings.Port", "21"),
            ("FTPSettings.UserName", "user"), ("FTPSettings.Password", ""), ("save", ""));

        var saved = Assert.Single(await _host.AllAsync<UpdateTemplate>(), t => t.Id == template.Id);
        var (host, password) = await WithParserAsync(p =>
        {
            p.GetFTPSettings(saved.FTPSettingsXML, out _, out var h, out _, out _, out var pw, out _);
            return (h, pw);
        });
        Assert.Equal(("edited", "new-host", "saved-password"), (saved.Name, host, password));
    }

    [Fact]
    public async Task DeleteTemplateDeletesItsColumnsAndReports()
    {
        var template = await InsertTemplateAsync("delete-me");
        await _host.InsertAsync(new UpdateColumn { ImportTemplateId = template.Id, ColumnSource = "sku" });
        await _host.InsertAsync(new UpdateReport { ImportTemplateId = template.Id, ReportLevel = ReportLevel.Success, CreatedOnUtc = DateTime.UtcNow, FullMessage = "r" });

        // Deleting a template must also remove the column mappings and reports that point to it by
        // ImportTemplateId, as the three checks below require.
        await _host.PostFormAsync($"{Templates}/Delete/{template.Id}");

        Assert.DoesNotContain(await _host.AllAsync<UpdateTemplate>(), t => t.Id == template.Id);
        Assert.DoesNotContain(await _host.AllAsync<UpdateColumn>(), c => c.ImportTemplateId == template.Id);
        Assert.DoesNotContain(await _host.AllAsync<UpdateReport>(), r => r.ImportTemplateId == template.Id);
    }

    [Fact]
    public async Task CopyTemplateCopiesFieldsAndColumnMappings()
    {
        var original = await InsertTemplateAsync("original", ImportFileType.XLSX);
        await _host.InsertAsync(new UpdateColumn { ImportTemplateId = original.Id, ColumnSource = "sku", ColumnDestinationId = 1 });
        await _host.InsertAsync(new UpdateColumn { ImportTemplateId = original.Id, ColumnSource = "price", ColumnDestinationId = 2, PriceMarkup = 5 });

        // The copy form's fields carry the CopyImportTemplate prefix, so they bind to a nested
        // model.
        var response = await _host.PostFormAsync($"{Templates}/CopyFeed", ("CopyImportTemplate.Id", original.Id.ToString()), ("CopyImportTemplate.Name", "copied"));

        var copy = Assert.Single(await _host.AllAsync<UpdateTemplate>(), t => t.Name == "copied");
        Assert.EndsWith($"/Edit/{copy.Id}", response.RequestMessage.RequestUri.AbsolutePath);
        Assert.Equal((ImportFileType.XLSX, ","), (copy.ImportFileType, copy.ColumnDelimiter));
        // Columns are sorted by ColumnSource, so price comes before sku. The sku column was
        // inserted with no PriceMarkup and therefore compares as 0m.
        var columns = (await _host.AllAsync<UpdateColumn>()).Where(c => c.ImportTemplateId == copy.Id).OrderBy(c => c.ColumnSource)
            .Select(c => (c.ColumnSource, c.ColumnDestinationId, c.PriceMarkup));
        Assert.Equal([("price", 2, 5m), ("sku", 1, 0m)], columns);
    }

    [Fact]
    public async Task CopyOfMissingTemplateShowsErrorAndCopiesNothing()
    {
        // Id 999999 is expected to match no template. The page then shows the message of .NET's
        // NullReferenceException, which begins with "Object reference not set", and no template
        // named copy-of-nothing may appear.
        var response = await _host.PostFormAsync($"{Templates}/CopyFeed", ("CopyImportTemplate.Id", "999999"), ("CopyImportTemplate.Name", "copy-of-nothing"));

        Assert.Matches("notification-error\">\\s*Object reference not set", await response.Content.ReadAsStringAsync());
        Assert.DoesNotContain(await _host.AllAsync<UpdateTemplate>(), t => t.Name == "copy-of-nothing");
    }

    [Fact]
    public async Task ColumnMappingsAreListedAddedUpdatedAndDeleted()
    {
        var template = await InsertTemplateAsync("columns");
        var id = ("ImportTemplateId", template.Id.ToString());

        // Added through the grid's add endpoint: price, destination 2 and markup 1.5 must come
        // back as the only row of the list.
        await _host.PostFormAsync($"{Templates}/ImportColumnAdd", id, ("ColumnSource", "price"), ("ColumnDestinationId", "2"), ("PriceMarkup", "1.5"));
        var added = Assert.Single(await GridAsync("ImportColumnList", id));
        Assert.Equal(("price", 2, 1.5m), (added.GetProperty("columnSource").GetString(), added.GetProperty("columnDestinationId").GetInt32(), added.GetProperty("priceMarkup").GetDecimal()));

        var columnId = added.GetProperty("id").GetInt32().ToString();
        // The update posts only Id, ColumnSource and PriceMarkup; only those two values are
        // checked afterwards.
        await _host.PostFormAsync($"{Templates}/ImportColumnUpdate", ("Id", columnId), ("ColumnSource", "cost"), ("PriceMarkup", "2.25"));
        var updated = Assert.Single(await GridAsync("ImportColumnList", id));
        Assert.Equal(("cost", 2.25m), (updated.GetProperty("columnSource").GetString(), updated.GetProperty("priceMarkup").GetDecimal()));

        await _host.PostFormAsync($"{Templates}/ImportColumnDelete", ("id", columnId));
        Assert.Empty(await GridAsync("ImportColumnList", id));
    }

    [Fact]
    public async Task ReadColumnNamesReplacesColumnsWithFirstCsvRow()
    {
        var template = await InsertTemplateAsync("read-columns");
        await _host.InsertAsync(new UpdateColumn { ImportTemplateId = template.Id, ColumnSource = "old" });
        // Posting the edit form with the readcolumnnames key must return a form whose action
        // points to ReadColumnNames for this template.
        var form = await PostMultipartAsync($"{Templates}/Edit/{template.Id}", null, ("Id", template.Id.ToString()), ("Name", "read-columns"), ("readcolumnnames", ""));
        Assert.Contains($"action=\"{Templates}/ReadColumnNames/{template.Id}\"", await form.Content.ReadAsStringAsync());

        // Only the first CSV row is used: sku,price,stock becomes three columns that replace the
        // existing one named old, and the row A1,10,5 is ignored.
        var response = await PostMultipartAsync($"{Templates}/ReadColumnNames/{template.Id}", ("importcsvfile", "sku,price,stock\nA1,10,5\n"));

        Assert.EndsWith($"/Edit/{template.Id}", response.RequestMessage.RequestUri.AbsolutePath);
        // Sorting by Id gives the order in which the new columns were inserted, which must match
        // their order in the header row.
        var columns = (await _host.AllAsync<UpdateColumn>()).Where(c => c.ImportTemplateId == template.Id).OrderBy(c => c.Id).Select(c => c.ColumnSource);
        Assert.Equal(["sku", "price", "stock"], columns);
    }

    [Fact]
    public async Task ReadColumnNamesWithoutFileShowsFailureAndKeepsColumns()
    {
        var template = await InsertTemplateAsync("read-no-file");
        await _host.InsertAsync(new UpdateColumn { ImportTemplateId = template.Id, ColumnSource = "kept" });

        // A dummy field is posted so the multipart body is not empty although it has no file.
        var response = await PostMultipartAsync($"{Templates}/ReadColumnNames/{template.Id}", null, ("x", ""));

        Assert.Matches("notification-error\">\\s*The column names could not be read from the file.", await response.Content.ReadAsStringAsync());
        // The failed read must leave the existing column kept in place.
        Assert.Equal(["kept"], (await _host.AllAsync<UpdateColumn>()).Where(c => c.ImportTemplateId == template.Id).Select(c => c.ColumnSource));
    }

    #endregion

    #region Reports

    /// <summary>
    /// The two reports differ in both date (2020-01-01 and now) and level (Success and Error), so
    /// every date or level filter below includes exactly one of them.
    /// </summary>
    private async Task<(UpdateTemplate Template, UpdateReport Old, UpdateReport Recent)> InsertReportsAsync(string name)
    {
        var template = await InsertTemplateAsync(name);
        var old = await _host.InsertAsync(new UpdateReport { ImportTemplateId = template.Id, ReportLevel = ReportLevel.Success, CreatedOnUtc = new DateTime(2020, 1, 1), FullMessage = "old" });
        var recent = await _host.InsertAsync(new UpdateReport { ImportTemplateId = template.Id, ReportLevel = ReportLevel.Error, CreatedOnUtc = DateTime.UtcNow, FullMessage = "recent" });
        return (template, old, recent);
    }

    private static List<int> Ids(List<JsonElement> rows) => rows.Select(r => r.GetProperty("id").GetInt32()).ToList();

    [Fact]
    public async Task TemplateReportsAreListedAndDeleted()
    {
        var (template, old, recent) = await InsertReportsAsync("reports");
        var id = ("ImportTemplateId", template.Id.ToString());
        // The grid lists the newest report first, so recent comes before old.
        Assert.Equal([recent.Id, old.Id], Ids(await GridAsync("ImportReportList", id)));

        await _host.PostFormAsync($"{Templates}/ImportReportDelete", ("id", old.Id.ToString()));

        Assert.Equal([recent.Id], Ids(await GridAsync("ImportReportList", id)));
    }

    [Fact]
    public async Task ReportHistoryFiltersByDateAndLevel()
    {
        var (_, old, recent) = await InsertReportsAsync("history");
        await GetPageAsync("/Admin/AutomaticUpdates/ImportHistory");

        // ReportLevelId 0 is posted where the level must not narrow the list; the recent Error
        // report must still be found.
        var fromYesterday = Ids(await GridAsync("LogList", ("CreatedOnFrom", DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd")), ("ReportLevelId", "0")));
        // A CreatedOnTo of 2020-01-01 must include the old report, created at midnight on that
        // date, and leave out the recent one.
        var upTo2020 = Ids(await GridAsync("LogList", ("CreatedOnTo", "2020-01-01"), ("ReportLevelId", "0")));
        var errors = Ids(await GridAsync("LogList", ("ReportLevelId", ((int)ReportLevel.Error).ToString())));

        Assert.True(fromYesterday.Contains(recent.Id) && !fromYesterday.Contains(old.Id));
        Assert.True(upTo2020.Contains(old.Id) && !upTo2020.Contains(recent.Id));
        Assert.True(errors.Contains(recent.Id) && !errors.Contains(old.Id));
    }

    [Fact]
    public async Task ReportHistoryDeletesSelectedThenClearsAll()
    {
        var (_, old, recent) = await InsertReportsAsync("history-delete");

        // Only the report whose id is in selectedIds is deleted; the other report of the same
        // template remains.
        await _host.PostFormAsync($"{Templates}/DeleteSelectedReports", ("selectedIds", recent.Id.ToString()));
        var left = Ids(await GridAsync("LogList", ("ReportLevelId", "0")));
        Assert.True(left.Contains(old.Id) && !left.Contains(recent.Id));

        // The clearallreports key on a LogList post deletes reports instead of listing them.
        var page = await (await _host.PostFormAsync($"{Templates}/LogList", ("clearallreports", ""))).Content.ReadAsStringAsync();

        Assert.Contains("All reports have been deleted.", page);
        // The store must then hold no report at all, from this template or any other.
        Assert.Empty(await _host.AllAsync<UpdateReport>());
    }

    #endregion
}
