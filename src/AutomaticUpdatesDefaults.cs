using System;

namespace MelveVo.Plugin.Feed.AutomaticUpdates;

/// <summary>
/// Represents plugin constants
/// </summary>
public static class AutomaticUpdatesDefaults
{
    /// <summary>
    /// Schedule task type
    /// </summary>
    public const string TaskType = "MelveVo.Plugin.Feed.AutomaticUpdates.AutomaticUpdatesTask";

    /// <summary>
    /// Schedule task type
    /// </summary>
    public const string OldTaskType = "MelveVo.Plugin.Feed.AutomaticUpdates.AutomaticUpdatesTask, MelveVo.Plugin.Feed.AutomaticUpdates";

    /// <summary>
    /// Schedule task name
    /// </summary>
    public const string TaskName = "Automatic Updates (MelveVo)";

    /// <summary>
    /// Default timeout for task run
    /// </summary>
    public static readonly TimeSpan DefaultTaskRunTimeout = TimeSpan.FromHours(6);
}
