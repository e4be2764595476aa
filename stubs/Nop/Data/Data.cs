// Stand-in of the host (nopCommerce): one SQLite file through linq2db; repositories publish entity events.
using System.Linq.Expressions;
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Events;
using Nop.Data.Mapping;
using Nop.Services.Events;

namespace Nop.Data
{
    /// <summary>Opens connections to the host's database.</summary>
    public interface INopDataProvider
    {
        DataOptions Options { get; }
        ITable<T> GetTable<T>() where T : BaseEntity;
    }

    public class SqliteNopDataProvider : INopDataProvider
    {
        /// <summary>Maps every entity of the loaded assemblies, then opens the database with that mapping.</summary>
        public SqliteNopDataProvider(string connectionString)
        {
            var schema = new MappingSchema();
            var builder = new FluentMappingBuilder(schema);
            var map = typeof(SqliteNopDataProvider).GetMethod(nameof(Map), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            foreach (var type in Nop.Core.Infrastructure.TypeFinder.FindClassesOfType(typeof(BaseEntity)))
                map.MakeGenericMethod(type).Invoke(null, [builder]);
            builder.Build();
            Options = new DataOptions().UseSQLite(connectionString, SQLiteProvider.Microsoft).UseMappingSchema(schema);
        }

        public DataOptions Options { get; }

        public ITable<T> GetTable<T>() where T : BaseEntity => new DataContext(Options).GetTable<T>();

        /// <summary>Maps an entity to its table: Id is the identity key; enum views and other wrappers have no column.</summary>
        private static void Map<T>(FluentMappingBuilder builder) where T : BaseEntity
        {
            var entity = builder.Entity<T>().HasTableName(NameCompatibilityManager.GetTableName(typeof(T)));
            var parameter = Expression.Parameter(typeof(T), "e");
            entity.Property(Expression.Lambda<Func<T, int>>(Expression.Property(parameter, typeof(T).GetProperty(nameof(BaseEntity.Id))), parameter))
                .IsPrimaryKey().IsIdentity();
            foreach (var property in typeof(T).GetProperties().Where(p => p.Name != nameof(BaseEntity.Id)))
            {
                var member = Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.Property(parameter, property), typeof(object)), parameter);
                if (!EntityColumns.IsColumn(property))
                    entity.Ignore(member);
                else
                    entity.Property(member).HasColumnName(NameCompatibilityManager.GetColumnName(typeof(T), property.Name));
            }
        }
    }

    /// <summary>Which properties of an entity are stored.</summary>
    public static class EntityColumns
    {
        public static bool IsColumn(System.Reflection.PropertyInfo property)
        {
            if (!property.CanRead || !property.CanWrite)
                return false;
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            return !type.IsEnum && (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid));
        }

        public static IEnumerable<System.Reflection.PropertyInfo> Of(Type type) => type.GetProperties().Where(IsColumn);
    }

    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<TEntity> GetByIdAsync(int? id, Func<IStaticCacheManager, CacheKey> getCacheKey = null, bool includeDeleted = true);
        Task<IList<TEntity>> GetByIdsAsync(IList<int> ids, Func<IStaticCacheManager, CacheKey> getCacheKey = null, bool includeDeleted = true);
        Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null);
        Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null,
            int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false, bool includeDeleted = true);
        Task InsertAsync(TEntity entity, bool publishEvent = true);
        Task UpdateAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true);
        Task TruncateAsync(bool resetIdentity = false);
    }

    public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly INopDataProvider _dataProvider;
        private readonly IEventPublisher _eventPublisher;

        public EntityRepository(INopDataProvider dataProvider, IEventPublisher eventPublisher)
        {
            _dataProvider = dataProvider;
            _eventPublisher = eventPublisher;
        }

        public IQueryable<TEntity> Table => _dataProvider.GetTable<TEntity>();

        /// <summary>
        /// The cache-key function and includeDeleted are ignored here, so every read goes to the
        /// database and a row flagged Deleted is returned even when includeDeleted is false;
        /// nopCommerce caches by that key and filters out soft-deleted entities.
        /// </summary>
        public async Task<TEntity> GetByIdAsync(int? id, Func<IStaticCacheManager, CacheKey> getCacheKey = null, bool includeDeleted = true) =>
            id is null or 0 ? null : await Table.FirstOrDefaultAsync(e => e.Id == id.Value);

        /// <summary>
        /// Rows come back in the database's order, not the order of ids, and the cache and deleted
        /// arguments are ignored; nopCommerce's repository returns the entities in the order of the
        /// given ids.
        /// </summary>
        public async Task<IList<TEntity>> GetByIdsAsync(IList<int> ids, Func<IStaticCacheManager, CacheKey> getCacheKey = null, bool includeDeleted = true)
        {
            var list = ids?.ToList() ?? [];
            return await Table.Where(e => list.Contains(e.Id)).ToListAsync();
        }

        public async Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null) =>
            await (func == null ? Table : func(Table)).ToListAsync();

        /// <summary>
        /// includeDeleted is ignored here, so rows flagged Deleted are counted and paged, whereas
        /// nopCommerce filters soft-deleted entities out when it is false.
        /// </summary>
        public async Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null,
            int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false, bool includeDeleted = true)
        {
            var query = func == null ? Table : func(Table);
            var count = await query.CountAsync();
            pageSize = Math.Max(pageSize, 1);
            var items = getOnlyTotalCount ? [] : await query.Skip(pageIndex * pageSize).Take(pageSize).ToListAsync();
            return new PagedList<TEntity>(items, pageIndex, pageSize, count);
        }

        public async Task InsertAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            using (var db = new DataConnection(_dataProvider.Options))
                entity.Id = await db.InsertWithInt32IdentityAsync(entity);
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityInsertedEvent<TEntity>(entity));
        }

        public async Task UpdateAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            using (var db = new DataConnection(_dataProvider.Options))
                await db.UpdateAsync(entity);
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityUpdatedEvent<TEntity>(entity));
        }

        /// <summary>
        /// The row is always removed here, even for an entity with a Deleted flag such as Product;
        /// nopCommerce's repository instead sets Deleted to true on soft-deletable entities and
        /// updates the row.
        /// </summary>
        public async Task DeleteAsync(TEntity entity, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entity);
            using (var db = new DataConnection(_dataProvider.Options))
                await db.DeleteAsync(entity);
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityDeletedEvent<TEntity>(entity));
        }

        /// <summary>
        /// The list overload has the same difference: one query removes every listed id's row with
        /// no soft delete, and the deleted events follow, one per entity, only after that query.
        /// </summary>
        public async Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true)
        {
            ArgumentNullException.ThrowIfNull(entities);
            var ids = entities.Select(e => e.Id).ToList();
            await Table.Where(e => ids.Contains(e.Id)).DeleteAsync();
            if (publishEvent)
                foreach (var entity in entities)
                    await _eventPublisher.PublishAsync(new EntityDeletedEvent<TEntity>(entity));
        }

        public async Task TruncateAsync(bool resetIdentity = false)
        {
            using var db = new DataConnection(_dataProvider.Options);
            await db.GetTable<TEntity>().DeleteAsync();
            if (resetIdentity)
                await db.ExecuteAsync("DELETE FROM sqlite_sequence WHERE name = @name",
                    new DataParameter("name", NameCompatibilityManager.GetTableName(typeof(TEntity))));
        }
    }

    /// <summary>Async list of a query, as the host's code reads it.</summary>
    public static class AsyncIQueryableExtensions
    {
        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> source) => AsyncExtensions.ToListAsync(source);
    }
}

namespace Nop.Data.Mapping
{
    using System.Reflection;
    using FluentMigrator.Builders.Create.Table;
    using Nop.Core.Infrastructure;

    /// <summary>Table and column names of entities whose names differ from their type's.</summary>
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }

    public static class NameCompatibilityManager
    {
        private static readonly Lazy<List<INameCompatibility>> Items = new(() => TypeFinder
            .FindClassesOfType(typeof(INameCompatibility)).Select(t => (INameCompatibility)Activator.CreateInstance(t)).ToList());

        public static string GetTableName(Type type) =>
            Items.Value.SelectMany(i => i.TableNames).Where(p => p.Key == type).Select(p => p.Value).FirstOrDefault() ?? type.Name;

        public static string GetColumnName(Type type, string propertyName) =>
            Items.Value.SelectMany(i => i.ColumnName).Where(p => p.Key == (type, propertyName)).Select(p => p.Value).FirstOrDefault() ?? propertyName;
    }
}

namespace Nop.Data.Mapping.Builders
{
    using FluentMigrator.Builders.Create.Table;

    public interface IEntityBuilder
    {
        void MapEntity(CreateTableExpressionBuilder table);
    }

    /// <summary>Sets the columns of an entity's table that differ from the defaults.</summary>
    public abstract class NopEntityBuilder<TEntity> : IEntityBuilder where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Extensions
{
    using System.Data;
    using FluentMigrator.Builders.Create.Table;
    using Nop.Core.Infrastructure;
    using Nop.Data.Mapping;
    using Nop.Data.Mapping.Builders;

    public static class FluentMigratorExtensions
    {
        private static readonly Lazy<Dictionary<Type, IEntityBuilder>> Builders = new(() => TypeFinder
            .FindClassesOfType(typeof(NopEntityBuilder<>))
            .ToDictionary(t => t.BaseType.GetGenericArguments()[0], t => (IEntityBuilder)Activator.CreateInstance(t)));

        /// <summary>A foreign key to the table of TPrimary, deleting in cascade.</summary>
        public static ICreateTableColumnOptionOrForeignKeyCascadeOrWithColumnSyntax ForeignKey<TPrimary>(
            this ICreateTableColumnOptionOrWithColumnSyntax column, string primaryTableName = null, string primaryColumnName = null,
            Rule onDelete = Rule.Cascade) where TPrimary : BaseEntity =>
            column.ForeignKey(primaryTableName ?? NameCompatibilityManager.GetTableName(typeof(TPrimary)), primaryColumnName ?? nameof(BaseEntity.Id))
                .OnDelete(onDelete);

        /// <summary>Columns of an entity's table: Id, then the entity builder's, then one per remaining stored property.</summary>
        public static void RetrieveTableExpressions(this CreateTableExpressionBuilder builder, Type type)
        {
            builder.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();
            if (Builders.Value.TryGetValue(type, out var entityBuilder))
                entityBuilder.MapEntity(builder);

            foreach (var property in EntityColumns.Of(type))
            {
                var name = NameCompatibilityManager.GetColumnName(type, property.Name);
                if (builder.Expression.Columns.Any(c => c.Name == name))
                    continue;
                var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var nullable = propertyType == typeof(string) || Nullable.GetUnderlyingType(property.PropertyType) != null;
                var column = builder.WithColumn(name);
                var typed = propertyType == typeof(string) ? column.AsString(int.MaxValue)
                    : propertyType == typeof(bool) ? column.AsBoolean()
                    : propertyType == typeof(decimal) ? column.AsDecimal(18, 4)
                    : propertyType == typeof(DateTime) ? column.AsDateTime2()
                    : propertyType == typeof(long) ? column.AsInt64()
                    : propertyType == typeof(double) ? column.AsDouble()
                    : propertyType == typeof(Guid) ? column.AsGuid()
                    : column.AsInt32();
                if (nullable)
                    typed.Nullable();
                else
                    typed.NotNullable();
            }
        }
    }
}

namespace Nop.Data.Migrations
{
    using System.Globalization;
    using System.Reflection;
    using FluentMigrator;
    using FluentMigrator.Runner;
    using Microsoft.Extensions.DependencyInjection;
    using Nop.Data.Extensions;
    using Nop.Data.Mapping;

    public enum MigrationProcessType { NoMatter, Installation, Update }

    /// <summary>A migration whose version is its date and time.</summary>
    public class NopMigrationAttribute : MigrationAttribute
    {
        /// <summary>
        /// Only the layout yyyy/MM/dd HH:mm:ss:fffffff parses here, and any other text throws
        /// FormatException, whereas nopCommerce accepts several date layouts.
        /// </summary>
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks, description)
        {
            TargetMigrationProcess = targetMigrationProcess;
        }

        public MigrationProcessType TargetMigrationProcess { get; }
    }

    /// <summary>Runs migrations on the host's database.</summary>
    public class MigrationManager
    {
        private readonly string _connectionString;

        public MigrationManager(string connectionString) => _connectionString = connectionString;

        private IMigrationRunner CreateRunner() => new ServiceCollection()
            .AddFluentMigratorCore()
            .ConfigureRunner(rb => rb.AddSQLite().WithGlobalConnectionString(_connectionString))
            .AddLogging()
            .BuildServiceProvider(false)
            .GetRequiredService<IMigrationRunner>();

        /// <summary>
        /// TargetMigrationProcess must equal the requested type exactly, so a NoMatter migration
        /// runs only when NoMatter is asked for, and the default Installation skips it; nopCommerce
        /// runs NoMatter migrations for every process type.
        /// </summary>
        private static IEnumerable<IMigration> Migrations(Assembly assembly, MigrationProcessType type) => assembly.GetTypes()
            .Where(t => typeof(IMigration).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<NopMigrationAttribute>()?.TargetMigrationProcess == type)
            .OrderBy(t => t.GetCustomAttribute<NopMigrationAttribute>().Version)
            .Select(t => (IMigration)Activator.CreateInstance(t));

        public void ApplyUpMigrations(Assembly assembly, MigrationProcessType type = MigrationProcessType.Installation)
        {
            var runner = CreateRunner();
            foreach (var migration in Migrations(assembly, type))
                runner.Up(migration);
        }

        public void ApplyDownMigrations(Assembly assembly, MigrationProcessType type = MigrationProcessType.Installation)
        {
            var runner = CreateRunner();
            foreach (var migration in Migrations(assembly, type).Reverse())
                runner.Down(migration);
        }

        /// <summary>Creates the tables of the host's own entities that do not exist yet.</summary>
        public void CreateTables(IEnumerable<Type> entityTypes) => CreateRunner().Up(new EntityTablesMigration(entityTypes));

        private class EntityTablesMigration : Migration
        {
            private readonly IEnumerable<Type> _types;

            public EntityTablesMigration(IEnumerable<Type> types) => _types = types;

            public override void Up()
            {
                foreach (var type in _types)
                {
                    var name = NameCompatibilityManager.GetTableName(type);
                    if (!Schema.Table(name).Exists())
                        (Create.Table(name) as FluentMigrator.Builders.Create.Table.CreateTableExpressionBuilder).RetrieveTableExpressions(type);
                }
            }

            public override void Down()
            {
            }
        }
    }
}
