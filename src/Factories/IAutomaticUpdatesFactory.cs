using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Models;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Factories;

/// <summary>
/// Represents the automatc updates factory
/// </summary>
public partial interface IAutomaticUpdatesFactory
{
    /// <summary>
    /// Prepare update template product search model
    /// </summary>
    /// <param name="searchModel">Search model</param>
    /// <returns>Update profile search model</returns>
    Task<UpdateTemplateSearchModel> PrepareUpdateTemplateSearchModelAsync(UpdateTemplateSearchModel searchModel);

    /// <summary>
    /// Prepare paged update template list model
    /// </summary>
    /// <param name="searchModel">Search model</param>
    /// <returns>Update template profile list model</returns>
    Task<UpdateTemplateListModel> PrepareUpdateTemplateListModelAsync(UpdateTemplateSearchModel searchModel);

    /// <summary>
    /// Prepare update template model
    /// </summary>
    /// <param name="model">Model</param>
    /// <param name="importTemplate">Import template, null for create mode</param>
    /// <param name="excludeProperties">Whether to exclude populating some of properties to model</param>
    /// <returns>Export provider model</returns>
    Task<UpdateTemplateModel> PrepareUpdateTemplateModelAsync(UpdateTemplateModel model, UpdateTemplate importTemplate, bool excludeProperties = false);

    /// <summary>
    /// Prepare update template history list model
    /// </summary>
    /// <param name="searchModel">Search model</param>
    /// <returns>Update report list model</returns>
    Task<UpdateReportListModel> PrepareUpdateReportListModelAsync(UpdateReportSearchModel searchModel);

    /// <summary>
    /// Prepare update template column list model
    /// </summary>
    /// <param name="searchModel">Search model</param>
    /// <returns>Update column list model</returns>
    Task<UpdateColumnListModel> PrepareUpdateColumnListModelAsync(UpdateColumnSearchModel searchModel);

    /// <summary>
    /// Prepare import search model
    /// </summary>
    /// <param name="searchModel">Search model</param>
    /// <returns>Report search model</returns>
    Task<ReportSearchModel> PrepareReportSearchModelAsync(ReportSearchModel searchModel);

    /// <summary>
    /// Prepare paged import list model
    /// </summary>
    /// <param name="searchModel">Search model</param>
    /// <returns>Report List model</returns>
    Task<ReportListModel> PrepareReportListModelAsync(ReportSearchModel searchModel);
}
