/*
 * Builds a warning text when the scheduler slot timeout would not outlast the plugin task timeout,
 * and computes the slot timeout to recommend. Both values are compared in milliseconds. An empty
 * string means no warning; otherwise a localized resource is formatted with the plugin seconds,
 * the slot limit and the recommended milliseconds.
 */
using System.Threading.Tasks;
using Nop.Services.Localization;
using Nop.Services.Plugins;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Services;

public static class TaskRunTimeoutHelper
{
    public const string ResourcePrefix = "Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.TaskRunTimeout";

    /// <summary>
    /// Default nop HttpClient timeout (100s) and minimum recommended slot timeout for AutomaticUpdates jobs.
    /// </summary>
    public const int DefaultHttpClientTimeoutMilliseconds = 100000;

    public const int MinRecommendedTimeoutMilliseconds = 3_600_000;

    /// <summary>
    /// Takes the larger of one hour and the plugin timeout, widened to long so large second counts
    /// cannot overflow, then clamps to int.MaxValue. For example, 600 s gives 3,600,000 and 7,200 s
    /// gives 7,200,000.
    /// </summary>
    public static int GetRecommendedTimeoutMilliseconds(int pluginTimeoutSeconds)
    {
        var fromPlugin = (long)pluginTimeoutSeconds * 1000;
        var recommended = System.Math.Max(MinRecommendedTimeoutMilliseconds, fromPlugin);
        return recommended > int.MaxValue ? int.MaxValue : (int)recommended;
    }

    /// <summary>
    /// Warns when the scheduler slot timeout is not longer than the plugin task run timeout.
    /// </summary>
    public static async Task<string> GetWarningAsync(
        ILocalizationService localizationService,
        int? pluginTimeoutSeconds,
        int? scheduleTaskRunTimeout)
    {
        if (localizationService is null || pluginTimeoutSeconds is null || pluginTimeoutSeconds.Value <= 0)
            return string.Empty;

        var pluginMs = (long)pluginTimeoutSeconds.Value * 1000;
        var recommendedMs = GetRecommendedTimeoutMilliseconds(pluginTimeoutSeconds.Value);

        if (scheduleTaskRunTimeout is null || scheduleTaskRunTimeout.Value <= 0)
        {
            // With no slot timeout, the 100 s HttpClient default is the limit: 60 s gives no
            // warning, while 120 s warns with 120, 100 and 3600000.
            if (pluginMs < DefaultHttpClientTimeoutMilliseconds)
                return string.Empty;

            return string.Format(
                await localizationService.GetResourceAsync(ResourcePrefix + ".WarningHttpClientTimeout"),
                pluginTimeoutSeconds.Value,
                DefaultHttpClientTimeoutMilliseconds / 1000,
                recommendedMs);
        }

        // A slot equal to the plugin timeout still warns, because only a strictly longer slot
        // passes. In this branch the slot is passed to the message in milliseconds, not seconds.
        if (pluginMs < scheduleTaskRunTimeout.Value)
            return string.Empty;

        return string.Format(
            await localizationService.GetResourceAsync(ResourcePrefix + ".Warning"),
            pluginTimeoutSeconds.Value,
            scheduleTaskRunTimeout.Value,
            recommendedMs);
    }
}
