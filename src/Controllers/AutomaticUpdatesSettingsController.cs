/*
 * Serves the admin settings page of the automatic updates plugin. The GET Configure action loads
 * the stored settings into a model, adds license status, store URL, trial end and a timeout
 * warning, then renders the view. The POST action saves the edited settings, clears the cached
 * settings dictionary and refreshes registration, then re-renders through the GET action. Further
 * actions clear or download the log file and request a trial extension, and they report results as
 * admin notifications. Debug text reaches the log only when showDebugInfo was set at construction.
 */
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using MelveVo.Plugin.Feed.AutomaticUpdates.Models;
using MelveVo.Plugin.Feed.AutomaticUpdates.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Controllers;

public class AutomaticUpdatesSettingsController : BaseAdminController
{
    private readonly ISettingService _settingService;
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly AppSettings _appSettings;
    private readonly TestDataPlugin _testDataPlugin;
    /// <summary>
    /// Read once from the injected settings in the constructor, and LogMessageAsync checks this
    /// copy rather than reloading the settings.
    /// </summary>
    private readonly bool _showDebugInfo;

    ZENDATRALogger _logger;
    
    public AutomaticUpdatesSettingsController(
        ISettingService settingService,
        IStaticCacheManager staticCacheManager,
        ILocalizationService localizationService,
        INotificationService notificationService,
        AppSettings appSettings,
        AutomaticUpdatesSettings pluginSettings,
        TestDataPlugin testDataPlugin,
        ZENDATRALogger zendatraLogger)
    {
        _settingService = settingService;
        _staticCacheManager = staticCacheManager;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _appSettings = appSettings;
        _testDataPlugin = testDataPlugin;
        _showDebugInfo = pluginSettings.showDebugInfo;

        _logger = zendatraLogger;
    }

    #region Methods
    void SuccessNotification(string msg, bool encode = true)
    {
        _notificationService.SuccessNotification(msg, encode);
    }
    void ErrorNotification(string msg, bool encode = true)
    {
        _notificationService.ErrorNotification(msg, encode);
    }
    /// <summary>
    /// Builds a Razor view path under the plugin's Administration folder, so "Settings" becomes
    /// "~/Administration/AutomaticUpdates/Settings.cshtml".
    /// </summary>
    private string ViewWithBackButton(string name) => $"~/Administration/AutomaticUpdates/{name}.cshtml";
    /// <summary>
    /// The provider text is shown as an error notification, and a null or empty message shows
    /// nothing.
    /// </summary>
    private async Task DisplayProviderMessageAsync()
    {
        // displays the message from feed provider
        var message = await _testDataPlugin.GetMessageAboutLicenceAsync();
        if (!string.IsNullOrEmpty(message))
        {
            ErrorNotification(message);
        }
    }
    /// <summary>
    /// When the debug flag is off, the message is dropped without being written.
    /// </summary>
    private async Task LogMessageAsync(string message)
    {
        if (_showDebugInfo)
        {
            await _logger.LogMessageAsync(message);
        }
    }


    #endregion

    #region Configure

    [HttpGet]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> Configure()
    {
        // This runs on every page load, before any resource string below is read.
        await InstallLocaleResources.UpdateAsync();
        var pluginSettings = await _settingService.LoadSettingAsync<AutomaticUpdatesSettings>();
        var model = pluginSettings.ToSettingsModel<AutomaticUpdatesSettingsModel>();
        model.LicenseStatus = await _testDataPlugin.GetLicenseStatusAsync();
        model.StoreUrl = await _testDataPlugin.GetStoreUrlAsync();
        model.TrialPeriodEnd = _testDataPlugin.GetTrialPeriodEnd();
        // Passes the plugin's TaskRunTimeout and the platform's ScheduleTaskRunTimeout from the
        // app settings to the helper, which returns the warning text for the model.
        model.TaskRunTimeoutWarning = await TaskRunTimeoutHelper.GetWarningAsync(_localizationService,
            pluginSettings.TaskRunTimeout, _appSettings.Get<CommonConfig>().ScheduleTaskRunTimeout);

        await DisplayProviderMessageAsync();
            
        return View(ViewWithBackButton("Settings"), model);
    }
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> Configure(AutomaticUpdatesSettingsModel model)
    {
        if (!ModelState.IsValid)
        {
            // Nothing is saved, and the GET action builds a new model from the stored settings.
            return await Configure();
        }

        var pluginSettings = await _settingService.LoadSettingAsync<AutomaticUpdatesSettings>();
        // Starts from the stored settings, so the posted model is applied onto a complete settings
        // object before it is saved.
        pluginSettings = model.ToSettings(pluginSettings);
        await _settingService.SaveSettingAsync(pluginSettings);
        // Drops the cached dictionary of all settings so that later reads see the values just
        // saved.
        await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);
        // Runs only after the new settings have been saved.
        await _testDataPlugin.RefreshRegisterAsync();

        var message = await _localizationService.GetResourceAsync("Admin.Configuration.Updated");
        SuccessNotification(message);
        
        // Rebuilds the page through the GET action, so it shows the stored values and the provider
        // message together with the queued success notification.
        return await Configure();
    }

    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public IActionResult ClearLogFile()
    {
        _logger.ClearLogFile();
        // Redirects back to the settings page in the Admin area rather than rendering a view.
        return RedirectToAction("Configure", "AutomaticUpdatesSettings", new { area = "Admin" });
    }

    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> GetLogFile()
    {
        var bytes = await _logger.ReadAllBytesAsync();
        // When there are no bytes, the user goes back to the settings page with no notification.
        if (bytes != null)
        {
            // Sent as a generic binary download named after the log file's own file name.
            return File(bytes, MimeTypes.ApplicationOctetStream, Path.GetFileName(_logger.GetLogFilePath()));
        }
        else
        {
            return RedirectToAction("Configure", "AutomaticUpdatesSettings", new { area = "Admin" });
        }
    }
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> ExtendTrial()
    {
        // On failure the debug text is logged first. Errors are shown only if the plugin reports
        // any, so a failure without errors just redirects silently.
        if (!await _testDataPlugin.RenewTrialPeriodAsync())
        {
            // log the debug information
            await LogMessageAsync(_testDataPlugin.GetDebug());
            if (_testDataPlugin.HasErrors())
            {
                // display the validation message
                foreach (var error in _testDataPlugin.GetErrors())
                {
                    this.ErrorNotification(error);
                }
            }       
        }
        else
        {
            // show success message
            SuccessNotification("The trial has been restored");
        }

        return RedirectToAction("Configure", "AutomaticUpdatesSettings", new { area = "Admin" });
    }

    #endregion
}
