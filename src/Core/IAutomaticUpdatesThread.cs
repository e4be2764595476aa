using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core;

/// <summary>
/// Represents import export thread manager
/// </summary>
public partial interface IAutomaticUpdatesThread
{
    /// <summary>
    /// Import  template
    /// </summary>
    /// <param name="importTemplate">Import template</param>
    /// <param name="fake">Fake import</param>
    /// <returns>Task</returns>
    Task ImportImportTemplateAsync(UpdateTemplate importTemplate, bool fake = false);

    /// <summary>
    /// Upload  templates
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task UploadAllTemplatesAsync();

    /// <summary>
    /// Indication that the import thread is running
    /// </summary>
    /// <param name="importTemplate">Import template</param>
    /// <returns>true - the import thread is running , false - the import thread is not running</returns>
    bool IsRunning(UpdateTemplate importTemplate);

    /// <summary>
    /// Create job for the import thread
    /// </summary>
    /// <param name="importTemplate">Import template</param>
    /// <param name="fake">Fake import</param>
    /// <returns>Task</returns>
    Task RunAsync(UpdateTemplate importTemplate, bool fake = false);
}
