/*
 * Scheduled entry point that runs UploadAllTemplatesAsync only when the plugin is installed. Any
 * exception is logged instead of being rethrown, so a failed run does not propagate to the
 * scheduler.
 */
using MelveVo.Plugin.Feed.AutomaticUpdates.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using System;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Feed.AutomaticUpdates;

/// <summary>
/// Represents a schedule task executed the plugin
/// </summary>
public class AutomaticUpdatesTask : IScheduleTask
{
    private readonly IPluginService _pluginService;

    public AutomaticUpdatesTask(IPluginService pluginService)
    {
        _pluginService = pluginService;
    }

    /// <summary>
    /// Executed a task
    /// </summary>
    public async Task ExecuteAsync()
    {
        try
        {
            var plugin = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName);
            // A task row that remains after the plugin is uninstalled therefore does nothing.
            if (plugin == null || !plugin.Installed)
            {
                return;
            }

            // The worker is resolved from EngineContext on each run rather than injected through
            // the constructor.
            var automaticUpdatesThread = EngineContext.Current.Resolve<IAutomaticUpdatesThread>();
            await automaticUpdatesThread.UploadAllTemplatesAsync();
        }
        catch (Exception ex)
        {
            await EngineContext.Current.Resolve<ILogger>().ErrorAsync("[AutomaticUpdates] Error an errorTask", ex, null!);
        }
    }
}
