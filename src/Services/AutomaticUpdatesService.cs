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
    private readonly IRepository<UpdateTemplate> _importTemplateMaprepository;
    private readonly IRepository<UpdateReport> _importReportMaprepository;
    private readonly IRepository<UpdateColumn> _importColumnMaprepository;
    private readonly INopDataProvider _dataProvider;
    #endregion

    #region Ctor
    public AutomaticUpdatesService(
        IRepository<UpdateTemplate> importTemplateMaprepository,
        IRepository<UpdateReport> importReportMaprepository,
        IRepository<UpdateColumn> importColumnMaprepository,
        INopDataProvider dataProvider)
    {
        _importTemplateMaprepository = importTemplateMaprepository;
        _importReportMaprepository = importReportMaprepository;
        _importColumnMaprepository = importColumnMaprepository;
        _dataProvider = dataProvider;
    }
    #endregion

    #region Methods

    #region Import template
    public virtual async Task<IPagedList<UpdateTemplate>> GetAllImportTemplatesAsync(int? importFileTypeId = null, int pageIndex = 0, int pageSize = int.MaxValue - 1)
    {
        return await _importTemplateMaprepository.GetAllPagedAsync(query =>
        {
            if (importFileTypeId != null && importFileTypeId > 0)
                query = query.Where(i => i.ImportFileTypeId == importFileTypeId.Value);

            query = query.OrderBy(i => i.Id);

            return query;
        }, pageIndex, pageSize);
    }

    public virtual async Task InsertImportTemplateAsync(UpdateTemplate importTemplate)
    {
        if (importTemplate == null)
            throw new ArgumentNullException(nameof(importTemplate));

        await _importTemplateMaprepository.InsertAsync(importTemplate);
    }

    public virtual async Task<UpdateTemplate> GetImportTemplateByIdAsync(int importTemplateId)
    {
        if (importTemplateId == 0)
            return null;

        return await _importTemplateMaprepository.GetByIdAsync(importTemplateId, cache => default, includeDeleted: false);
    }

    public virtual async Task UpdateImportTemplateAsync(UpdateTemplate importTemplate)
    {
        if (importTemplate == null)
            throw new ArgumentNullException(nameof(importTemplate));

        await _importTemplateMaprepository.UpdateAsync(importTemplate);
    }

    public virtual async Task DeleteImportTemplateAsync(UpdateTemplate importTemplate)
    {
        if (importTemplate == null)
            throw new ArgumentNullException(nameof(importTemplate));

        await _importTemplateMaprepository.DeleteAsync(importTemplate);
    }
    #endregion
    #region Import report
    public virtual async Task<IPagedList<UpdateReport>> GetAllImportReportsAsync(DateTime? fromUtc = null, DateTime? toUtc = null, ReportLevel? reportLevel = null, int importTemplatetId = 0,
        int pageIndex = 0, int pageSize = int.MaxValue - 1)
    {
        return await _importReportMaprepository.GetAllPagedAsync(query =>
        {
            if (fromUtc.HasValue)
                query = query.Where(cr => fromUtc.Value <= cr.CreatedOnUtc);

            if (toUtc.HasValue)
                query = query.Where(cr => toUtc.Value >= cr.CreatedOnUtc);

            if (reportLevel != null)
            {
                var reportLevelId = (int)reportLevel;
                query = query.Where(cr => reportLevelId == cr.ReportLevelId);
            }

            if (importTemplatetId > 0)
                query = query.Where(cr => cr.ImportTemplateId == importTemplatetId);

            query = query.OrderByDescending(cr => cr.CreatedOnUtc);

            return query;
        }, pageIndex, pageSize);
    }

    public virtual async Task<UpdateReport> GetImportReportByIdAsync(int importReportId)
    {
        if (importReportId == 0)
            return null;

        return await _importReportMaprepository.GetByIdAsync(importReportId);
    }

    public virtual async Task<IList<UpdateReport>> GetImportReportByIdsAsync(int[] importReportIds)
    {
        return await _importReportMaprepository.GetByIdsAsync(importReportIds, includeDeleted: false);
    }

    public virtual async Task DeleteImportReportAsync(UpdateReport importReport)
    {
        if (importReport == null)
            throw new ArgumentNullException(nameof(importReport));

        await _importReportMaprepository.DeleteAsync(importReport);
    }

    public virtual async Task DeleteImportReportsAsync(IList<UpdateReport> importReports)
    {
        if (importReports == null)
            throw new ArgumentNullException(nameof(importReports));

        await _importReportMaprepository.DeleteAsync(importReports);
    }

    public virtual async Task InsertImportReportAsync(UpdateReport importReport)
    {
        if (importReport == null)
            throw new ArgumentNullException(nameof(importReport));

        await _importReportMaprepository.InsertAsync(importReport);
    }

    public virtual async Task UpdateImportReportAsync(UpdateReport importReport)
    {
        if (importReport == null)
            throw new ArgumentNullException(nameof(importReport));

        await _importReportMaprepository.UpdateAsync(importReport);
    }

    public virtual async Task ClearImportReportsAsync()
    {
        await _importReportMaprepository.TruncateAsync(true);
    }
    #endregion
    #region Import column

    public virtual async Task<IList<UpdateColumn>> GetImportColumnsByImportTemplateIdAsync(int importTemplatetId = 0)
    {
        var query = _importColumnMaprepository.Table;
        if (importTemplatetId > 0)
            query = query.Where(cr => cr.ImportTemplateId == importTemplatetId);

        query = query.OrderBy(cr => cr.Id);
        var result = await query.ToListAsync();
        return result;
    }

    public virtual async Task<UpdateColumn> GetImportColumnByIdAsync(int importColumnId)
    {
        if (importColumnId == 0)
            return null;

        return await _importColumnMaprepository.GetByIdAsync(importColumnId);
    }

    public virtual async Task DeleteImportColumnAsync(UpdateColumn importColumn)
    {
        if (importColumn == null)
            throw new ArgumentNullException(nameof(importColumn));

        await _importColumnMaprepository.DeleteAsync(importColumn);
    }

    public virtual async Task InsertImportColumnAsync(UpdateColumn importColumn)
    {
        if (importColumn == null)
            throw new ArgumentNullException(nameof(importColumn));

        await _importColumnMaprepository.InsertAsync(importColumn);
    }

    public virtual async Task UpdateImportColumnAsync(UpdateColumn importColumn)
    {
        if (importColumn == null)
            throw new ArgumentNullException(nameof(importColumn));

        await _importColumnMaprepository.UpdateAsync(importColumn);
    }
    #endregion

    #endregion
}
