using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Models;

/// <summary>
/// Represents a report search model
/// </summary>
public record UpdateReportSearchModel : BaseSearchModel
{
    /// <summary>
    /// Gets or sets the import template id
    /// </summary>
    public int ImportTemplateId { get; set; }
}
