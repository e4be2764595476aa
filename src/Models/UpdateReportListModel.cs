using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Models;

/// <summary>
/// Represents a report list model
/// </summary>
public record UpdateReportListModel : BasePagedListModel<UpdateReportModel>
{
}
