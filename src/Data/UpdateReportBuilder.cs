using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Data
{
    /// <summary>
    /// Represents a import report entity builder
    /// </summary>
    public class UpdateReportBuilder : NopEntityBuilder<UpdateReport>
    {
        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table.WithColumn(nameof(UpdateReport.ImportTemplateId)).AsInt32()
            .ForeignKey<UpdateTemplate>();
        }
    }
}
