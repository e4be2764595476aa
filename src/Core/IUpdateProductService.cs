using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core;

/// <summary>
/// Represents a  service interface update product
/// </summary>
public partial interface IUpdateProductService
{
    /// <summary>
    /// Import product
    /// </summary>
    /// <param name="importTemplate">Import template</param>
    /// <param name="row">Row</param>
    /// <returns>Result</returns>
    Task<(bool IsImported, string ErrorMessage)> ImportEntityAsync(UpdateTemplate importTemplate, RowItem row);
}
