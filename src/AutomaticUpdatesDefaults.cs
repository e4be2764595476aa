using System;
using MelveVo.Plugin.Feed.AutomaticUpdates.Infrastructure.Cache;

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

    /// <summary>
    /// System name of the admin menu node holding the company's plugins
    /// </summary>
    public const string CompanyTitle = "Company.Title";

    /// <summary>
    /// Path prefix of the web route, answered with 404 (NopStartup.Configure)
    /// </summary>
    public const string AutomaticUpdatesWebRoute = "/AutomaticUpdates/web";

    /// <summary>
    /// Path prefix of the app route, answered with 404 (NopStartup.Configure)
    /// </summary>
    public const string AutomaticUpdatesAppRoute = "/AutomaticUpdates/app";

    /// <summary>
    /// Path prefix of the swagger route, answered with 404 (NopStartup.Configure)
    /// </summary>
    public const string AutomaticUpdatesSwaggerRoute = "/AutomaticUpdates/swagger";

    /// <summary>
    /// Cache prefix cleared when a template changes
    /// </summary>
    public const string UpdateTemplatesEntityName = ModelCacheEventConsumer.AutomaticUpdates_Pattern_PrefixCacheKey;

    /// <summary>
    /// Cache prefix cleared when a column mapping changes
    /// </summary>
    public const string UpdateColumnsEntityName = ModelCacheEventConsumer.AutomaticUpdates_Pattern_PrefixCacheKey;

    /// <summary>
    /// Error when the template's file URL is empty
    /// </summary>
    public const string ErorrEmptyFields = "The file URL is empty. Please enter the URL of the file to import.";

    /// <summary>
    /// Folder name of uploaded import files
    /// </summary>
    public const string IMPORTS_DIRECTORY = "AutomaticUpdatesImports";
}
