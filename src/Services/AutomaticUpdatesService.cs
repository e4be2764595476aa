/*
 * Provides data access for three record kinds held in separate repositories: update templates, the
 * reports tied to a template, and the columns tied to a template. Each call goes straight to its
 * repository, and nothing is cached or shared between calls except the injected repositories. The
 * list methods build their filters inside the query, so filtering and ordering run in the database
 * before paging. Write methods reject a null argument with ArgumentNullException before touching
 * the repository, while single-record lookups treat an id of 0 as "none" and return null without a
 * query.
 */
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using Nop.Core;
using Nop.Data;
using Nop.Services.Customers;
using LinqToDB;
using Nop.Core.Domain.Catalog;
using System.Security.Cryptography;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Services;

public class AutomaticUpdatesService : IAutomaticUpdatesService
{
    #region Fields
    private readonly IRepository<UpdateTemplate> _importTemplateRepository;
    private readonly IRepository<UpdateReport> _importReportRepository;
    private readonly IRepository<UpdateColumn> _importColumnRepository;
    private readonly INopDataProvider _dataProvider;
    #endregion

    #region Ctor
    public AutomaticUpdatesService(
        IRepository<UpdateTemplate> importTemplateRepository,
        IRepository<UpdateReport> importReportRepository,
        IRepository<UpdateColumn> importColumnRepository,
        INopDataProvider dataProvider)
    {
        _importTemplateRepository = importTemplateRepository;
        _importReportRepository = importReportRepository;
        _importColumnRepository = importColumnRepository;
        _dataProvider = dataProvider;
    }
    #endregion

    #region Methods

    #region Import template
    /// <summary>
    /// A null, zero or negative importFileTypeId skips the filter and lists every template. The
    /// default page size is large enough that one page holds all matching rows.
    /// </summary>
    public virtual async Task<IPagedList<UpdateTemplate>> GetAllImportTemplatesAsync(int? importFileTypeId = null, int pageIndex = 0, int pageSize = int.MaxValue - 1)
    {
        return await _importTemplateRepository.GetAllPagedAsync(query =>
        {
            if (importFileTypeId != null && importFileTypeId > 0)
                query = query.Where(i => i.ImportFileTypeId == importFileTypeId.Value);

            // Templates are ordered by Id, so pages come back in insertion-id order and stay
            // stable between calls.
            query = query.OrderBy(i => i.Id);

            return query;
        }, pageIndex, pageSize);
    }

    public virtual async Task InsertImportTemplateAsync(UpdateTemplate importTemplate)
    {
        if (importTemplate == null)
            throw new ArgumentNullException(nameof(importTemplate));

        await _importTemplateRepository.InsertAsync(importTemplate);
    }

    public virtual async Task<UpdateTemplate> GetImportTemplateByIdAsync(int importTemplateId)
    {
        if (importTemplateId == 0)
            return null;

        // The cache-key function returns default, so no cache key is supplied for this lookup.
        // With includeDeleted false, soft-deleted templates are not returned.
        return await _importTemplateRepository.GetByIdAsync(importTemplateId, cache => default, includeDeleted: false);
    }

    public virtual async Task UpdateImportTemplateAsync(UpdateTemplate importTemplate)
    {
        if (importTemplate == null)
            throw new ArgumentNullException(nameof(importTemplate));

        await _importTemplateRepository.UpdateAsync(importTemplate);
    }

    public virtual async Task DeleteImportTemplateAsync(UpdateTemplate importTemplate)
    {
        if (importTemplate == null)
            throw new ArgumentNullException(nameof(importTemplate));

        await _importTemplateRepository.DeleteAsync(importTemplate);
    }
    #endregion
    #region Import report
    /// <summary>
    /// Every filter is optional and they combine with AND. Omitting all of them returns every
    /// report, newest first.
    /// </summary>
    public virtual async Task<IPagedList<UpdateReport>> GetAllImportReportsAsync(DateTime? createdFromUtc = null, DateTime? createdToUtc = null, ReportLevel? reportLevel = null, int importTemplateId = 0,
        int pageIndex = 0, int pageSize = int.MaxValue - 1)
    {
        return await _importReportRepository.GetAllPagedAsync(query =>
        {
            // Both date bounds are inclusive. With createdFromUtc 1 Jan 00:00 and createdToUtc 2
            // Jan 00:00, a report created exactly at 2 Jan 00:00 is still included.
            if (createdFromUtc.HasValue)
                query = query.Where(cr => createdFromUtc.Value <= cr.CreatedOnUtc);

            if (createdToUtc.HasValue)
                query = query.Where(cr => createdToUtc.Value >= cr.CreatedOnUtc);

            if (reportLevel != null)
            {
                // The enum is turned into an int before the lambda, so the predicate compares the
                // stored ReportLevelId column with a plain integer value.
                var reportLevelId = (int)reportLevel;
                query = query.Where(cr => reportLevelId == cr.ReportLevelId);
            }

            // A zero or negative importTemplateId means reports from all templates.
            if (importTemplateId > 0)
                query = query.Where(cr => cr.ImportTemplateId == importTemplateId);

            // Newest reports come first. Callers that page through the results see the most recent
            // entries on page 0.
            query = query.OrderByDescending(cr => cr.CreatedOnUtc);

            return query;
        }, pageIndex, pageSize);
    }

    public virtual async Task<UpdateReport> GetImportReportByIdAsync(int importReportId)
    {
        if (importReportId == 0)
            return null;

        return await _importReportRepository.GetByIdAsync(importReportId);
    }

    /// <summary>
    /// Excludes soft-deleted reports. The order and completeness of the result follow the
    /// repository's lookup of the given ids.
    /// </summary>
    public virtual async Task<IList<UpdateReport>> GetImportReportByIdsAsync(int[] importReportIds)
    {
        return await _importReportRepository.GetByIdsAsync(importReportIds, includeDeleted: false);
    }

    public virtual async Task DeleteImportReportAsync(UpdateReport importReport)
    {
        if (importReport == null)
            throw new ArgumentNullException(nameof(importReport));

        await _importReportRepository.DeleteAsync(importReport);
    }

    /// <summary>
    /// Deletes the whole list in one repository call instead of one call per report.
    /// </summary>
    public virtual async Task DeleteImportReportsAsync(IList<UpdateReport> importReports)
    {
        if (importReports == null)
            throw new ArgumentNullException(nameof(importReports));

        await _importReportRepository.DeleteAsync(importReports);
    }

    public virtual async Task InsertImportReportAsync(UpdateReport importReport)
    {
        if (importReport == null)
            throw new ArgumentNullException(nameof(importReport));

        await _importReportRepository.InsertAsync(importReport);
    }

    public virtual async Task UpdateImportReportAsync(UpdateReport importReport)
    {
        if (importReport == null)
            throw new ArgumentNullException(nameof(importReport));

        await _importReportRepository.UpdateAsync(importReport);
    }

    public virtual async Task ClearImportReportsAsync()
    {
        // Empties the report table in one step, not row by row, and passes true so the repository
        // also resets the identity counter.
        await _importReportRepository.TruncateAsync(true);
    }
    #endregion
    #region Import column

    /// <summary>
    /// Passing 0, the default, or any negative id returns the columns of every template, not none.
    /// Results come back ordered by Id.
    /// </summary>
    public virtual async Task<IList<UpdateColumn>> GetImportColumnsByImportTemplateIdAsync(int importTemplateId = 0)
    {
        var query = _importColumnRepository.Table;
        if (importTemplateId > 0)
            query = query.Where(cr => cr.ImportTemplateId == importTemplateId);

        query = query.OrderBy(cr => cr.Id);
        // The query runs only here. Until ToListAsync is called, the filter and ordering above are
        // just composed, not executed.
        return await query.ToListAsync();
    }

    public virtual async Task<UpdateColumn> GetImportColumnByIdAsync(int importColumnId)
    {
        // An id of 0 returns null at once, the same convention the template and report lookups
        // use.
        if (importColumnId == 0)
            return null;

        return await _importColumnRepository.GetByIdAsync(importColumnId);
    }

    public virtual async Task DeleteImportColumnAsync(UpdateColumn importColumn)
    {
        if (importColumn == null)
            throw new ArgumentNullException(nameof(importColumn));

        await _importColumnRepository.DeleteAsync(importColumn);
    }

    public virtual async Task InsertImportColumnAsync(UpdateColumn importColumn)
    {
        if (importColumn == null)
            throw new ArgumentNullException(nameof(importColumn));

        await _importColumnRepository.InsertAsync(importColumn);
    }

    public virtual async Task UpdateImportColumnAsync(UpdateColumn importColumn)
    {
        if (importColumn == null)
            throw new ArgumentNullException(nameof(importColumn));

        await _importColumnRepository.UpdateAsync(importColumn);
    }
    #endregion

    #endregion
}
