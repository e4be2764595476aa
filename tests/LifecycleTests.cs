using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Security;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Tests;

public class LifecycleTests
{
    [Fact]
    public async Task InstallCreatesTablesSettingsTaskResourcesAndPermission()
    {
        await using var host = new HostFixture();
        await host.InitializeAsync();

        var settings = await host.WithServicesAsync(sp => Task.FromResult(sp.GetRequiredService<AutomaticUpdatesSettings>()));
        Assert.Equal(10, settings.DeleteBackupAfterDays);
        Assert.Equal(10, settings.DeleteLogAfterDays);
        Assert.Equal(110, settings.Version);

        var task = Assert.Single(await host.AllAsync<ScheduleTask>(), t => t.Type == AutomaticUpdatesDefaults.TaskType);
        Assert.Equal(1800, task.Seconds);
        Assert.Equal(AutomaticUpdatesDefaults.TaskName, task.Name);
        Assert.Contains(await host.AllAsync<LocaleStringResource>(), r => r.ResourceName == "admin.zendatra.automaticupdates.zendatra_automaticupdates");
        Assert.Contains(await host.AllAsync<PermissionRecord>(), p => p.SystemName == Security.AutomaticUpdatesPermission.PLUGIN_MANAGE);
        Assert.Empty(await host.AllAsync<Domain.UpdateTemplate>());
    }
}
