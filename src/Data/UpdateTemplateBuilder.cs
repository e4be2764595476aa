/*
 * Configures the template table's text and flag columns: their maximum lengths and whether each
 * may be null. Template properties not listed in MapEntity get no extra configuration from this
 * method.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Data
{
    /// <summary>
    /// Represents a products information updating with file entity builder
    /// </summary>
    public class UpdateTemplateBuilder : NopEntityBuilder<UpdateTemplate>
    {
        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Name is the only column declared NotNullable here and is limited to 100 characters.
            // ColumnDelimiter allows up to 3 characters and FieldEnclosure up to 25. FileUrl,
            // FileFolder and FTPSettingsXML each allow up to 400.
            table.WithColumn(nameof(UpdateTemplate.Name)).AsString(100).NotNullable()
            .WithColumn(nameof(UpdateTemplate.ColumnDelimiter)).AsString(3).Nullable()
            .WithColumn(nameof(UpdateTemplate.FieldEnclosure)).AsString(25).Nullable()
            .WithColumn(nameof(UpdateTemplate.SkipFirstLine)).AsBoolean().Nullable()
            .WithColumn(nameof(UpdateTemplate.FileUrl)).AsString(400).Nullable()
            .WithColumn(nameof(UpdateTemplate.FileFolder)).AsString(400).Nullable()
            .WithColumn(nameof(UpdateTemplate.FileMaskFTP)).AsString(100).Nullable()
            .WithColumn(nameof(UpdateTemplate.FTPSettingsXML)).AsString(400).Nullable();
        }
    }
}
