using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Models
{
    /// <summary>
    /// Represents an update template model
    /// </summary>
    public record UpdateTemplateModel : BaseNopEntityModel
    {
        #region Ctor

        /// <summary>
        /// Ctor
        /// </summary>
        public UpdateTemplateModel()
        {
            FTPSettings = new();
            SheduleSettings = new();
            AvailableEncodings = [];
            AvailableImportFileTypes = [];
            AvailableEmailAccounts = [];
            AvailableProductKeys = [];
            AvailableDecimalDelimiters = [];
            AvailableFileSources = [];
            AvailableWarehouses = [];
            AvailableManufacturers = [];
            AvailableVendors = [];
            AvailableColumnDestinations = [];
            SkipFirstLine = true;
            ColumnDelimiter = ";";
            EnableBackUp = false;
            BackupFolder = string.Empty;
            BackupFiles = [];
            CopyImportTemplate = new CopyImportTemplateModel();
            UpdateTemplateSearchModel = new UpdateTemplateSearchModel();
            AddImportColumn = new UpdateColumnModel();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Id
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.Id")]
        public override int Id { get; set; }

        /// <summary>
        /// Import file type (csv.. )
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.ImportFileType")]
        public string ImportFileType { get; set; }

        /// <summary>
        /// Encoding to use for the import file
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.Encoding")]
        public int EncodingId { get; set; }
        public IList<SelectListItem> AvailableEncodings { get; set; }

        /// <summary>
        /// Import file type
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.ImportFileType")]
        public int ImportFileTypeId { get; set; }
        public IList<SelectListItem> AvailableImportFileTypes { get; set; }


        /// <summary>
        /// Name
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.Name")]
        public string Name { get; set; }

        /// <summary>
        /// Update items automatically?
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.EnableScheduler")]
        public bool EnableScheduler { get; set; }

        /// <summary>
        /// Product key
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.ProductKey")]
        public int ProductKeyId { get; set; }
        public IList<SelectListItem> AvailableProductKeys { get; set; }

        /// <summary>
        /// Warehouse to assign a new stock
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.Warehouse")]
        public int WarehouseId { get; set; }
        public IList<SelectListItem> AvailableWarehouses { get; set; }

        /// <summary>
        /// Manufacturer 
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.Manufacturer")]
        public int ManufacturerId { get; set; }
        public IList<SelectListItem> AvailableManufacturers { get; set; }

        /// <summary>
        /// Vendor 
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.Vendor")]
        public int VendorId { get; set; }
        public IList<SelectListItem> AvailableVendors { get; set; }

        /// <summary>
        /// Admin comment
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.AdminComment")]
        public string AdminComment { get; set; }

        /// <summary>
        /// Decimal delimiter
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.DecimalDelimiter")]
        public int DecimalDelimiterId { get; set; }
        public IList<SelectListItem> AvailableDecimalDelimiters { get; set; }

        /// <summary>
        /// File source
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.FileSource")]
        public int FileSourceId { get; set; }
        public IList<SelectListItem> AvailableFileSources { get; set; }

        /// <summary>
        /// File folder
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.FileFolder")]
        public string FileFolder { get; set; }

        /// <summary>
        /// File URL (Http)
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.FileUrl")]
        public string FileUrl { get; set; }

        /// <summary>
        /// File FTP Maske
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.FileMaskFTP")]
        public string FileMaskFTP { get; set; }

        /// <summary>
        /// Skip first line?
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.SkipFirstLine")]
        public bool SkipFirstLine { get; set; }

        /// <summary>
        /// Delete tier prices?
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.RemoveTierPrices")]
        public bool RemoveTierPrices { get; set; }

        /// <summary>
        /// Column delimiter
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.ColumnDelimiter")]
        public string ColumnDelimiter { get; set; }

        /// <summary>
        /// Field enclosure
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.FieldEnclosure")]
        public string FieldEnclosure { get; set; }

        /// <summary>
        /// DateTime Format
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.DateTimeFormat")]
        public string DateTimeFormat { get; set; }

        /// <summary>
        /// Enable the log file backup folder file
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.EnableBackUp")]
        public bool EnableBackUp { get; set; }

        /// <summary>
        /// Delete after import?
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.DeleteOldFile")]
        public bool DeleteOldFile { get; set; }

        /// <summary>
        /// Back up folder on the file server
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.BackupFolder")]
        public string BackupFolder { get; set; }

        /// <summary>
        /// Possible files saved to the backup folder
        /// </summary>
        public IList<string> BackupFiles { get; set; }

        /// <summary>
        /// FTP settings
        /// </summary>
        public FTPSettingsModel FTPSettings { get; set; }
        public string FTPSettingsXML { get; set; }

        /// <summary>
        /// Shedule settings
        /// </summary>
        public SheduleSettingsModel SheduleSettings { get; set; }
        public string SheduleSettingsXML { get; set; }

        /// <summary>
        /// Email account
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.EmailAccount")]
        public int EmailAccountId { get; set; }
        public IList<SelectListItem> AvailableEmailAccounts { get; set; }

        /// <summary>
        /// Available columns
        /// </summary>
        public IList<SelectListItem> AvailableColumnDestinations { get; set; }

        /// <summary>
        /// Copy on model for import template
        /// </summary>
        public CopyImportTemplateModel CopyImportTemplate { get; set; }

        /// <summary>
        /// Import column search model
        /// </summary>
        public UpdateTemplateSearchModel UpdateTemplateSearchModel { get; set; }

        /// <summary>
        /// Import column
        /// </summary>
        public UpdateColumnModel AddImportColumn { get; set; }

        /// <summary>
        /// Scheduler is running?
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Last import result
        /// </summary>
        public string GenerateHTML { get; set; }

        /// <summary>
        /// Export result message
        /// </summary>
        public string FullMessage { get; set; }

        #endregion


        #region Nested Model


        /// <summary>
        /// Represents a scheduler settings model
        /// </summary>
        public record SheduleSettingsModel : BaseNopModel
        {
            #region Ctor

            /// <summary>
            /// Ctor
            /// </summary>
            public SheduleSettingsModel()
            {
                DayWeeks = [];
                foreach (DayOfWeek item in Enum.GetValues(typeof(DayOfWeek)))
                    DayWeeks.Add(new SelectListItem
                    {
                        Text = item.ToString(),
                        Value = ((int)item).ToString(),
                        Selected = false
                    });

                Times = [];
                DateTime selectedDate = new(2015, 1, 1, 0, 0, 0);
                for (int i = 0; i < 48; i++)
                {
                    Times.Add(new SelectListItem
                    {
                        Text = selectedDate.ToString("hh.mm tt"),
                        Value = selectedDate.ToString("hh:mm:ss tt"),
                        Selected = false
                    });

                    selectedDate = selectedDate.AddMinutes(30);
                }
            }

            #endregion

            #region Properties


            /// <summary>
            /// Week day
            /// </summary>
            public IList<SelectListItem> DayWeeks { get; set; }

            /// <summary>
            /// Times
            /// </summary>
            public IList<SelectListItem> Times { get; set; }

            #endregion
        }

        /// <summary>
        /// Represents a FTP settings model
        /// </summary>
        public record FTPSettingsModel : BaseNopModel
        {
            #region Ctor

            /// <summary>
            /// Ctor
            /// </summary>
            public FTPSettingsModel()
            {
                ProtocolValues = [];
            }

            #endregion Ctor

            #region Properties

            /// <summary>
            /// FTP protocol
            /// </summary>
            [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.Protocol")]
            public string Protocol { get; set; }
            public IList<SelectListItem> ProtocolValues { get; set; }

            /// <summary>
            /// Host name or IP address to connect to
            /// </summary>
            [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.HostName")]
            public string HostName { get; set; }

            /// <summary>
            /// Port
            /// </summary>
            [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.Port")]
            public string Port { get; set; }

            /// <summary>
            /// FTP username
            /// </summary>
            [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.UserName")]
            public string UserName { get; set; }

            /// <summary>
            /// FTP password
            /// </summary>
            [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.Password")]
            public string Password { get; set; }

            /// <summary>
            /// The setting switches to passive mode (EPSV, PASV) and go with EPRT and PORT command to read data
            /// </summary>
            [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.PassiveMode")]
            public bool PassiveMode { get; set; }

            /// <summary>
            /// Server fingerprint for SSH session authentication
            /// </summary>
            [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.FTPSettings.Fields.ServerFingerprint")]
            public string ServerFingerprint { get; set; }

            #endregion Properties
        }

        #endregion
    }
}
