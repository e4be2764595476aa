using System;
using Nop.Core;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Domain
{
    /// <summary>
    /// Represents a products updating report
    /// </summary>
    public class UpdateReport : BaseEntity
    {
        /// <summary>
        /// Gets or sets a template identifier
        /// </summary>
        public int ImportTemplateId { get; set; }
        
        /// <summary>
        /// Gets or sets values: Info, Warning, Error
        /// </summary>
        public int ReportLevelId { get; set; }

        /// <summary>
        /// Gets or sets a date and time of a report
        /// </summary>
        public DateTime CreatedOnUtc { get; set; }

        /// <summary>
        /// Gets or sets a report
        /// </summary>
        public string FullMessage { get; set; }

        /// <summary>
        /// Gets or sets values: Info, Warning, Error
        /// </summary>
        public ReportLevel ReportLevel
        {
            get => (ReportLevel)ReportLevelId;
            set => ReportLevelId = (int)value;
        }
    }
}
