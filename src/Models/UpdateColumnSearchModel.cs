using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Models;

/// <summary>
/// Represents a column search model
/// </summary>
public record UpdateColumnSearchModel : BaseSearchModel
{
    /// <summary>
    /// Gets or sets the import template id
    /// </summary>
    public int ImportTemplateId { get; set; }
}
