/*
 * Checks the plugin's lifecycle and admin wiring against a running host started by HostFixture.
 * Each LifecycleTests method builds its own HostFixture, because install, uninstall and restart
 * change the database and plugins.json, and disposes it in finally. AdminIntegrationTests instead
 * shares one host through the "host" collection. PluginTables reads the SQLite file directly, so
 * table checks bypass the plugin's own data layer. The update test starts two hosts on one
 * RootPath: the first rolls the stored version and task interval back, and the second start must
 * restore them.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Security;
using Nop.Data;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Tests;

/// <summary>
/// The host calls the plugin: install, uninstall, update
/// </summary>
public class LifecycleTests
{
    /// <summary>
    /// Opens App_Data/nop.db under the host root and returns the names of tables starting with the
    /// plugin's prefix, sorted by name so the list can be compared with an ordered expectation; an
    /// empty list means no such table exists.
    /// </summary>
    private static List<string> PluginTables(HostFixture host)
    {
        using var connection = new SqliteConnection($"Data Source={Path.Combine(host.RootPath, "App_Data", "nop.db")}");
        connection.Open();
        using var command = connection.CreateCommand();
        // SQLite's LIKE ignores ASCII case by default, so a table differing only in case from the
        // prefix would also be listed.
        command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE 'MelveVo%' ORDER BY name";
        using var reader = command.ExecuteReader();
        var tables = new List<string>();
        while (reader.Read())
            tables.Add(reader.GetString(0));
        return tables;
    }

    [Fact]
    public async Task InstallCreatesTablesSettingsTaskResourcesAndPermission()
    {
        var host = new HostFixture();
        // The assertions that follow expect installation to have run while the host was starting.
        await host.InitializeAsync();
        try
        {
            // The expected names are in alphabetical order to match the ORDER BY in PluginTables.
            Assert.Equal(["MelveVo_AutomaticUpdates_Column", "MelveVo_AutomaticUpdates_Report", "MelveVo_AutomaticUpdates_Template"], PluginTables(host));
            var settings = await host.WithServicesAsync(sp => Task.FromResult(sp.GetRequiredService<AutomaticUpdatesSettings>()));
            // Defaults after install: backups and logs are kept 10 days and the stored Version is
            // 110, the value the update test expects the restart to restore.
            Assert.Equal((10, 10, 110), (settings.DeleteBackupAfterDays, settings.DeleteLogAfterDays, settings.Version));

            // The predicate counts only tasks of the plugin's type, so a duplicate task created
            // during install would fail here.
            var task = Assert.Single(await host.AllAsync<ScheduleTask>(), t => t.Type == AutomaticUpdatesDefaults.TaskType);
            // 1800 seconds is a 30-minute interval.
            Assert.Equal((AutomaticUpdatesDefaults.TaskName, 1800, true), (task.Name, task.Seconds, task.Enabled));
            Assert.Contains(await host.AllAsync<LocaleStringResource>(), r => r.ResourceName == "admin.zendatra.automaticupdates.zendatra_automaticupdates");
            Assert.Contains(await host.AllAsync<PermissionRecord>(), p => p.SystemName == Security.AutomaticUpdatesPermission.PLUGIN_MANAGE);
            // This counts every mapping in the table, not only the plugin's, so install must add
            // exactly one role mapping.
            Assert.Single(await host.AllAsync<PermissionRecordCustomerRoleMapping>());
        }
        finally
        {
            // Disposing in finally stops the host even when an assertion throws.
            await host.DisposeAsync();
        }
    }

    [Fact]
    public async Task UninstallRemovesTablesSettingsAndResources()
    {
        var host = new HostFixture();
        await host.InitializeAsync();
        try
        {
            // Uninstall goes through the same admin form post a user would send.
            var response = await host.PostFormAsync("/Admin/Plugin/Uninstall", ("systemName", PluginLog.SystemName));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            Assert.Empty(PluginTables(host));
            // Settings are stored as lower-cased "class.property" names, so this prefix covers
            // every AutomaticUpdatesSettings property.
            Assert.DoesNotContain(await host.AllAsync<Setting>(), s => s.Name.StartsWith("automaticupdatessettings."));
            // Any resource name containing "automaticupdates" counts, which is wider than the
            // plugin's exact resource keys.
            Assert.DoesNotContain(await host.AllAsync<LocaleStringResource>(), r => r.ResourceName.Contains("automaticupdates"));
        }
        finally
        {
            await host.DisposeAsync();
        }
    }

    [Fact]
    public async Task StartWithAnOlderInstalledVersionRunsUpdate()
    {
        var first = new HostFixture();
        await first.InitializeAsync();
        await first.WithServicesAsync(async sp =>
        {
            var settingService = sp.GetRequiredService<ISettingService>();
            var settings = await settingService.LoadSettingAsync<AutomaticUpdatesSettings>();
            // Version 100 and a 600-second interval are what the update has to overwrite; after
            // restart they must read 110 and 1800.
            settings.Version = 100;
            await settingService.SaveSettingAsync(settings);
            var tasks = sp.GetRequiredService<IRepository<ScheduleTask>>();
            var task = tasks.Table.First(t => t.Type == AutomaticUpdatesDefaults.TaskType);
            task.Seconds = 600;
            await tasks.UpdateAsync(task);
            return true;
        });
        // The first host is stopped before plugins.json is edited, so the second host reads the
        // edited file at start.
        await first.DisposeAsync();
        var state = Path.Combine(first.RootPath, "App_Data", "plugins.json");
        // A plain text replace turns every "1.10" in the file into "1.00", so the next start sees
        // an older installed version.
        File.WriteAllText(state, File.ReadAllText(state).Replace("1.10", "1.00"));

        // Reusing RootPath keeps the same database and plugins.json between the two hosts.
        var second = new HostFixture { RootPath = first.RootPath };
        await second.InitializeAsync();
        try
        {
            var settings = await second.WithServicesAsync(sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync<AutomaticUpdatesSettings>());
            Assert.Equal(110, settings.Version);
            // Single over every ScheduleTask row: the update resets the interval to 1800 without
            // adding a second task.
            Assert.Equal(1800, Assert.Single(await second.AllAsync<ScheduleTask>()).Seconds);
            Assert.Contains("1.10", File.ReadAllText(state));
        }
        finally
        {
            await second.DisposeAsync();
        }
    }

    [Fact]
    public async Task TimeoutWarningShowsOnlyWhenTaskRunTimeoutIsNotBelowTheHosts()
    {
        // The host's ScheduleTaskRunTimeout is given in milliseconds: 3600000 ms is 3600 seconds.
        var host = new HostFixture { ExtraArgs = ["--CommonConfig:ScheduleTaskRunTimeout", "3600000"] };
        await host.InitializeAsync();
        try
        {
            // Saves TaskRunTimeout in seconds, then fetches the warnings page, so each call sees
            // the value just saved.
            async Task<string> WarningsWithTimeoutAsync(int seconds)
            {
                await host.WithServicesAsync(async sp =>
                {
                    var settingService = sp.GetRequiredService<ISettingService>();
                    var settings = await settingService.LoadSettingAsync<AutomaticUpdatesSettings>();
                    settings.TaskRunTimeout = seconds;
                    await settingService.SaveSettingAsync(settings);
                    return true;
                });
                return await host.Client.GetStringAsync("/Admin/Common/Warnings");
            }

            // 60 seconds is below the host's 3600, so no timeout warning appears; the
            // unregistered-plugin warning shows that the page did render its warnings.
            var below = await WarningsWithTimeoutAsync(60);
            Assert.Contains("The plugin is not registered", below);
            Assert.DoesNotContain("3600000", below);
            // 3600 seconds equals the host limit and the warning appears, so "not below" includes
            // equality.
            Assert.Contains("3600000", await WarningsWithTimeoutAsync(3600));
        }
        finally
        {
            await host.DisposeAsync();
        }
    }
}

/// <summary>
/// The plugin's parts as the host joins them: menu, blocked routes, the task endpoint
/// </summary>
[Collection("host")]
public class AdminIntegrationTests(HostFixture host)
{
    [Fact]
    public async Task AdminMenuHasThePluginsThreeLinksAndEachOpens()
    {
        var page = await host.Client.GetStringAsync("/Admin");
        // Collects every href under /Admin/AutomaticUpdates/ in page order; the Equal below then
        // rejects any extra, missing or reordered menu link.
        var links = Regex.Matches(page, "href=\"(/Admin/AutomaticUpdates/[^\"]+)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(["/Admin/AutomaticUpdates/Configure", "/Admin/AutomaticUpdates/ImportTemplate", "/Admin/AutomaticUpdates/ImportHistory"], links);
        foreach (var link in links)
            Assert.Equal(HttpStatusCode.OK, (await host.Client.GetAsync(link)).StatusCode);
    }

    [Fact]
    public async Task StartupBlocksItsThreeRoutesAndLetsOthersPass()
    {
        // The index.html path under each of the plugin's three route defaults must get 404, while
        // an ordinary admin page still gets 200, showing the block does not catch every route.
        foreach (var route in new[] { AutomaticUpdatesDefaults.AutomaticUpdatesWebRoute, AutomaticUpdatesDefaults.AutomaticUpdatesAppRoute, AutomaticUpdatesDefaults.AutomaticUpdatesSwaggerRoute })
            Assert.Equal(HttpStatusCode.NotFound, (await host.Client.GetAsync(route + "/index.html")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await host.Client.GetAsync("/Admin/ScheduleTask/List")).StatusCode);
    }

    [Fact]
    public async Task RunTaskRefusesAWrongSecret()
    {
        // The id and fake fields are sent as in a normal call, so the wrong secret is the only
        // reason for the 403.
        var response = await host.PostFormAsync("/Plugins/AutomaticUpdates/RunTask", ("id", "1"), ("fake", "false"), ("secret", "wrong"));
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }
}
