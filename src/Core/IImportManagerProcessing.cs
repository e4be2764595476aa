using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core;

/// <summary>
/// Represents a import manager
/// </summary>
public partial interface IImportManagerProcessing
{
    /// <summary>
    /// Import
    /// </summary>
    /// <param name="importTemplate">Import template</param>
    /// <param name="fake">Fake uploading</param>
    /// <returns>Task</returns>
    Task ExecuteImportAsync(UpdateTemplate importTemplate, bool fake = false);
}
