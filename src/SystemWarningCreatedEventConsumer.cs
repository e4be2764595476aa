/*
 * Adds up to two entries to the admin system warnings list whenever that event is raised. The
 * first is the message returned by the injected TestDataPlugin's GetMessageAboutLicenceAsync. The
 * second comes from TaskRunTimeoutHelper, which compares the plugin's task run timeout with the
 * application's schedule task run timeout. Each entry is added only when its text is non-empty,
 * and each is prefixed with the plugin system name. The two checks run in sequence, each awaited
 * before the next.
 */
using MelveVo.Plugin.Feed.AutomaticUpdates.Services;
using Nop.Core.Configuration;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Feed.AutomaticUpdates;

/// <summary>
/// Represents a "system warning created" event consumer
/// </summary>
public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
{
    #region Fields

    private readonly AppSettings _appSettings;
    private readonly AutomaticUpdatesSettings _automaticUpdatesSettings;
    private readonly TestDataPlugin _licenceService;
    private readonly ILocalizationService _localizationService;

    #endregion

    #region Ctor

    public SystemWarningCreatedEventConsumer(
        ILocalizationService localizationService,
        AppSettings appSettings,
        AutomaticUpdatesSettings pluginSettings, TestDataPlugin vsn)
    {
        _localizationService = localizationService;
        _appSettings = appSettings;
        _automaticUpdatesSettings = pluginSettings;
        _licenceService = vsn;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Handle system warning created event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
    {
        var validationResult = await _licenceService.GetMessageAboutLicenceAsync();

        // A null or empty message means there is nothing to report. The text is flagged not to be
        // encoded, so any markup in it is rendered as is.
        if (!string.IsNullOrEmpty(validationResult))
            eventMessage.SystemWarnings.Add(new SystemWarningModel
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text = PluginLog.SystemName + ": " + validationResult,
                DontEncode = true
            });

        // Passes the plugin's configured timeout together with ScheduleTaskRunTimeout from the
        // common config. Unlike the entry above, this text keeps the default encoding.
        var taskRunTimeoutExceedingWarn =
            await TaskRunTimeoutHelper.GetWarningAsync(_localizationService, _automaticUpdatesSettings.TaskRunTimeout,
                _appSettings.Get<CommonConfig>().ScheduleTaskRunTimeout);

        if (!string.IsNullOrEmpty(taskRunTimeoutExceedingWarn))
            eventMessage.SystemWarnings.Add(new SystemWarningModel
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text = PluginLog.SystemName + ": " + taskRunTimeoutExceedingWarn
            });
    }

    #endregion
}
