using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;

/// <summary>
/// Represents the secret the plugin's RunTask endpoint requires
/// </summary>
public static class TaskSecretHelper
{
    /// <summary>
    /// Gets the saved task secret, creating and saving a random one when there is none
    /// </summary>
    public static async Task<string> GetOrCreateSecretAsync()
    {
        var settingService = EngineContext.Current.Resolve<ISettingService>();
        var settings = await settingService.LoadSettingAsync<AutomaticUpdatesSettings>();

        if (string.IsNullOrEmpty(settings.TaskSecret))
        {
            settings.TaskSecret = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            await settingService.SaveSettingAsync(settings);
        }

        return settings.TaskSecret;
    }

    /// <summary>
    /// Compares the given secret with the expected one in fixed time; an empty secret is never valid
    /// </summary>
    public static bool IsValid(string expected, string given)
    {
        if (string.IsNullOrEmpty(expected) || string.IsNullOrEmpty(given))
            return false;

        return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(given));
    }
}
