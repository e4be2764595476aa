using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using Nop.Core;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Services;

/// <summary>
/// Represents the automatc updates service
/// </summary>
public partial interface IAutomaticUpdatesService
{
    /// <summary>
    /// Get all import template
    /// </summary>
    /// <param name="importFileTypeId">Export provider type identifier</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Export providers</returns>
    Task<IPagedList<UpdateTemplate>> GetAllImportTemplatesAsync(int? importFileTypeId = null, int pageIndex = 0, int pageSize = int.MaxValue - 1);

    /// <summary>
    /// Insert import template
    /// </summary>
    /// <param name="importTemplate">Import template</param>
    /// <returns>Task</returns>
    Task InsertImportTemplateAsync(UpdateTemplate importTemplate);

    /// <summary>
    /// Gets an import template by identifier
    /// </summary>
    /// <param name="importTemplateId">Import Template identifier</param>
    /// <returns>Import template</returns>
    Task<UpdateTemplate> GetImportTemplateByIdAsync(int importTemplateId);

    /// <summary>
    /// Update import template
    /// </summary>
    /// <param name="importTemplate">Import template</param>
    /// <returns>Task</returns>
    Task UpdateImportTemplateAsync(UpdateTemplate importTemplate);

    /// <summary>
    /// Delete import template
    /// </summary>
    /// <param name="importTemplate">Import template</param>
    /// <returns>Task</returns>
    Task DeleteImportTemplateAsync(UpdateTemplate importTemplate);

    /// <summary>
    /// Gets all import history
    /// </summary>
    /// <param name="createdFromUtc">Log item creation from; null to load all records</param>
    /// <param name="createdToUtc">Log item creation to; null to load all records</param>
    /// <param name="reportLevel">Report level id; value if it equals null, else success level</param>
    /// <param name="importTemplateId">Import template</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Import history</returns>
    Task<IPagedList<UpdateReport>> GetAllImportReportsAsync(DateTime? createdFromUtc = null, DateTime? createdToUtc = null, ReportLevel? reportLevel = null, int importTemplateId = 0, int pageIndex = 0, int pageSize = int.MaxValue - 1);

    /// <summary>
    /// Gets an import history by identifier
    /// </summary>
    /// <param name="importReportId">Import history identifier</param>
    /// <returns>Import history</returns>
    Task<UpdateReport> GetImportReportByIdAsync(int importReportId);

    /// <summary>
    /// Get import history by identifiers
    /// </summary>
    /// <param name="importReportIds">Import history identifiers</param>
    /// <returns>Import history</returns>
    Task<IList<UpdateReport>> GetImportReportByIdsAsync(int[] importReportIds);

    /// <summary>
    /// Delete import history
    /// </summary>
    /// <param name="importReport">Import history</param>
    /// <returns>Task</returns>
    Task DeleteImportReportAsync(UpdateReport importReport);

    /// <summary>
    /// Delete list import history
    /// </summary>
    /// <param name="importReports">List import history</param>
    /// <returns>Task</returns>
    Task DeleteImportReportsAsync(IList<UpdateReport> importReports);

    /// <summary>
    /// Insert import history
    /// </summary>
    /// <param name="importReport">Import history</param>
    /// <returns>Task</returns>
    Task InsertImportReportAsync(UpdateReport importReport);

    /// <summary>
    /// Update import history
    /// </summary>
    /// <param name="importReport">Import history</param>
    /// <returns>Task</returns>
    Task UpdateImportReportAsync(UpdateReport importReport);

    /// <summary>
    /// Clear import history
    /// </summary>
    /// <returns>Task</returns>
    Task ClearImportReportsAsync();

    /// <summary>
    /// Gets all import columns
    /// </summary>
    /// <param name="importTemplateId">Import template identifier</param>
    /// <returns>Import columns</returns>
    Task<IList<UpdateColumn>> GetImportColumnsByImportTemplateIdAsync(int importTemplateId = 0);

    /// <summary>
    /// Gets an import column by identifier
    /// </summary>
    /// <param name="importColumnId">Import column  identifier</param>
    /// <returns>Import column</returns>
    Task<UpdateColumn> GetImportColumnByIdAsync(int importColumnId);

    /// <summary>
    /// Delete import column
    /// </summary>
    /// <param name="importColumn">Import column</param>
    /// <returns>Task</returns>
    Task DeleteImportColumnAsync(UpdateColumn importColumn);

    /// <summary>
    /// Insert import column
    /// </summary>
    /// <param name="importColumn">Import column</param>
    /// <returns>Task</returns>
    Task InsertImportColumnAsync(UpdateColumn importColumn);

    /// <summary>
    /// Update import column
    /// </summary>
    /// <param name="importColumn">Import column</param>
    /// <returns>Task</returns>
    Task UpdateImportColumnAsync(UpdateColumn importColumn);
}
