using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Data
{
    /// <summary>
    /// Represents a product information entity builder
    /// </summary>
    public class UpdateColumnBuilder : NopEntityBuilder<UpdateColumn>
    {
        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table.WithColumn(nameof(UpdateColumn.ColumnSource)).AsString(400).Nullable()
            .WithColumn(nameof(UpdateColumn.PriceMarkup)).AsDecimal(18, 4).NotNullable()
            .WithColumn(nameof(UpdateColumn.ImportTemplateId)).AsInt32()
            .ForeignKey<UpdateTemplate>();
        }
    }
}
