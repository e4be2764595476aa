using Nop.Core.Configuration;

namespace MelveVo.Plugin.Feed.AutomaticUpdates;

/// <summary>
/// Represents the settings of the plugin
/// </summary>
public class AutomaticUpdatesSettings : ISettings
{
    /// <summary>
    /// Gets/Sets is deleted count days log
    /// </summary>
    public int DeleteLogAfterDays { get; set; }

    /// <summary>
    /// Gets/Sets is deleted count days backup
    /// </summary>
    public int DeleteBackupAfterDays { get; set; }

    /// <summary>
    /// Gets/Sets is enabled balanser
    /// </summary>
    public bool UseLoadBalancer { get; set; }

    /// <summary>
    /// Gets/Sets settings - TimeOut for plugin if is null default value DefaultTaskRunTimeout
    /// </summary>
    public int? TaskRunTimeout { get; set; }

    /// <summary>
    /// Gets/Sets boolean option for show debug info in the plugin setting
    /// </summary>
    public bool showDebugInfo { get; set; }

    /// <summary>
    /// Gets/Sets boolean option for show send mail Back in Stock after upload data catalog add avaiable product follow send email checkbox
    /// </summary>
    public bool SendBackInStockNotifications { get; set; }

    /// <summary>
    /// Gets/Sets setting number production - licence KEY
    /// </summary>
    public string SerialNumber { get; set; }

    /// <summary>
    /// Gets/Sets is version plugin
    /// </summary>
    public int Version { get; set; }

    /// <summary>
    /// Gets/Sets is secret key for authorization in midware - simplify migrate between engine
    /// </summary>
    public string TaskSecret { get; set; }
}
