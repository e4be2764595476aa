/*
 * Supplies the plugin's English interface texts as one fixed table of resource names and texts,
 * and passes that table to the host's localization service. Installing simply runs the update,
 * which sends the whole table in a single AddOrUpdateLocaleResourceAsync call, so adding an entry
 * to the table is enough for it to be written on the next install or update. Uninstalling deletes
 * exactly the names in the same table, then every resource under the plugin's Admin and Enums
 * prefixes. Enum labels get their names from EnumKey, so each label follows the enum type and
 * member it describes. Every method resolves the service from EngineContext, so none of them works
 * before the engine has been set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Services;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Feed.AutomaticUpdates;

/// <summary>
/// Represents the plugin's locale resources (English)
/// </summary>
public static class InstallLocaleResources
{
    #region Utilities

    /// <summary>
    /// Builds the resource name for one enum member in the same form that nopCommerce's
    /// localization service looks up for enum labels: "Enums.", then the enum's type name, then the
    /// member name.
    /// </summary>
    private static string EnumKey<TEnum>(TEnum value) where TEnum : struct
    {
        // typeof(TEnum) formats as the namespace-qualified type name, and value formats as its
        // member name. So ReportLevel.Error gives "Enums.", then ReportLevel's namespace, then
        // ".ReportLevel.Error". Renaming or moving the enum or the member changes the key and
        // leaves the old text orphaned, and a value with no named member formats as its number.
        return $"Enums.{typeof(TEnum)}.{value}";
    }

    /// <summary>
    /// Creates a new dictionary on each call, so UpdateAsync and UnInstallAsync each work on their
    /// own copy and always see the same key set. Entries are set through the indexer, so a name
    /// listed twice does not throw, and the later text silently replaces the earlier one. The
    /// default comparer is case-sensitive, so two names that differ only in case stay as two
    /// entries.
    /// </summary>
    private static Dictionary<string, string> GetResources()
    {
        // Texts containing {0}, {1} or {2} are format strings that callers fill in, so an edited
        // text must keep the same number and order of placeholders. For example, the two timeout
        // warnings expect the plugin's timeout in seconds, then the host's limit, then a suggested
        // value in milliseconds. The names of those two warnings are built from
        // TaskRunTimeoutHelper.ResourcePrefix, so changing that constant renames both.
        return new Dictionary<string, string>
        {
            //messages
            ["ActivityLog.AddedNewImportTemplate"] = "Added a new import template ('{0}')",
            ["ActivityLog.EditedImportTemplate"] = "Edited an import template ('{0}')",
            ["ActivityLog.DeletedImportTemplate"] = "Deleted an import template ('{0}')",
            ["Admin.Configuration.Fox.Copy.Success"] = "The import template has been copied successfully.",
            ["Admin.Configuration.Fox.Import.Template.Added"] = "The new import template has been added successfully.",
            ["Admin.Configuration.Fox.Import.Template.Updated"] = "The import template has been updated successfully.",
            ["Admin.Configuration.Fox.Import.Template.Deleted"] = "The import template has been deleted successfully.",
            ["Admin.Configuration.Fox.Import.Template.CheckFTPConnection.Success"] = "The connection to the FTP/SFTP server is successful.",
            ["Admin.Configuration.Fox.Import.Template.CheckFTPConnection.Fail"] = "The connection to the FTP/SFTP server failed. See the template's last report.",
            ["Admin.Configuration.Fox.Import.Template.FileShema.ReadColumnNames.Success"] = "The column names have been read from the file.",
            ["Admin.Configuration.Fox.Import.Template.FileShema.ReadColumnNames.Fail"] = "The column names could not be read from the file.",
            ["Admin.Configuration.Fox.Report.List.ClearReports.Success"] = "All reports have been deleted.",
            ["Admin.Configuration.Updated"] = "The configuration has been updated successfully.",
            ["Admin.StockQuantityHistory.Messages.ImportEditProduct"] = "The stock quantity has been changed by the automatic update",
            ["MelveVo.Feed.AutomaticUpdates.Task.Clean.Subject"] = "Automatic Updates: import report",
            ["Plugins.Feed.AutomaticUpdates.UpdateTemplate.Fields.Name.Required"] = "Please provide a name.",

            //menu
            ["Admin.ZENDATRA.AutomaticUpdates.ZENDATRA_AutomaticUpdates"] = "Automatic Updates",
            ["Admin.ZENDATRA.AutomaticUpdates.AdminMenu.ConfigurePlugin"] = "Settings",
            ["Admin.ZENDATRA.AutomaticUpdates.Menu.ConfigurationUpdateProducts"] = "Import templates",
            ["Admin.ZENDATRA.AutomaticUpdates.Menu.updateProductHistory"] = "Import history",

            //lists
            ["updatetemplate.list.fields.importfiletype.select"] = "All",
            ["updatereport.list.fields.reportlevel.select"] = "All",
            ["updatetemplate.fields.emailaccount.select"] = "Do not send the report",
            ["updatetemplate.fields.warehouse.cleanup"] = "None (all warehouses)",
            ["updatetemplate.fields.generate"] = "Run the import now",
            ["updatetemplate.fields.isrunning"] = "The import is running",
            ["updatetemplate.copy.name"] = "Copy of {0}",

            //settings
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.DeleteLogAfterDays"] = "Delete reports after (days)",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.DeleteBackupAfterDays"] = "Delete backups after (days)",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.UseLoadBalancer"] = "Use a load balancer",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.TaskRunTimeout"] = "Task run timeout (seconds)",
            [TaskRunTimeoutHelper.ResourcePrefix + ".Warning"] =
                "The plugin's task run timeout ({0} s) is not shorter than the host's schedule task run timeout ({1} ms). Set ScheduleTaskRunTimeout in appsettings.json to at least {2} ms.",
            [TaskRunTimeoutHelper.ResourcePrefix + ".WarningHttpClientTimeout"] =
                "The plugin's task run timeout ({0} s) is not shorter than the scheduler's default HTTP client timeout ({1} s). Set ScheduleTaskRunTimeout in appsettings.json to at least {2} ms.",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.showDebugInfo"] = "Write the debug log",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.SendBackInStockNotifications"] = "Send back in stock notifications",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.SerialNumber"] = "Serial number",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.StoreUrl"] = "Store URL",

            //import template
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.List.ImportFileType"] = "File type",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.Id"] = "ID",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.Name"] = "Name",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.ImportFileType"] = "File type",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.Encoding"] = "Encoding",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.EnableScheduler"] = "Update automatically",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.ProductKey"] = "Product key",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.Warehouse"] = "Warehouse",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.Manufacturer"] = "Manufacturer",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.Vendor"] = "Vendor",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.AdminComment"] = "Admin comment",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.DecimalDelimiter"] = "Decimal delimiter",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.FileSource"] = "File source",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.FileFolder"] = "File folder",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.FileUrl"] = "File URL",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.FileMaskFTP"] = "File mask (FTP/SFTP)",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.SkipFirstLine"] = "Skip the first line",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.RemoveTierPrices"] = "Remove tier prices first",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.ColumnDelimiter"] = "Column delimiter",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.FieldEnclosure"] = "Field enclosure",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.DateTimeFormat"] = "Date and time format",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.EnableBackUp"] = "Keep a backup copy",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.DeleteOldFile"] = "Delete the file after import",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.BackupFolder"] = "Backup folder",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.EmailAccount"] = "Send the report by email account",

            //FTP settings
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.Protocol"] = "Protocol",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.HostName"] = "Host name",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.Port"] = "Port",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.UserName"] = "User name",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.Password"] = "Password",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.PassiveMode"] = "Passive mode",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.ServerFingerprint"] = "Server fingerprint",

            //columns
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportColumn.Fields.ColumnSource"] = "Column in the file",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportColumn.Fields.ColumnDestination"] = "Product field",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportColumn.Fields.PriceMarkup"] = "Price markup",

            //reports
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportReport.Fields.ImportTemplate"] = "Import template",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportReport.Fields.ReportLevel"] = "Level",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportReport.Fields.CreatedOn"] = "Created on",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportReport.Fields.FullMessage"] = "Message",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Report.List.CreatedOnFrom"] = "Created from",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Report.List.CreatedOnTo"] = "Created to",
            ["Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Report.List.ReportLevel"] = "Level",

            //enums
            [EnumKey(ImportFileType.CSV)] = "CSV",
            [EnumKey(ImportFileType.XML)] = "XML",
            [EnumKey(ImportFileType.XLSX)] = "Excel (XLSX)",
            [EnumKey(ImportFileType.TXT)] = "Text (TXT)",
            [EnumKey(ProductKey.Id)] = "Product ID",
            [EnumKey(ProductKey.Sku)] = "SKU",
            [EnumKey(ProductKey.Gtin)] = "GTIN",
            [EnumKey(ProductKey.ManufacturerPartNumber)] = "Manufacturer part number",
            [EnumKey(ProductColumnDestination.None)] = "Not used",
            [EnumKey(ProductColumnDestination.Key)] = "Product key",
            [EnumKey(ProductColumnDestination.Stock)] = "Stock quantity",
            [EnumKey(ProductColumnDestination.Price)] = "Price",
            [EnumKey(ProductColumnDestination.WarehouseId)] = "Warehouse ID",
            [EnumKey(ProductColumnDestination.TierPrice_Quantity)] = "Tier price: quantity",
            [EnumKey(ProductColumnDestination.TierPrice_Price)] = "Tier price: price",
            [EnumKey(ProductColumnDestination.TierPrice_StoreId)] = "Tier price: store ID",
            [EnumKey(ProductColumnDestination.TierPrice_CustomerRoleId)] = "Tier price: customer role ID",
            [EnumKey(ProductColumnDestination.TierPrice_StartDateTimeUtc)] = "Tier price: start date (UTC)",
            [EnumKey(ProductColumnDestination.TierPrice_EndDateTimeUtc)] = "Tier price: end date (UTC)",
            [EnumKey(ProductColumnDestination.OldPrice)] = "Old price",
            [EnumKey(ProductColumnDestination.ProductCost)] = "Product cost",
            [EnumKey(ProductColumnDestination.OverriddenPrice)] = "Overridden price (attribute combination)",
            [EnumKey(ProductColumnDestination.BasepriceAmount)] = "Base price: amount in product",
            [EnumKey(ProductColumnDestination.BasepriceBaseAmount)] = "Base price: reference amount",
            [EnumKey(ProductColumnDestination.WarehouseReservedQuantity)] = "Reserved quantity (warehouse)",
            [EnumKey(DecimalDelimiter.Dot)] = "Dot (.)",
            [EnumKey(DecimalDelimiter.Comma)] = "Comma (,)",
            [EnumKey(FileSource.Folder)] = "Folder",
            [EnumKey(FileSource.Url)] = "URL",
            [EnumKey(FileSource.FTP)] = "FTP/SFTP",
            [EnumKey(FileSource.UploadZipFile)] = "Uploaded zip file",
            [EnumKey(FileSource.UploadFile)] = "Uploaded file",
            [EnumKey(ReportLevel.Success)] = "Success",
            [EnumKey(ReportLevel.Warning)] = "Warning",
            [EnumKey(ReportLevel.Error)] = "Error",
            [EnumKey(EncodingAdjustment.Auto)] = "Auto",
            [EnumKey(EncodingAdjustment.UTF8)] = "UTF-8",
            [EnumKey(EncodingAdjustment.Windows1251)] = "Windows-1251",
            [EnumKey(EncodingAdjustment.ISO88597)] = "ISO-8859-7",
            [EnumKey(EncodingAdjustment.Unicode)] = "UTF-16 (Unicode)",
        };
    }

    #endregion

    #region Methods

    /// <summary>
    /// Adds the plugin's locale resources
    /// </summary>
    public static async Task InstallAsync()
    {
        // Delegates to UpdateAsync, so a fresh install and an upgrade write the same table, and
        // installing twice only rewrites the same texts.
        await UpdateAsync();
    }

    /// <summary>
    /// Adds the missing locale resources and updates the existing ones; safe to run again
    /// </summary>
    public static async Task UpdateAsync()
    {
        // The class is static and cannot take constructor injection, so the service is resolved
        // here. In the host shown, ILocalizationService is registered as scoped, and plugin start
        // runs while NopEngine.SetTaskScope holds a scoped provider.
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        // The single call both inserts names not yet stored and updates the texts of names already
        // stored. As a result, a text changed in the admin for one of these names is set back to
        // the table's text on every update.
        await localizationService.AddOrUpdateLocaleResourceAsync(GetResources());
    }

    /// <summary>
    /// Removes the locale resources the install added
    /// </summary>
    /// <param name="systemName">Plugin system name</param>
    public static async Task UnInstallAsync(string systemName)
    {
        // Needs the same engine state as UpdateAsync; the systemName argument is used only by the
        // prefix deletes below.
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        // Deletes by exact name every key GetResources returns, so names outside the
        // Admin.{systemName}. and Enums.{systemName}. prefixes, such as the lower-case
        // updatetemplate names and the ActivityLog messages, are removed too. A name that was once
        // written but has since left the table and matches neither prefix stays behind.
        await localizationService.DeleteLocaleResourcesAsync(GetResources().Keys.ToList());

        //what older versions left under the plugin's own prefixes
        await localizationService.DeleteLocaleResourcesAsync($"Admin.{systemName}.");
        // Both prefixes end with a dot, so with a systemName of X they match Admin.X.Name but not
        // Admin.XY.Name. Enum names from EnumKey fall under the Enums prefix only when the enum's
        // namespace begins with systemName, but the exact-name delete above removes them in any
        // case.
        await localizationService.DeleteLocaleResourcesAsync($"Enums.{systemName}.");
    }

    #endregion
}
