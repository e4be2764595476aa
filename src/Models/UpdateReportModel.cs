using System;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Models;

/// <summary>
/// Represents a report model
/// </summary>
public record UpdateReportModel : BaseNopEntityModel
{
    /// <summary>
    /// Gets or sets the import template id
    /// </summary>
    public int ImportTemplateId { get; set; }

    /// <summary>
    /// Gets or sets the import template name
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportReport.Fields.ImportTemplate")]
    public string ImportTemplate { get; set; }

    /// <summary>
    /// Gets or sets the report level
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportReport.Fields.ReportLevel")]
    public string ReportLevel { get; set; }

    /// <summary>
    /// Gets or sets the record creation time at UTC
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportReport.Fields.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the message
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportReport.Fields.FullMessage")]
    public string FullMessage { get; set; }
}
