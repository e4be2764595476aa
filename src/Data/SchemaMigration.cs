/*
 * Installs the plugin's schema by dropping any existing report, column and template tables and
 * then recreating all three from their entity mappings. Down only drops them.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using Nop.Core;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Data
{
    [NopMigration("2020/08/01 23:12:23:6451432", "MelveVo.AutomaticUpdates base schema", MigrationProcessType.Installation)]
    public class SchemaMigration : Migration
    {
        public SchemaMigration()
        {
        }

        public override void Up()
        {
            // Dropping first lets Up run even when the tables already exist, so it does not fail
            // on a name clash.
            DropTables();

            // The template table is created first because the column and report builders declare
            // foreign keys to it.
            CreateTable<UpdateTemplate>();
            CreateTable<UpdateReport>();
            CreateTable<UpdateColumn>();
        }

        public override void Down()
        {
            DropTables();
        }

        private void DropTables()
        {
            // The report and column tables are deleted before the template table because they hold
            // foreign keys that reference it. Each table's existence is tested through its Id
            // column.
            if (Schema.Table("MelveVo_AutomaticUpdates_Report").Column("Id").Exists())
                Delete.Table("MelveVo_AutomaticUpdates_Report");

            if (Schema.Table("MelveVo_AutomaticUpdates_Column").Column("Id").Exists())
                Delete.Table("MelveVo_AutomaticUpdates_Column");

            if (Schema.Table("MelveVo_AutomaticUpdates_Template").Column("Id").Exists())
                Delete.Table("MelveVo_AutomaticUpdates_Template");
        }

        /// <summary>
        /// The table name comes from NameCompatibilityManager, and RetrieveTableExpressions fills
        /// the columns from the entity's mapping.
        /// </summary>
        private void CreateTable<TEntity>() where TEntity : BaseEntity
        {
            (Create.Table(NameCompatibilityManager.GetTableName(typeof(TEntity))) as CreateTableExpressionBuilder)
                .RetrieveTableExpressions(typeof(TEntity));
        }

    }
}
