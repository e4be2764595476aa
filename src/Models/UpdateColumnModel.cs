using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Models;

/// <summary>
/// Represents a column model
/// </summary>
public record UpdateColumnModel : BaseNopEntityModel
{
    /// <summary>
    /// Gets or sets the import template id
    /// </summary>
    public int ImportTemplateId { get; set; }

    /// <summary>
    /// Gets or sets the column name at source
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportColumn.Fields.ColumnSource")]
    public string ColumnSource { get; set; }

    /// <summary>
    /// Gets or sets the column name at destination
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportColumn.Fields.ColumnDestination")]
    public string ColumnDestination { get; set; }

    /// <summary>
    /// Gets or sets the column id at destination
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportColumn.Fields.ColumnDestination")]
    public int ColumnDestinationId { get; set; }

    /// <summary>
    /// Gets or sets the price markup value
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportColumn.Fields.PriceMarkup")]
    public decimal PriceMarkup { get; set; }
}
