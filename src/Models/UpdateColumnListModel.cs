using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Models;

/// <summary>
/// Represents a column list model
/// </summary>
public record UpdateColumnListModel : BasePagedListModel<UpdateColumnModel>
{
}
