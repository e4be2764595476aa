using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using LicenseServerStandIn;
using Nop.Core;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Feed.AutomaticUpdates;

/// <summary>
/// Represents the licence service: asks the licence server about the plugin's serial number
/// </summary>
public class TestDataPlugin
{
    #region Fields

    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly LicenseServer _licenseServer = new();
    private readonly List<string> _errors = [];
    private readonly StringBuilder _debug = new();

    private LicenseStatus? _status;
    private DateTime? _trialPeriodEnd;

    #endregion

    #region Ctor

    public TestDataPlugin(ISettingService settingService, IStoreContext storeContext)
    {
        _settingService = settingService;
        _storeContext = storeContext;
    }

    #endregion

    #region Utilities

    private async Task<string> GetSerialNumberAsync()
    {
        var settings = await _settingService.LoadSettingAsync<AutomaticUpdatesSettings>();
        return settings.SerialNumber?.Trim() ?? string.Empty;
    }

    private void AddDebug(string message)
    {
        _debug.AppendLine($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} {message}");
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the licence status, asking the licence server once per request
    /// </summary>
    public async Task<LicenseStatus> GetLicenseStatusAsync()
    {
        if (_status.HasValue)
            return _status.Value;

        var serialNumber = await GetSerialNumberAsync();
        var storeUrl = await GetStoreUrlAsync();
        var reply = await _licenseServer.RegisterAsync(serialNumber, storeUrl);
        AddDebug($"Register '{storeUrl}': {reply.Message}");

        _trialPeriodEnd = reply.TrialPeriodEnd;
        _status = Enum.IsDefined(typeof(LicenseStatus), reply.Status ?? string.Empty)
            ? Enum.Parse<LicenseStatus>(reply.Status)
            : LicenseStatus.ContactToSupport;

        return _status.Value;
    }

    /// <summary>
    /// Gets a message about the licence; empty when the plugin is registered
    /// </summary>
    public async Task<string> GetMessageAboutLicenceAsync()
    {
        return await GetLicenseStatusAsync() switch
        {
            LicenseStatus.Registered or LicenseStatus.Development => string.Empty,
            LicenseStatus.Unregistered => "The plugin is not registered. Enter your serial number in the plugin settings.",
            LicenseStatus.BadSerialNumber => "The serial number is not valid for this store. Check the serial number in the plugin settings.",
            LicenseStatus.Expired => "The licence has expired.",
            LicenseStatus.TrialExpired => "The trial period has expired.",
            _ => "The licence could not be confirmed. Contact support."
        };
    }

    /// <summary>
    /// Gets the current store's URL
    /// </summary>
    public async Task<string> GetStoreUrlAsync()
    {
        return (await _storeContext.GetCurrentStoreAsync())?.Url ?? string.Empty;
    }

    /// <summary>
    /// Gets the end of the trial period the licence server reported; empty when it reported none
    /// </summary>
    public string GetTrialPeriodEnd()
    {
        return _trialPeriodEnd?.ToString("yyyy-MM-dd") ?? string.Empty;
    }

    /// <summary>
    /// Asks the licence server again, e.g. after the serial number changed
    /// </summary>
    public async Task RefreshRegisterAsync()
    {
        _status = null;
        _trialPeriodEnd = null;
        await GetLicenseStatusAsync();
    }

    /// <summary>
    /// Asks the licence server to renew the trial period
    /// </summary>
    /// <returns>True when the server renewed it</returns>
    public async Task<bool> RenewTrialPeriodAsync()
    {
        _errors.Clear();

        var storeUrl = await GetStoreUrlAsync();
        var reply = await _licenseServer.RenewTrialAsync(await GetSerialNumberAsync(), storeUrl);
        AddDebug($"Renew trial '{storeUrl}': {reply.Message}");

        _trialPeriodEnd = reply.TrialPeriodEnd;
        if (!reply.Granted)
            _errors.Add(reply.Message);

        return reply.Granted;
    }

    /// <summary>
    /// Gets the debug information of the licence server requests
    /// </summary>
    public string GetDebug()
    {
        return _debug.ToString();
    }

    /// <summary>
    /// Gets a value indicating whether the last request had errors
    /// </summary>
    public bool HasErrors()
    {
        return _errors.Count > 0;
    }

    /// <summary>
    /// Gets the errors of the last request
    /// </summary>
    public IList<string> GetErrors()
    {
        return _errors;
    }

    #endregion
}
