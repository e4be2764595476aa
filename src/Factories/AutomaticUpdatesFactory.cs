/*
 * Builds the admin view models for the automatic update plugin: search, list and edit models for
 * update templates, their columns and their run reports. Each list method fetches entities from
 * IAutomaticUpdatesService, maps each one to a model and hands the result to PrepareToGridAsync,
 * shifting the grid's one-based page number to the service's zero-based page index.
 * PrepareUpdateTemplateModelAsync serves both the grid rows, with excludeProperties true, and the
 * edit page, where it also fills every selector, the FTP and schedule settings parsed from the
 * template's XML, and the names of backup files. Calls share no state beyond the injected services
 * and the debug flag fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Feed.AutomaticUpdates.Core;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;
using MelveVo.Plugin.Feed.AutomaticUpdates.Models;
using MelveVo.Plugin.Feed.AutomaticUpdates.Services;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Services;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Factories
{
    /// <summary>
    /// Represents the import manager model factory implementation
    /// </summary>
    public class AutomaticUpdatesFactory : IAutomaticUpdatesFactory
    {
        #region Fields

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly LinkGenerator _linkGenerator;
        private readonly IBaseAdminModelFactory _baseAdminModelFactory;
        private readonly IAutomaticUpdatesService _automaticUpdatesService;
        private readonly IEmailAccountService _emailAccountService;
        private readonly ILocalizationService _localizationService;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IImportManagerAttributeParser _importManagerAttributeParser;
        private readonly IAutomaticUpdatesThread _automaticUpdatesThread;
        private readonly IStoreContext _storeContext;

        //AutomaticUpdates specific
        private bool _showDebugInfo;
        private readonly ZENDATRALogger _zendatraLogger;

        #endregion

        #region Ctor

        /// <summary>
        /// Most dependencies arrive by injection, but the attribute parser and the update thread
        /// are resolved from EngineContext inside the body, so both must be registered before this
        /// factory is first created.
        /// </summary>
        public AutomaticUpdatesFactory(IHttpContextAccessor httpContextAccessor,
            LinkGenerator linkGenerator,
            IBaseAdminModelFactory baseAdminModelFactory,
            IAutomaticUpdatesService automaticUpdatesService,
            IEmailAccountService emailAccountService,
            ILocalizationService localizationService,
            IDateTimeHelper dateTimeHelper,
            IStoreContext storeContext,
            AutomaticUpdatesSettings pluginSettings,
            ZENDATRALogger zendatraLogger)
        {
            this._httpContextAccessor = httpContextAccessor;
            this._linkGenerator = linkGenerator;
            this._baseAdminModelFactory = baseAdminModelFactory;
            this._automaticUpdatesService = automaticUpdatesService;
            this._emailAccountService = emailAccountService;
            this._localizationService = localizationService;
            this._dateTimeHelper = dateTimeHelper;
            this._importManagerAttributeParser = EngineContext.Current.Resolve<IImportManagerAttributeParser>();
            this._automaticUpdatesThread = EngineContext.Current.Resolve<IAutomaticUpdatesThread>();
            this._storeContext = storeContext;

            //AutomaticUpdates specific
            this._showDebugInfo = pluginSettings.showDebugInfo;
            this._zendatraLogger = zendatraLogger;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Writes the message to the plugin logger only when debug info was enabled at
        /// construction; otherwise it returns without logging.
        /// </summary>
        private async Task PutLogAsync(string message)
        {
            if (_showDebugInfo)
            {
                await _zendatraLogger.LogMessageAsync(message);
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Binds the nested grid search model on the template edit page to the template's id and
        /// applies the default grid page size; both arguments are required.
        /// </summary>
        private void PrepareUpdateTemplateSearchModel(UpdateTemplateSearchModel updateTemplateSearchModel, UpdateTemplate updateTemplate)
        {
            if (updateTemplateSearchModel is null)
                throw new ArgumentNullException(nameof(updateTemplateSearchModel));

            if (updateTemplate == null)
                throw new ArgumentNullException(nameof(updateTemplate));

            updateTemplateSearchModel.ImportTemplateId = updateTemplate.Id;
            updateTemplateSearchModel.SetGridPageSize();
        }

        /// <summary>
        /// Prepare import template search model
        /// </summary>
        /// <param name="searchModel">Import product template search model</param>
        /// <returns>Import product template search model</returns>
        public virtual async Task<UpdateTemplateSearchModel> PrepareUpdateTemplateSearchModelAsync(UpdateTemplateSearchModel searchModel)
        {
            if (searchModel is null)
                throw new ArgumentNullException(nameof(searchModel));

            searchModel.SetGridPageSize();

            //"Not selected" item
            searchModel.AvailableImportFileTypes.Add(new SelectListItem { Text = await _localizationService.GetResourceAsync("updatetemplate.list.fields.importfiletype.select"), Value = "0" });
            //import file types
            foreach (ImportFileType typeTag in Enum.GetValues(typeof(ImportFileType)))
                searchModel.AvailableImportFileTypes.Add(new SelectListItem { Text = await _localizationService.GetLocalizedEnumAsync(typeTag), Value = ((int)typeTag).ToString() });

            return searchModel;
        }

        /// <summary>
        /// Prepare paged import template list model
        /// </summary>
        /// <param name="searchModel">Import product template search model</param>
        /// <returns>Pimport product template list model</returns>
        public virtual async Task<UpdateTemplateListModel> PrepareUpdateTemplateListModelAsync(UpdateTemplateSearchModel searchModel)
        {
            if (searchModel is null)
                throw new ArgumentNullException(nameof(searchModel));

            // Page is one-based in the grid but the service expects a zero-based index, so page 1
            // becomes index 0.
            var importTemplates = await _automaticUpdatesService
                .GetAllImportTemplatesAsync(importFileTypeId: searchModel.ImportFileTypeId, pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);
            //prepare grid model
            return await new UpdateTemplateListModel().PrepareToGridAsync(searchModel, importTemplates, () =>
            {
                return importTemplates.SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    var updateTemplateModel = x.ToModel<UpdateTemplateModel>();

                    // We do not need to display settings
                    updateTemplateModel.FTPSettingsXML = null;

                    // Prepare any aditional values
                    await PrepareUpdateTemplateModelAsync(updateTemplateModel, x, true);
                    return updateTemplateModel;
                });
            });
        }

        /// <summary>
        /// Prepare import template model
        /// </summary>
        /// <param name="model">Import product template model</param>
        /// <param name="excludeProperties">Whether to exclude populating of some properties of model</param>
        /// <returns>Import product template model</returns>
        public virtual async Task<UpdateTemplateModel> PrepareUpdateTemplateModelAsync(UpdateTemplateModel model,
            UpdateTemplate importTemplate, bool excludeProperties)
        {
            if (model is null)
                throw new ArgumentNullException(nameof(model));

            // A null template means a new, unsaved template; only the block under
            // !excludeProperties then runs, with empty defaults.
            if (importTemplate != null)
            {
                // While a run is in progress the row shows only a spinner, with no start link and
                // no last report; FullMessage stays empty.
                model.IsRunning = _automaticUpdatesThread.IsRunning(importTemplate);

                model.FullMessage = "";
                if (model.IsRunning)
                {
                    model.GenerateHTML = $"<img title=\"{await _localizationService.GetResourceAsync("updatetemplate.fields.isrunning")}\" src=\"images/ajax-loader.gif\" style=\"vertical-align: middle;\">";
                }
                else
                {
                    // Builds the path to the Start action of the AutomaticUpdates controller with
                    // the template id and fake set to false, which the generate icon links to.
                    var importUrl = _linkGenerator.GetPathByAction(_httpContextAccessor.HttpContext, "Start", "AutomaticUpdates", new { area = "All", Id = importTemplate.Id, fake = false });

                    model.GenerateHTML = $"<a style=\"vertical-align: middle;\" href=\"{importUrl}\"><img title=\"{await _localizationService.GetResourceAsync("updatetemplate.fields.generate")}\" src=\"Plugins/MelveVo.Plugin.Feed.AutomaticUpdates/images/apply.png\"></a>";

                    // Last generation results preparation
                    var lastReport = (await _automaticUpdatesService.GetAllImportReportsAsync(importTemplateId: importTemplate.Id, pageSize: 1)).LastOrDefault();
                    // The stored report text is passed through ReportHtmlHelper.Sanitize before it
                    // is shown in the page.
                    if (lastReport != null) model.FullMessage = ReportHtmlHelper.Sanitize(lastReport.FullMessage);
                }

                // Import file type preparation
                model.ImportFileType = await _localizationService.GetLocalizedEnumAsync(importTemplate.ImportFileType);

                // Copying import template preparation
                model.CopyImportTemplate.Id = importTemplate.Id;
                // The localized resource is a format string whose {0} receives the template name,
                // giving the suggested name for a copy.
                model.CopyImportTemplate.Name = string.Format(await _localizationService.GetResourceAsync("updatetemplate.copy.name"), importTemplate.Name);
            }

            // Everything below is needed only for the edit page, so the grid path skips it.
            if (!excludeProperties)
            {
                if (importTemplate != null)
                {
                    // Search model of the template's grids
                    PrepareUpdateTemplateSearchModel(model.UpdateTemplateSearchModel, importTemplate);
                }

                // FTP settings for import template
                string ftpProtocolStr = string.Empty;
                string ftpHostNameStr = string.Empty;
                string ftpPortStr = string.Empty;
                string ftpUserNameStr = string.Empty;
                bool ftpPassiveModeBool = false;

                if (importTemplate != null)
                {
                    // The password out value is discarded and Password is set to an empty string
                    // below, so the stored password never reaches the form.
                    _importManagerAttributeParser.GetFTPSettings(
                        importTemplate.FTPSettingsXML,
                        out ftpProtocolStr,
                        out ftpHostNameStr,
                        out ftpPortStr,
                        out ftpUserNameStr,
                        out _,
                        out ftpPassiveModeBool);
                }

                model.FTPSettings.Protocol = ftpProtocolStr;
                model.FTPSettings.HostName = ftpHostNameStr;
                model.FTPSettings.Port = ftpPortStr;
                model.FTPSettings.UserName = ftpUserNameStr;
                model.FTPSettings.Password = "";
                model.FTPSettings.PassiveMode = ftpPassiveModeBool;
                // A new template gets an empty fingerprint; otherwise it is read from the same
                // settings XML as the other FTP values.
                model.FTPSettings.ServerFingerprint = importTemplate != null ? _importManagerAttributeParser.GetFTPServerFingerprint(importTemplate.FTPSettingsXML) : "";

                // Setting the FTP protocol combobox
                model.FTPSettings.ProtocolValues.Add(new SelectListItem(FtpConstants.None, FtpConstants.None) { Selected = FtpConstants.None == model.FTPSettings.Protocol });
                model.FTPSettings.ProtocolValues.Add(new SelectListItem(FtpConstants.Sftp, FtpConstants.Sftp) { Selected = FtpConstants.Sftp == model.FTPSettings.Protocol });
                model.FTPSettings.ProtocolValues.Add(new SelectListItem(FtpConstants.Ftp, FtpConstants.Ftp) { Selected = FtpConstants.Ftp == model.FTPSettings.Protocol });

                // Schedule settings for import template
                var atDaysOfWeek = new List<string>();
                var atTimesOfDay = new List<string>();

                if (importTemplate != null)
                {
                    _importManagerAttributeParser.GetSheduleSettings(
                        importTemplate.SheduleSettingsXML,
                        out atDaysOfWeek,
                        out atTimesOfDay);
                }

                // We are looking for the day of the week that matches the selector
                foreach (var dayweek in model.SheduleSettings.DayWeeks)
                {
                    if (atDaysOfWeek.Any(p => p == dayweek.Value))
                        dayweek.Selected = true;
                }

                // We are looking for the times of day that match the selector
                foreach (var time in model.SheduleSettings.Times)
                {
                    // Times follow the same rule, matched by exact string equality with the values
                    // parsed from the schedule XML.
                    if (atTimesOfDay.Any(p => p == time.Value))
                        time.Selected = true;
                }

                // Encoding for the import file
                model.AvailableEncodings = (await ((EncodingAdjustment)model.EncodingId).ToSelectListAsync()).ToList();

                // Email account selector
                model.AvailableEmailAccounts.Add(new SelectListItem
                {
                    Text = await _localizationService.GetResourceAsync("updatetemplate.fields.emailaccount.select"),
                    Value = "0",
                    Selected = model.EmailAccountId == 0
                });
                // Each email account becomes an item keyed by its id, selected when it matches the
                // template's EmailAccountId.
                foreach (var ea in await _emailAccountService.GetAllEmailAccountsAsync())
                {
                    model.AvailableEmailAccounts.Add(new SelectListItem
                    {
                        Text = ea.Email,
                        Value = ea.Id.ToString(),
                        Selected = ea.Id == model.EmailAccountId
                    });
                }

                // import file types
                foreach (ImportFileType item in Enum.GetValues(typeof(ImportFileType)))
                {
                    // The item whose integer matches ImportFileTypeId is selected.
                    model.AvailableImportFileTypes.Add(new SelectListItem
                    {
                        Text = await _localizationService.GetLocalizedEnumAsync(item),
                        Value = ((int)item).ToString(),
                        Selected = (int)item == model.ImportFileTypeId
                    });
                }

                // We prepare for deleting a extended product data: SKU, GTIN, barcodes codes from all manufacturers
                foreach (ProductKey item in Enum.GetValues(typeof(ProductKey)))
                {
                    // The item whose integer matches ProductKeyId is selected.
                    model.AvailableProductKeys.Add(new SelectListItem
                    {
                        Text = await _localizationService.GetLocalizedEnumAsync(item),
                        Value = ((int)item).ToString(),
                        Selected = (int)item == model.ProductKeyId
                    });
                }

                // Tabels for possible column destinations
                foreach (ProductColumnDestination item in Enum.GetValues(typeof(ProductColumnDestination)))
                {
                    // No item is preselected here, because one template can map many columns, each
                    // with its own destination.
                    model.AvailableColumnDestinations.Add(new SelectListItem
                    {
                        Text = await _localizationService.GetLocalizedEnumAsync(item),
                        Value = ((int)item).ToString()
                    });
                }

                // Warehouse selector
                await _baseAdminModelFactory.PrepareWarehousesAsync(model.AvailableWarehouses, true, await _localizationService.GetResourceAsync("updatetemplate.fields.warehouse.cleanup"));

                // Manufacturers and vendors are filled by the shared admin factory with its
                // default options.
                await _baseAdminModelFactory.PrepareManufacturersAsync(model.AvailableManufacturers);
                await _baseAdminModelFactory.PrepareVendorsAsync(model.AvailableVendors);

                // Decimal delimiters, etc. to remap the import file
                foreach (DecimalDelimiter item in Enum.GetValues(typeof(DecimalDelimiter)))
                {
                    // The item whose integer matches DecimalDelimiterId is selected.
                    model.AvailableDecimalDelimiters.Add(new SelectListItem
                    {
                        Text = await _localizationService.GetLocalizedEnumAsync(item),
                        Value = ((int)item).ToString(),
                        Selected = (int)item == model.DecimalDelimiterId
                    });
                }

                // File source types
                foreach (FileSource item in Enum.GetValues(typeof(FileSource)))
                {
                    // The item whose integer matches FileSourceId is selected.
                    model.AvailableFileSources.Add(new SelectListItem
                    {
                        Text = await _localizationService.GetLocalizedEnumAsync(item),
                        Value = ((int)item).ToString(),
                        Selected = (int)item == model.FileSourceId
                    });
                }

                // File backup
                if (importTemplate != null && importTemplate.EnableBackUp && !string.IsNullOrWhiteSpace(importTemplate.BackupFolder))
                {
                    try
                    {
                        var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
                        var folder = importTemplate.BackupFolder;
                        // A relative folder is mapped against the application root by the file
                        // provider, while an absolute path is used as it is.
                        if (!Path.IsPathRooted(folder))
                            folder = fileProvider.MapPath(folder);
                        if (fileProvider.DirectoryExists(folder))
                        {
                            // The pattern Import_{id}_* ties files to this template: for id 7 it
                            // matches Import_7_anything but not Import_70_anything, because the
                            // underscore must follow the id.
                            var files = fileProvider.GetFiles(folder, $"Import_{importTemplate.Id}_*", true);
                            foreach (var f in files)
                                model.BackupFiles.Add(fileProvider.GetFileName(f));
                        }
                    }
                    catch { /* ignore directory listing errors */ }
                }
                
            }
            // The same model instance passed in is returned after being filled.
            return model;
        }

        /// <summary>
        /// Prepare paged import log list model
        /// </summary>
        /// <param name="searchModel">Import log search model</param>
        /// <returns>Import log list model</returns>
        public virtual async Task<UpdateReportListModel> PrepareUpdateReportListModelAsync(UpdateReportSearchModel searchModel)
        {
            if (searchModel is null)
                throw new ArgumentNullException(nameof(searchModel));

            // Reports are filtered to one template and fetched one page at a time, with the page
            // index shifted to zero-based.
            var importReports = await _automaticUpdatesService.GetAllImportReportsAsync(
                importTemplateId: searchModel.ImportTemplateId,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize);

            // Prepare list model
            return await new UpdateReportListModel().PrepareToGridAsync(searchModel, importReports, () =>
            {
                return importReports.SelectAwait(async x =>
                {
                    // Fill in model values from the entity
                    var model = x.ToModel<UpdateReportModel>();
                    // The message is sanitized and the UTC creation time is converted to the
                    // current user's time zone for display.
                    model.FullMessage = ReportHtmlHelper.Sanitize(x.FullMessage);
                    model.CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(x.CreatedOnUtc, DateTimeKind.Utc);
                    model.ReportLevel = await _localizationService.GetLocalizedEnumAsync(x.ReportLevel);
                    
                    return model;
                });
            });
        }

        /// <summary>
        /// Prepare paged import column list model
        /// </summary>
        /// <param name="searchModel">Import column search model</param>
        /// <returns>Import column list model</returns>
        public virtual async Task<UpdateColumnListModel> PrepareUpdateColumnListModelAsync(UpdateColumnSearchModel searchModel)
        {
            if (searchModel is null)
                throw new ArgumentNullException(nameof(searchModel));

            // Load the full mapping without pagination
            await _automaticUpdatesService.GetImportTemplateByIdAsync(searchModel.ImportTemplateId);
            // All columns of the template are loaded at once, and paging is then done in memory by
            // ToPagedList using the search model's page and size.
            var importColumns = await _automaticUpdatesService.GetImportColumnsByImportTemplateIdAsync(searchModel.ImportTemplateId);

            // Slice the list into a page
            var importColumnsPaged = importColumns.ToPagedList(searchModel);

            // Prepare list model
            return await new UpdateColumnListModel().PrepareToGridAsync(searchModel, importColumnsPaged, () =>
            {
                return importColumnsPaged.SelectAwait(async x =>
                {
                    // Fill in model values from the entity
                    var model = x.ToModel<UpdateColumnModel>();
                    // The stored destination id is cast to ProductColumnDestination so its
                    // localized name can be shown.
                    model.ColumnDestination = await _localizationService.GetLocalizedEnumAsync((ProductColumnDestination)x.ColumnDestinationId);
                    return model;
                });
            });
        }
        /// <summary>
        /// Prepare import log search model
        /// </summary>
        /// <param name="searchModel">Import log search model</param>
        /// <returns>Import log search model</returns>
        public virtual async Task<ReportSearchModel> PrepareReportSearchModelAsync(ReportSearchModel searchModel)
        {
            if (searchModel is null)
                throw new ArgumentNullException(nameof(searchModel));

            searchModel.SetGridPageSize();

            //"Not selected" item
            searchModel.AvailableReportLevels.Add(new SelectListItem { Text = await _localizationService.GetResourceAsync("updatereport.list.fields.reportlevel.select"), Value = "0" });
            //report levels
            foreach (ReportLevel typeTag in Enum.GetValues(typeof(ReportLevel)))
                searchModel.AvailableReportLevels.Add(new SelectListItem { Text = await _localizationService.GetLocalizedEnumAsync(typeTag), Value = ((int)typeTag).ToString() });

            return searchModel;
        }

        /// <summary>
        /// Builds the report list across templates, filtered by an optional date range and report
        /// level, with the template name resolved for each row.
        /// </summary>
        public virtual async Task<ReportListModel> PrepareReportListModelAsync(ReportSearchModel searchModel)
        {
            if (searchModel is null)
                throw new ArgumentNullException(nameof(searchModel));

            //get parameters to filter import reports
            var createdOnFromValue = searchModel.CreatedOnFrom == null ? null
                : (DateTime?)_dateTimeHelper.ConvertToUtcTime(searchModel.CreatedOnFrom.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync());

            // One day is added after conversion so the chosen end date is included in full: a "to"
            // date of day N becomes the start of day N+1 in UTC, so reports from any time on day N
            // still match.
            var createdOnToValue = searchModel.CreatedOnTo == null ? null
                : (DateTime?)_dateTimeHelper.ConvertToUtcTime(searchModel.CreatedOnTo.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()).AddDays(1);

            // A level id of 0 or less becomes null, so the service gets no level filter; a
            // positive id is cast to ReportLevel.
            ReportLevel? reportLevel = searchModel.ReportLevelId > 0 ? (ReportLevel?)searchModel.ReportLevelId : null;

            //get import reports
            var importReports = await _automaticUpdatesService.GetAllImportReportsAsync(
                createdOnFromValue, 
                createdOnToValue, 
                reportLevel, 
                importTemplateId: 0,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize);

            //prepare list model
            return await new ReportListModel().PrepareToGridAsync(searchModel, importReports, () =>
            {
                return importReports.SelectAwait(async x =>
                {
                    // The template is looked up once per report row; if it no longer exists, the
                    // ImportTemplate name below is null.
                    var importTemplate = await _automaticUpdatesService.GetImportTemplateByIdAsync(x.ImportTemplateId);

                    //fill in model values from the entity
                    var model = new UpdateReportModel
                    {
                        Id = x.Id,
                        ImportTemplateId = x.ImportTemplateId,
                        ImportTemplate = importTemplate?.Name,
                        ReportLevel = await _localizationService.GetLocalizedEnumAsync(x.ReportLevel),
                        FullMessage = ReportHtmlHelper.Sanitize(x.FullMessage),
                        CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(x.CreatedOnUtc, DateTimeKind.Utc)
                    };

                    // The row model is built by hand instead of by ToModel, so only the listed
                    // fields are set.
                    return model;
                });
            });
        }
        #endregion
    }
}
