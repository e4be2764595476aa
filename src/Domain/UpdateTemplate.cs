using Nop.Core;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Domain
{
    /// <summary>
    /// Represents a products information updating template
    /// </summary>
    public class UpdateTemplate : BaseEntity
    {
        /// <summary>
        /// Gets or sets a file type identifier
        /// </summary>
        public int ImportFileTypeId { get; set; }

        /// <summary>
        /// Gets or sets a file encoding identifier
        /// </summary>
        public int EncodingId { get;set; }

        /// <summary>
        /// Gets or sets a template name
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Gets or sets whether to use a scheduler
        /// </summary>
        public bool EnableScheduler { get; set; }

        /// <summary>
        /// Gets or sets a search by attribute identifier
        /// </summary>
        public int ProductKeyId { get; set; }

        /// <summary>
        /// Gets or sets a warehouse identifier
        /// </summary>
        public int WarehouseId { get; set; }

        /// <summary>
        /// Gets or sets a manufacturer identifier
        /// </summary>
        public int ManufacturerId { get; set; }

        /// <summary>
        /// Gets or sets a vendor identifier
        /// </summary>
        public int VendorId { get; set; }
        
        /// <summary>
        /// Gets or sets an administrator note description
        /// </summary>
        public string AdminComment { get; set; }

        /// <summary>
        /// Gets or sets wheter to skip the first line
        /// </summary>
        public bool SkipFirstLine { get; set; }

        /// <summary>
        /// Gets or sets whether to remove tier prices before updating
        /// </summary>
        public bool RemoveTierPrices { get; set; }

        /// <summary>
        /// Gets or sets a column delimiter
        /// </summary>
        public string ColumnDelimiter { get; set; }

        /// <summary>
        /// Gets or sets s field enclosure
        /// </summary>
        public string FieldEnclosure { get; set; }

        /// <summary>
        /// Gets or sets a decimal delimiter identifier
        /// </summary>
        public int DecimalDelimiterId { get; set; }

        /// <summary>
        /// Gets or sets a date and time format
        /// </summary>
        public string DateTimeFormat { get; set; }

        /// <summary>
        /// Gets or sets whether to delete old files
        /// </summary>
        public bool DeleteOldFile { get; set; }

        /// <summary>
        /// Gets or sets whether to save a backup copy of a file
        /// </summary>
        public bool EnableBackUp { get; set; }

        /// <summary>
        /// Gets or sets a path to a backup folder
        /// </summary>
        public string BackupFolder { get; set; }

        /// <summary>
        /// Gets or sets a file source identifier
        /// </summary>
        public int FileSourceId { get; set; }

        /// <summary>
        /// Gets or sets a path to a file
        /// </summary>
        public string FileFolder { get; set; }

        /// <summary>
        /// Gets or sets a file URL
        /// </summary>
        public string FileUrl { get; set; }
        
        /// <summary>
        /// Gets or sets a file mask by FTP
        /// </summary>
        public string FileMaskFTP { get; set; }

        /// <summary>
        /// Gets or sets a serialized FTP settings object
        /// </summary>
        public string FTPSettingsXML { get; set; }

        /// <summary>
        /// Gets or sets a serialized scheduler settings object
        /// </summary>
        public string SheduleSettingsXML { get; set; }

        /// <summary>
        /// Gets or sets an email account identifier
        /// </summary>
        public int EmailAccountId { get; set; }

        /// <summary>
        /// Gets or sets a file type
        /// </summary>
        public ImportFileType ImportFileType
        {
            get => (ImportFileType)ImportFileTypeId;
            set => ImportFileTypeId = (int)value;
        }

        /// <summary>
        /// Gets or sets a search by attribute
        /// </summary>
        public ProductKey ProductKey
        {
            get => (ProductKey)ProductKeyId;
            set => ProductKeyId = (int)value;
        }

        /// <summary>
        /// Gets or sets a decimal delimiter
        /// </summary>
        public DecimalDelimiter DecimalDelimiter
        {
            get => (DecimalDelimiter)DecimalDelimiterId;
            set => DecimalDelimiterId = (int)value;
        }

        /// <summary>
        /// Gets or sets a file source
        /// </summary>
        public FileSource FileSource
        {
            get => (FileSource)FileSourceId;
            set => FileSourceId = (int)value;
        }

        /// <summary>
        /// Gets or sets a file encoding
        /// </summary>
        public EncodingAdjustment Encoding
        {
            get => (EncodingAdjustment)EncodingId;
            set => EncodingId = (int)value;
        }

    }
}
