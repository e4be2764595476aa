using Nop.Core;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Domain
{
    /// <summary>
    /// Represents a product information to update
    /// </summary>
    public class UpdateColumn : BaseEntity
    {
        /// <summary>
        /// Gets or sets a template identifier
        /// </summary>
        public int ImportTemplateId { get; set; }

        /// <summary>
        /// Gets or sets a text representation of a source values
        /// </summary>
        public string ColumnSource { get; set; }

        /// <summary>
        /// Gets or sets an identifier of a drop-down element with a products fields
        /// </summary>
        public int ColumnDestinationId { get; set; }

        /// <summary>
        /// Gets or sets a markup percentage
        /// </summary>
        public decimal PriceMarkup { get; set; }
    }
}
