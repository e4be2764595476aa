/*
 * Admin MVC controller for update templates, which are import feeds. It handles template create,
 * edit, copy and delete, the per-template column mappings, manual and trial runs, backup
 * downloads, and the report and log grids. Page actions render Razor views from the plugin folder
 * and show a licence message. Grid actions return JSON from the factory's list models. Writes go
 * through the automatic updates service. FTP and schedule form values are not stored as plain
 * columns: MapFTPSettings turns them into XML strings on the entity through the attribute parser,
 * and both Create and Edit must call it before saving.
 */
using Mapster;
using MelveVo.Plugin.Feed.AutomaticUpdates.Controllers;
using MelveVo.Plugin.Feed.AutomaticUpdates.Core;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Factories;
using MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;
using MelveVo.Plugin.Feed.AutomaticUpdates.Models;
using MelveVo.Plugin.Feed.AutomaticUpdates.Services;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Controllers;

/// <summary>
/// Represents the automatic updates controller
/// </summary>
public class AutomaticUpdatesController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// Plugin settings; the constructor reads only the debug flag from them.
    /// </summary>
    private readonly AutomaticUpdatesSettings _pluginSettings;

    private readonly IAutomaticUpdatesFactory _automaticUpdatesFactory;
    private readonly IAutomaticUpdatesService _automaticUpdatesService;

    /// <summary>
    /// Resolved from the engine container when the controller is built, not passed to the
    /// constructor, so tests must register it there.
    /// </summary>
    private readonly IImportManagerAttributeParser _attributeParser = EngineContext.Current.Resolve<IImportManagerAttributeParser>();
    /// <summary>
    /// Runner for imports, also resolved from the engine container. StartImport asks it whether a
    /// template is already running before starting another run.
    /// </summary>
    private readonly IAutomaticUpdatesThread _automaticUpdatesThread = EngineContext.Current.Resolve<IAutomaticUpdatesThread>();

    private readonly INotificationService _notificationService;
    private readonly ILocalizationService _localizationService;
    private readonly ICustomerActivityService _customerActivityService;

    private readonly TestDataPlugin _testDataPlugin;

    /// <summary>
    /// Copied once from the settings in the constructor, so a settings change takes effect only on
    /// the next request's controller.
    /// </summary>
    private bool _showDebugInfo = false;

    private readonly ZENDATRALogger _zendatraLogger;

    #endregion

    #region Contructor

    public AutomaticUpdatesController(AutomaticUpdatesSettings pluginSettings,
        IAutomaticUpdatesFactory automaticUpdatesFactory,
        IAutomaticUpdatesService automaticUpdatesService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        ICustomerActivityService customerActivityService,
        TestDataPlugin testDataPlugin,
        ZENDATRALogger zendatraLogger)
    {
        _pluginSettings = pluginSettings;

        _automaticUpdatesFactory = automaticUpdatesFactory;
        _automaticUpdatesService = automaticUpdatesService;

        _localizationService = localizationService;
        _notificationService = notificationService;
        _customerActivityService = customerActivityService;

        _testDataPlugin = testDataPlugin;

        // Taken from settings here so LogMessageAsync and StartImport can check the flag without
        // reading settings again.
        _showDebugInfo = _pluginSettings.showDebugInfo;

        _zendatraLogger = zendatraLogger;

    }

    #endregion

    /// <summary>
    /// Writes to the plugin logger only when debug info is on; otherwise the message is dropped.
    /// </summary>
    async private Task LogMessageAsync(string message)
    {
        if (_showDebugInfo)
        {
            await _zendatraLogger.LogMessageAsync(message);
        }
    }

    /// <summary>
    /// Thin wrappers over the notification service, so actions can show messages that appear on the
    /// next rendered page.
    /// </summary>
    private void ErrorNotification(string message, bool encode = true)
    {
        _notificationService.ErrorNotification(message, encode);
    }
    private void SuccessNotification(string message, bool encode = true)
    {
        _notificationService.SuccessNotification(message, encode);
    }

    /// <summary>
    /// Asks the test data plugin for a licence message and shows it as an error only when it is
    /// non-empty. Only page actions call it, never the JSON grid actions.
    /// </summary>
    async private Task CheckLicenceAndShowMessageAsync()
    {
        var message = await _testDataPlugin.GetMessageAboutLicenceAsync();

        if (!string.IsNullOrEmpty(message))
        {
            ErrorNotification(message);
        }
    }

    /// <summary>
    /// Builds the FTPSettingsXML and SheduleSettingsXML strings from the posted model and raw form.
    /// existingXml is the template's FTP XML from before the edit; Create passes null.
    /// </summary>
    private void MapFTPSettings(UpdateTemplate importTemplate, UpdateTemplateModel model, IFormCollection form, string existingXml = null)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));
        if (importTemplate == null)
            throw new ArgumentNullException(nameof(importTemplate));

        // A blank password field means keep the current one. The old password is read back from
        // existingXml, so an edit form that leaves the password empty does not wipe it.
        var password = model.FTPSettings.Password;

        if (string.IsNullOrEmpty(password))
        {
            _attributeParser.GetFTPSettings(existingXml, out _, out _, out _, out _, out password, out _);
        }

        importTemplate.FTPSettingsXML = _attributeParser.AddFTPSettings(importTemplate.FTPSettingsXML,
            model.FTPSettings.Protocol,
            model.FTPSettings.HostName,
            model.FTPSettings.Port,
            model.FTPSettings.UserName,
            password,
            model.FTPSettings.PassiveMode);

        // The fingerprint is set in a separate step on the XML just built, after the connection
        // fields.
        importTemplate.FTPSettingsXML = _attributeParser.SetFTPServerFingerprint(importTemplate.FTPSettingsXML, model.FTPSettings.ServerFingerprint);

        // Hours and DayOfWeek come from the raw form because they can hold several values.
        // StringValues.ToString joins them with commas, so Hours=["8","14"] becomes "8,14" and
        // then ["8","14"]. Empty and whitespace-only parts are dropped.
        var hours = new List<string>();
        var hourValues = form["Hours"];
        if (!StringValues.IsNullOrEmpty(hourValues))
        {
            foreach (var item in hourValues.ToString().Split(new char[] { ','}, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.IsNullOrWhiteSpace(item))
                {
                    hours.Add(item);
                }
            }
        }

        // Days of week are parsed the same way as hours; no selection gives an empty list.
        var daysOfWeek = new List<string>();
        var dayOfWeekValues = form["DayOfWeek"];
        if (!StringValues.IsNullOrEmpty(dayOfWeekValues))
        {
            foreach (var item in dayOfWeekValues.ToString().Split(new char[] { ','}, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.IsNullOrWhiteSpace(item))
                {
                    daysOfWeek.Add(item);
                }
            }
        }

        // The schedule XML is built from the template's current schedule XML plus the parsed days
        // and hours.
        importTemplate.SheduleSettingsXML = _attributeParser.AddSheduleSettings(importTemplate.SheduleSettingsXML, daysOfWeek, hours);

    }

    /// <summary>
    /// Maps a view name to the plugin's view file. For example, "Report/List" becomes
    /// "~/Plugins/MelveVo.Feed.AutomaticUpdates/Views/Report/List.cshtml".
    /// </summary>
    private string GetViewPath(string viewName)
    {
        return "~/Plugins/MelveVo.Feed.AutomaticUpdates/Views/" + viewName + ".cshtml";
    }

    #region Methods

    /// <summary>
    /// Renders the template list page with an empty search model; the grid then loads its rows from
    /// the POST overload.
    /// </summary>
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> List()
    {
        //prepare model
        var model = await _automaticUpdatesFactory.PrepareUpdateTemplateSearchModelAsync(new UpdateTemplateSearchModel());
        await CheckLicenceAndShowMessageAsync();
        return View(GetViewPath("List"), model);
    }

    /// <summary>
    /// Grid data source: the factory turns the search model, including paging, into a list model
    /// returned as JSON.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> List(UpdateTemplateSearchModel searchModel)
    {
        //prepare model
        var model = await _automaticUpdatesFactory.PrepareUpdateTemplateListModelAsync(searchModel);
        return Json(model);
    }

    /// <summary>
    /// Shows the Edit view for a new template. A null entity tells the factory there is nothing
    /// stored to load.
    /// </summary>
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> Create()
    {
        //prepare model
        var model = await _automaticUpdatesFactory.PrepareUpdateTemplateModelAsync(new UpdateTemplateModel(), null);
        await CheckLicenceAndShowMessageAsync();
        return View(GetViewPath("Edit"), model);
    }

    /// <summary>
    /// continueEditing is true when the "save-continue" button submitted the form. It decides
    /// whether the user goes to the new template's Edit page or back to the list.
    /// </summary>
    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> Create(UpdateTemplateModel model, bool continueEditing, IFormCollection form)
    {
        if (ModelState.IsValid)
        {
            // The FTP and schedule XML are not part of the mapped model, so MapFTPSettings fills
            // them before the insert.
            var importTemplate = model.ToEntity<UpdateTemplate>();

            MapFTPSettings(importTemplate, model, form);

            await _automaticUpdatesService.InsertImportTemplateAsync(importTemplate);

            //activity log
            await _customerActivityService.InsertActivityAsync("AddNewImportTemplate", string.Format(await _localizationService.GetResourceAsync("ActivityLog.AddedNewImportTemplate"), importTemplate.Name), importTemplate);

            var message = await _localizationService.GetResourceAsync("Admin.Configuration.Fox.Import.Template.Added");

            SuccessNotification(message);

            // After the insert, importTemplate.Id holds the new key, which the Edit redirect
            // needs.
            return  continueEditing ? RedirectToAction("Edit", new
            {
                id = importTemplate.Id
            }) : RedirectToAction("List");
        }

        // On validation failure the posted values are kept (excludeProperties false) and the form
        // is shown again.
        model = await _automaticUpdatesFactory.PrepareUpdateTemplateModelAsync(model, null, excludeProperties: false);
        return View(GetViewPath("Edit"), model);
    }

    /// <summary>
    /// Loads a stored template into the Edit form; an unknown id goes back to the list.
    /// </summary>
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> Edit(int id)
    {
        //try to get a import template with the specified id
        var importTemplate = await _automaticUpdatesService.GetImportTemplateByIdAsync(id);
        if (importTemplate == null)
        {
            return  RedirectToAction("List");
        }

        var model = importTemplate.ToModel<UpdateTemplateModel>();
        //prepare model

        model = await _automaticUpdatesFactory.PrepareUpdateTemplateModelAsync(model, importTemplate, excludeProperties: false);
        await CheckLicenceAndShowMessageAsync();
        return View(GetViewPath("Edit"), model);
    }

    /// <summary>
    /// Handles only the save buttons. The other Edit submit buttons are sent to CheckFTPConnection,
    /// ReadColumnNames and the import starters by their FormValueRequired values.
    /// </summary>
    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    [FormValueRequired("save", "save-continue")]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> Edit(UpdateTemplateModel model, bool continueEditing, IFormCollection form)
    {
        //try to get a import template with the specified id
        var importTemplate = await _automaticUpdatesService.GetImportTemplateByIdAsync(model.Id);
        if (importTemplate == null)
        {
            return  RedirectToAction("List");
        }

        if (ModelState.IsValid)
        {
            // The stored FTP XML is taken before the model is mapped onto the entity, so
            // MapFTPSettings can recover the saved password when the field was left blank.
            var oldFTPSettings = importTemplate.FTPSettingsXML;

            // Maps the posted values onto the loaded entity in place rather than making a new one,
            // so fields the model lacks keep their stored values.
            importTemplate = model.ToEntity(importTemplate);

            MapFTPSettings(importTemplate, model, form, oldFTPSettings);

            await _automaticUpdatesService.UpdateImportTemplateAsync(importTemplate);

            //activity log
            await _customerActivityService.InsertActivityAsync("EditImportTemplate", string.Format(await _localizationService.GetResourceAsync("ActivityLog.EditedImportTemplate"), importTemplate.Name), importTemplate);

            var message = await _localizationService.GetResourceAsync("Admin.Configuration.Fox.Import.Template.Updated");

            SuccessNotification(message);

            return  continueEditing ? RedirectToAction("Edit", new
            {
                id = importTemplate.Id
            }) : RedirectToAction("List");
        }

        // Validation failed: the form is redisplayed with the posted values and the stored
        // template as context.
        model = await _automaticUpdatesFactory.PrepareUpdateTemplateModelAsync(model, importTemplate, excludeProperties: false);
        //If we got this far, something failed, redisplay form
        return View(GetViewPath("Edit"), model);
    }

    /// <summary>
    /// Deletes the template, then writes the activity log. The log uses the name still held by the
    /// in-memory entity.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> Delete(int id)
    {
        //try to get a import template with the specified id
        var importTemplate = await _automaticUpdatesService.GetImportTemplateByIdAsync(id);
        if (importTemplate == null)
        {
            return  RedirectToAction("List");
        }

        await _automaticUpdatesService.DeleteImportTemplateAsync(importTemplate);

        //activity log
        await _customerActivityService.InsertActivityAsync("DeleteImportTemplate", string.Format(await _localizationService.GetResourceAsync("ActivityLog.DeletedImportTemplate"), importTemplate.Name), importTemplate);

        var message = await _localizationService.GetResourceAsync("Admin.Configuration.Fox.Import.Template.Deleted");

        SuccessNotification(message);

        return  RedirectToAction("List");
    }

    /// <summary>
    /// Runs when the "checkftpconnection" button submits the Edit form. It tests the FTP settings
    /// stored on the saved template, not the values just posted, so unsaved changes are not tested.
    /// </summary>
    [HttpPost]
    [ActionName("Edit")]
    [FormValueRequired("checkftpconnection")]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> CheckFTPConnection(UpdateTemplateModel model)
    {
        //try to get a import template with the specified id
        var importTemplate = await _automaticUpdatesService.GetImportTemplateByIdAsync(model.Id);
        if (importTemplate == null)
        {
            return  RedirectToAction("List");
        }

        try
        {
            // Success and fail texts come from localized resources and are shown without HTML
            // encoding. An exception's message is shown encoded instead.
            if (await FTPHelper.CheckConnectionAsync(importTemplate))
            {
                var message = await _localizationService.GetResourceAsync("Admin.Configuration.Fox.Import.Template.CheckFTPConnection.Success");
                SuccessNotification(message, false);
            }
            else
            {
                var message = await _localizationService.GetResourceAsync("Admin.Configuration.Fox.Import.Template.CheckFTPConnection.Fail");
                ErrorNotification(message, false);
            }
        }
        catch (Exception ex)
        {
            ErrorNotification(ex.Message);
        }

        // Drops the ModelState entry for the key "Password" so the redisplayed form takes that
        // value from the prepared model.
        ModelState.Remove(nameof(model.FTPSettings.Password));

        model = await _automaticUpdatesFactory.PrepareUpdateTemplateModelAsync(model, importTemplate, excludeProperties: false);
        return View(GetViewPath("Edit"), model);
    }

    /// <summary>
    /// Runs when the "readcolumnnames" button submits the Edit form. It shows the upload page for a
    /// sample file, whose header is read by the POST overload below.
    /// </summary>
    [HttpPost]
    [ActionName("Edit")]
    [FormValueRequired("readcolumnnames")]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> ReadColumnNames(UpdateTemplateModel model)
    {
        //try to get a import template with the specified id
        var importTemplate = await _automaticUpdatesService.GetImportTemplateByIdAsync(model.Id);
        if (importTemplate == null)
        {
            return  RedirectToAction("List");
        }

        //prepare model
        model = await _automaticUpdatesFactory.PrepareUpdateTemplateModelAsync(model, importTemplate, excludeProperties: false);

        return View(GetViewPath("UpdateTemplate/ReadColumnNames"), model);
    }

    /// <summary>
    /// Replaces the template's column list with the fields of the uploaded file's first row, split
    /// with the template's delimiter and enclosure.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> ReadColumnNames(int id, IFormCollection form)
    {
        //try to get a import template with the specified id
        var importTemplate = await _automaticUpdatesService.GetImportTemplateByIdAsync(id);

        if (importTemplate == null)
        {
            return  RedirectToAction("List");
        }

        // Only the first uploaded file is used; a missing or zero-length file shows the fail
        // message and changes nothing.
        var file = Request.Form.Files.FirstOrDefault();

        if (file != null && file.Length > 0)
        {
            using (var reader = new CsvFileReader(file.OpenReadStream(), importTemplate.ColumnDelimiter, importTemplate.FieldEnclosure))
            {
                var firstRow = new CsvRow();
                // The loop body runs at most once because of the break, so only the first row is
                // read. Old columns are deleted only after a row was actually read; a file with no
                // rows keeps them but still reports success.
                while (await reader.ReadRowAsync(firstRow))
                {
                    foreach (var item in await _automaticUpdatesService.GetImportColumnsByImportTemplateIdAsync(importTemplate.Id))
                    {
                        await _automaticUpdatesService.DeleteImportColumnAsync(item);
                    }

                    foreach (var fileColumn in firstRow)
                    {
                        // New columns get only their source name; destination and markup are left
                        // at their defaults to be set in the grid.
                        var importColumn = new UpdateColumn
                        {
                            ImportTemplateId = importTemplate.Id,
                            ColumnSource = fileColumn,
                        };
                        await _automaticUpdatesService.InsertImportColumnAsync(importColumn);
                    }
                    break;
                }
            }

            var message = await _localizationService.GetResourceAsync("Admin.Configuration.Fox.Import.Template.FileShema.ReadColumnNames.Success");
            SuccessNotification(message);
        }
        else
        {
            var message = await _localizationService.GetResourceAsync("Admin.Configuration.Fox.Import.Template.FileShema.ReadColumnNames.Fail");
            ErrorNotification(message);
        }

        return RedirectToAction("Edit", new { id = importTemplate.Id });
    }

    /// <summary>
    /// Makes a new template from the one with id CopyImportTemplate.Id under the new name, copying
    /// settings, FTP and schedule XML, and every column mapping.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public virtual async Task<IActionResult> CopyFeed(UpdateTemplateModel model)
    {
        var copyModel = model.CopyImportTemplate;
        try
        {
            // If the source id is unknown, originalFeed is null and the property reads below
            // throw. The catch then shows the message and returns to the source's Edit page.
            var originalFeed = await _automaticUpdatesService.GetImportTemplateByIdAsync(copyModel.Id);

            var newFeed = new UpdateTemplate
            {
                ImportFileTypeId = originalFeed.ImportFileTypeId,
                EncodingId = originalFeed.EncodingId,
                Name = copyModel.Name,
                EnableScheduler = originalFeed.EnableScheduler,
                ProductKeyId = originalFeed.ProductKeyId,
                WarehouseId = originalFeed.WarehouseId,
                ManufacturerId = originalFeed.ManufacturerId,
                VendorId = originalFeed.VendorId,
                AdminComment = originalFeed.AdminComment,
                SkipFirstLine = originalFeed.SkipFirstLine,
                RemoveTierPrices = originalFeed.RemoveTierPrices,
                ColumnDelimiter = originalFeed.ColumnDelimiter,
                FieldEnclosure = originalFeed.FieldEnclosure,
                DecimalDelimiterId = originalFeed.DecimalDelimiterId,
                DateTimeFormat = originalFeed.DateTimeFormat,
                DeleteOldFile = originalFeed.DeleteOldFile,
                EnableBackUp = originalFeed.EnableBackUp,
                BackupFolder = originalFeed.BackupFolder,
                FileSourceId = originalFeed.FileSourceId,
                FileFolder = originalFeed.FileFolder,
                FileUrl = originalFeed.FileUrl,
                FileMaskFTP = originalFeed.FileMaskFTP,
                FTPSettingsXML = originalFeed.FTPSettingsXML,
                SheduleSettingsXML = originalFeed.SheduleSettingsXML,
                EmailAccountId = originalFeed.EmailAccountId
            };

            // The insert must come before the columns are copied, because they need newFeed.Id.
            await _automaticUpdatesService.InsertImportTemplateAsync(newFeed);

            var importColumns = await _automaticUpdatesService.GetImportColumnsByImportTemplateIdAsync(originalFeed.Id);
            foreach (var item in importColumns)
            {
                // Each copy keeps the source column's destination, source name and price markup
                // but points to the new template.
                var importColumn = new UpdateColumn
                {
                    ImportTemplateId = newFeed.Id,
                    ColumnDestinationId = item.ColumnDestinationId,
                    ColumnSource = item.ColumnSource,
                    PriceMarkup = item.PriceMarkup
                };
                await _automaticUpdatesService.InsertImportColumnAsync(importColumn);
            }

            var message = await _localizationService.GetResourceAsync("Admin.Configuration.Fox.Copy.Success");
            SuccessNotification(message);
            return RedirectToAction("Edit", new { id = newFeed.Id });
        }
        catch (Exception ex)
        {
            ErrorNotification(ex.Message);
            return RedirectToAction("Edit", new { id = copyModel.Id });
        }
    }

    /// <summary>
    /// Edit-form button that starts a real import; it is the same as StartImport with fake set to
    /// false.
    /// </summary>
    [HttpPost]
    [ActionName("Edit")]
    [FormValueRequired("starttasktemplate")]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> StartTaskImport(int Id, IFormFile importzipfile, IFormFile importfile)
    {
        return await StartImport(Id, false, importzipfile, importfile);
    }

    /// <summary>
    /// Edit-form button that starts a trial import through StartImport with fake set to true; what
    /// a trial run does is up to the thread service.
    /// </summary>
    [HttpPost]
    [ActionName("Edit")]
    [FormValueRequired("starttaskfaketemplate")]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> StartTaskFakeImport(int Id, IFormFile importzipfile, IFormFile importfile)
    {
        return await StartImport(Id, true, importzipfile, importfile);
    }

    /// <summary>
    /// Starts an import unless the template is already running, in which case it just redirects. An
    /// uploaded zip or plain file switches and saves the template's file source first.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> StartImport(int Id, bool fake, IFormFile importzipfile, IFormFile importfile)
    {
        //try to get a import template with the specified id
        var importTemplate = await _automaticUpdatesService.GetImportTemplateByIdAsync(Id);
        if (importTemplate == null)
        {
            return RedirectToAction("List");
        }

        if (!_automaticUpdatesThread.IsRunning(importTemplate))
        {
            // If both files are uploaded, the zip check sets UploadZipFile and then the plain-file
            // check sets UploadFile, so the plain file wins. For example, a template with an FTP
            // source and both uploads ends as UploadFile, saved twice.
            if (importzipfile != null && importzipfile.Length > 0 && (importTemplate.FileSource != FileSource.UploadZipFile))
            {
                importTemplate.FileSource = FileSource.UploadZipFile;
                await _automaticUpdatesService.UpdateImportTemplateAsync(importTemplate);
            }

            if (importfile != null && importfile.Length > 0 && (importTemplate.FileSource != FileSource.UploadFile))
            {
                importTemplate.FileSource = FileSource.UploadFile;
                await _automaticUpdatesService.UpdateImportTemplateAsync(importTemplate);
            }

            // Only upload sources need a file saved here; other sources go straight to the run.
            if (importTemplate.FileSource == FileSource.UploadZipFile || importTemplate.FileSource == FileSource.UploadFile)
            {
                IFormFile file = null;

                if (importTemplate.FileSource == FileSource.UploadZipFile)
                {
                    file = importzipfile;
                }
                else if (importTemplate.FileSource == FileSource.UploadFile)
                {
                    file = importfile;
                }

                // The source is an upload type but the matching file was not sent, for example an
                // UploadFile template with only a zip. Nothing runs.
                if (file == null)
                {
                    if (_showDebugInfo)
                        await LogMessageAsync($"No file to be imported (id={Id}, fake={fake})");

                    return RedirectToAction("List");
                }

                var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
                // Files go to ~/content/files under the plugin's imports directory, named by
                // UploadZipFileHelper for this template.
                var directory = fileProvider.Combine(fileProvider.MapPath("~/content/files"), AutomaticUpdatesDefaults.IMPORTS_DIRECTORY);
                var path = fileProvider.Combine(directory, UploadZipFileHelper.CreateImportFileName(importTemplate));

                try
                {
                    if (!fileProvider.DirectoryExists(directory))
                    {
                        fileProvider.CreateDirectory(directory);
                    }

                    // FileMode.Create replaces any earlier upload stored under the same name.
                    using (var fileStream = new FileStream(path, FileMode.Create))
                    {
                        file.CopyTo(fileStream);
                    }
                }
                catch (Exception ex)
                {
                    ErrorNotification($"Exception: {ex.Message}");

                    return RedirectToAction("List");
                }
            }

            // The run is started only after the upload is on disk. A failed save returns before
            // this line.
            await _automaticUpdatesThread.RunAsync(importTemplate, fake);

            // Waits two seconds after starting the run before redirecting to the list.
            await Task.Delay(2000);
        }

        return RedirectToAction("List");
    }

    /// <summary>
    /// Sends one backup file of the template as a download; any rejected or missing file goes back
    /// to the template's Edit page.
    /// </summary>
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> DownloadBackup(int id, string file)
    {
        //try to get a import template with the specified id
        var importTemplate = await _automaticUpdatesService.GetImportTemplateByIdAsync(id);

        if (importTemplate == null)
        {
            return RedirectToAction("List");
        }

        var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();

        // A relative backup folder is resolved against the app root with MapPath; a rooted one is
        // used as is.
        var folder = importTemplate.BackupFolder;

        if (!string.IsNullOrWhiteSpace(folder) && !Path.IsPathRooted(folder))
        {
            folder = fileProvider.MapPath(folder);
        }

        // GetFileName removes any directory part from the request value, and null becomes "".
        var fileName = Path.GetFileName(file ?? "");

        // Only names starting with "Import_{id}_" for this template, in any case, are accepted.
        // For id 7, "import_7_a.csv" passes and "Import_8_a.csv" does not. The final path comes
        // from LocalFileHelper.
        var path = fileName.StartsWith($"Import_{importTemplate.Id}_", StringComparison.OrdinalIgnoreCase)
            ? LocalFileHelper.GetPathInsideFolder(folder, fileName)
            : null;

        if (path == null || !fileProvider.FileExists(path))
        {
            return RedirectToAction("Edit", new { id = importTemplate.Id });
        }

        var fileData = await fileProvider.ReadAllBytesAsync(path);
        // The whole file is read into memory and sent as application/octet-stream under its own
        // name.
        return File(fileData, MimeTypes.ApplicationOctetStream, fileName);
    }

    #endregion

    #region UpdateColumn

    /// <summary>
    /// Column grid data for a template, as JSON.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> ImportColumnList(UpdateColumnSearchModel searchModel)
    {
        var model = await _automaticUpdatesFactory.PrepareUpdateColumnListModelAsync(searchModel);
        return Json(model);
    }

    /// <summary>
    /// Deleting an unknown id is ignored; the grid gets an empty JSON result in both cases.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> ImportColumnDelete(int id)
    {
        var item = await _automaticUpdatesService.GetImportColumnByIdAsync(id);
        if (item != null)
        {
            await _automaticUpdatesService.DeleteImportColumnAsync(item);
        }

        return new NullJsonResult();
    }

    /// <summary>
    /// Only the source name and price markup are updated; the destination cannot be changed here.
    /// An unknown id throws instead of returning a result.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> ImportColumnUpdate(UpdateColumnModel model)
    {
        var item = await _automaticUpdatesService.GetImportColumnByIdAsync(model.Id);
        if (item == null)
            throw new ArgumentException("No item found with the specified id");

        item.ColumnSource = model.ColumnSource;
        item.PriceMarkup = model.PriceMarkup;

        await _automaticUpdatesService.UpdateImportColumnAsync(item);

        return new NullJsonResult();
    }

    /// <summary>
    /// Adds a column mapping for the posted template id; the id is not looked up first.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> ImportColumnAdd(UpdateColumnModel model)
    {
        var col = new UpdateColumn
        {
            ImportTemplateId = model.ImportTemplateId,
            ColumnSource = model.ColumnSource,
            ColumnDestinationId = model.ColumnDestinationId,
            PriceMarkup = model.PriceMarkup
        };
        await _automaticUpdatesService.InsertImportColumnAsync(col);

        return Json(new { Result = true });
    }

    #endregion

    #region Report

    /// <summary>
    /// Report grid data, as JSON.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> ImportReportList(UpdateReportSearchModel searchModel)
    {
        var model = await _automaticUpdatesFactory.PrepareUpdateReportListModelAsync(searchModel);
        return Json(model);
    }

    /// <summary>
    /// Like ImportColumnDelete, a missing report is ignored.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> ImportReportDelete(int id)
    {
        var item = await _automaticUpdatesService.GetImportReportByIdAsync(id);
        if (item != null)
        {
            await _automaticUpdatesService.DeleteImportReportAsync(item);
        }

        return new NullJsonResult();
    }

    #endregion

    #region Log

    /// <summary>
    /// Renders the log page; the grid loads its rows from the POST overload.
    /// </summary>
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> LogList()
    {
        var model = await _automaticUpdatesFactory.PrepareReportSearchModelAsync(new ReportSearchModel());
        await CheckLicenceAndShowMessageAsync();
        return View(GetViewPath("Report/List"), model);
    }

    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public async Task<IActionResult> LogList(ReportSearchModel searchModel)
    {
        var model = await _automaticUpdatesFactory.PrepareReportListModelAsync(searchModel);
        return Json(model);
    }

    /// <summary>
    /// Runs when the "clearallreports" button submits the LogList form. It removes every report
    /// through the service.
    /// </summary>
    [HttpPost, ActionName("LogList")]
    [FormValueRequired("clearallreports")]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public virtual async Task<IActionResult> ClearAllReports()
    {
        await _automaticUpdatesService.ClearImportReportsAsync();

        var message = await _localizationService.GetResourceAsync("Admin.Configuration.Fox.Report.List.ClearReports.Success");

        SuccessNotification(message);
        return RedirectToAction("LogList");
    }

    /// <summary>
    /// No ids gives 204 No Content. Otherwise the reports with the given ids are loaded and deleted
    /// in one call; ids not found are left out by that lookup.
    /// </summary>
    [HttpPost]
    [CheckPermission("MelveVo.AutomaticUpdates")]
    public virtual async Task<IActionResult> DeleteSelectedReports(ICollection<int> selectedIds)
    {
        if (selectedIds == null || !selectedIds.Any())
            return NoContent();

        await _automaticUpdatesService.DeleteImportReportsAsync((await _automaticUpdatesService.GetImportReportByIdsAsync(selectedIds.ToArray())).ToList());

        return Json(new { Result = true });
    }
    #endregion

}
