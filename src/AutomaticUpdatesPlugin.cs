/*
 * Handles the plugin's install, uninstall and upgrade steps in nopCommerce: locale resources, one
 * settings record and a recurring schedule task that runs every 1800 seconds. Install saves
 * default settings and adds the task only when no task of the current type exists. Uninstall
 * deletes tasks under both the current and the older assembly-qualified type name, then the admin
 * permission and the settings. Upgrade refreshes locale resources on every call, but changes
 * settings and tasks only when the stored Version is below PluginLog.ReleaseVersion.
 */
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using Nop.Core;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Feed.AutomaticUpdates;

/// <summary>
/// Represents the main plugin class. Extension from the <see cref="BasePlugin"/> and the <see cref="IMiscPlugin"/> interfaces
/// </summary>
public class AutomaticUpdatesPlugin : BasePlugin, IMiscPlugin
{
    private readonly IWebHelper webHelper;

    public AutomaticUpdatesPlugin(IWebHelper webHelper)
    {
        this.webHelper = webHelper;
    }

    public override string GetConfigurationPageUrl()
    {
        // nameof on the namespace segment yields "AutomaticUpdates", so the URL is the store
        // location followed by "AutomaticUpdates/Configure".
        return webHelper.GetStoreLocation() + nameof(AutomaticUpdates) + "/Configure";
    }

    public override async Task InstallAsync()
    {
        await InstallLocaleResources.InstallAsync();

        var settingService = EngineContext.Current.Resolve<ISettingService>();
        // Version is stamped with the current ReleaseVersion, so a later UpdateAsync has nothing
        // to upgrade until ReleaseVersion is raised. Properties not set here keep their defaults
        // (false or null).
        await settingService.SaveSettingAsync(new AutomaticUpdatesSettings
        {
            DeleteBackupAfterDays = 10,
            DeleteLogAfterDays = 10,
            SerialNumber = "",
            showDebugInfo = false,
            Version = PluginLog.ReleaseVersion
        });

        var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();
        // On reinstall, an existing task keeps its own interval and enabled state, and no
        // duplicate is added.
        if (await scheduleTaskService.GetTaskByTypeAsync(AutomaticUpdatesDefaults.TaskType) is null)
        {
            await scheduleTaskService.InsertTaskAsync(new ScheduleTask
            {
                Name = AutomaticUpdatesDefaults.TaskName,
                Seconds = 1800,
                Type = AutomaticUpdatesDefaults.TaskType,
                Enabled = true,
                StopOnError = false
            });
        }

        await base.InstallAsync();
    }

    public override async Task UninstallAsync()
    {
        await InstallLocaleResources.UnInstallAsync(PluginLog.SystemName);

        var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();
        // Both type names are looked up because a task may be registered under the longer form
        // that includes the assembly name.
        var task = await scheduleTaskService.GetTaskByTypeAsync(AutomaticUpdatesDefaults.OldTaskType);
        if (task is not null)
            await scheduleTaskService.DeleteTaskAsync(task);
        task = await scheduleTaskService.GetTaskByTypeAsync(AutomaticUpdatesDefaults.TaskType);
        if (task is not null)
            await scheduleTaskService.DeleteTaskAsync(task);

        var permissionService = EngineContext.Current.Resolve<IPermissionService>();
        // The permission system name built here is "Admin area. AutomaticUpdates".
        await permissionService.DeletePermissionAsync("Admin area. " + nameof(AutomaticUpdates));

        var settingService = EngineContext.Current.Resolve<ISettingService>();
        await settingService.DeleteSettingAsync<AutomaticUpdatesSettings>();

        await base.UninstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await InstallLocaleResources.UpdateAsync();

        var settingService = EngineContext.Current.Resolve<ISettingService>();
        var setting = EngineContext.Current.Resolve<AutomaticUpdatesSettings>();
        // With a stored Version of 109 and a ReleaseVersion of 110, the block runs. At 110 it is
        // skipped entirely.
        if (setting.Version < PluginLog.ReleaseVersion)
        {
            setting.Version = PluginLog.ReleaseVersion;
            await settingService.SaveSettingAsync(setting);

            var scheduleTaskService = EngineContext.Current.Resolve<IScheduleTaskService>();
            var task = await scheduleTaskService.GetTaskByTypeAsync(AutomaticUpdatesDefaults.TaskType);
            if (task is null)
            {
                await scheduleTaskService.InsertTaskAsync(new ScheduleTask
                {
                    Name = AutomaticUpdatesDefaults.TaskName,
                    Seconds = 1800,
                    Type = AutomaticUpdatesDefaults.TaskType,
                    Enabled = true,
                    StopOnError = false
                });
            }
            else if (task.Seconds != 1800)
            {
                task.Seconds = 1800;
                await scheduleTaskService.UpdateTaskAsync(task);
            }

            // The task under the old type name is removed after the current one is in place.
            task = await scheduleTaskService.GetTaskByTypeAsync(AutomaticUpdatesDefaults.OldTaskType);
            if (task is not null)
                await scheduleTaskService.DeleteTaskAsync(task);
        }
    }
}
