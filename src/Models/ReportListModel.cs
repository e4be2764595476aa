using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Models
{
    /// <summary>
    /// Represents a report list model
    /// </summary>
    public record ReportListModel : BasePagedListModel<UpdateReportModel>
    {
    }
}
