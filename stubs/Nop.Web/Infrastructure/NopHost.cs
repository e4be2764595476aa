// Stand-in host program: registers the host's services and the plugin's parts, prepares the database, starts the plugin.
using FluentValidation.AspNetCore;
using Microsoft.Extensions.FileProviders;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework.Infrastructure;

namespace Nop.Web;

public static class NopHost
{
    /// <summary>The host's own tables, made from their entities at first start.</summary>
    private static readonly Type[] HostEntities =
    [
        typeof(Setting), typeof(LocaleStringResource), typeof(Log), typeof(ActivityLog), typeof(Store), typeof(ScheduleTask),
        typeof(Customer), typeof(CustomerRole), typeof(CustomerCustomerRoleMapping), typeof(PermissionRecord),
        typeof(PermissionRecordCustomerRoleMapping), typeof(EmailAccount), typeof(QueuedEmail), typeof(Product),
        typeof(ProductWarehouseInventory), typeof(TierPrice), typeof(ProductAttributeCombination), typeof(Manufacturer),
        typeof(ProductManufacturer), typeof(StockQuantityHistory), typeof(BackInStockSubscription), typeof(Warehouse), typeof(Vendor)
    ];

    public static async Task<WebApplication> BuildAsync(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Host.UseDefaultServiceProvider(options =>
        {
            options.ValidateScopes = false;
            options.ValidateOnBuild = false;
        });
        var root = builder.Configuration["RootPath"] ?? builder.Environment.ContentRootPath;
        var dataFolder = Path.Combine(root, "App_Data");
        Directory.CreateDirectory(dataFolder);
        // The database here is a SQLite file under App_Data; nopCommerce itself has no SQLite data
        // provider and runs on SQL Server, MySQL or PostgreSQL.
        var connectionString = $"Data Source={Path.Combine(dataFolder, "nop.db")};Foreign Keys=True";

        PluginManager.Load(AppContext.BaseDirectory, Path.Combine(dataFolder, "plugins.json"));
        ConfigureServices(builder.Services, builder.Configuration, root, connectionString);

        var app = builder.Build();
        EngineContext.Current = new NopEngine(app.Services);

        var migrationManager = app.Services.GetRequiredService<MigrationManager>();
        migrationManager.CreateTables(HostEntities);
        using (var scope = app.Services.CreateScope())
        {
            NopEngine.SetTaskScope(scope.ServiceProvider);
            await SeedAsync(scope.ServiceProvider, builder.Configuration);
            await PluginManager.StartAsync(scope.ServiceProvider, migrationManager);
            NopEngine.SetTaskScope(null);
        }

        ConfigurePipeline(app);
        return app;
    }

    private static void ConfigureServices(IServiceCollection services, IConfiguration configuration, string root, string connectionString)
    {
        var mvc = services.AddControllersWithViews().AddRazorRuntimeCompilation(options =>
            options.FileProviders.Add(new PhysicalFileProvider(AppContext.BaseDirectory)));
        mvc.ConfigureApplicationPartManager(manager =>
        {
            foreach (var assembly in PluginManager.Descriptors.Select(d => d.Assembly).Append(typeof(NopHost).Assembly))
                if (!manager.ApplicationParts.OfType<Microsoft.AspNetCore.Mvc.ApplicationParts.AssemblyPart>().Any(p => p.Assembly == assembly))
                    manager.ApplicationParts.Add(new Microsoft.AspNetCore.Mvc.ApplicationParts.AssemblyPart(assembly));
        });
        services.Configure<Microsoft.AspNetCore.Mvc.Razor.RazorViewEngineOptions>(options => options.AreaViewLocationFormats.Add("/Views/{1}/{0}.cshtml"));
        services.AddFluentValidationAutoValidation();
        services.AddHttpContextAccessor();
        services.AddHttpClient();

        services.AddSingleton(new AppSettings(configuration));
        services.AddSingleton<INopFileProvider>(new NopFileProvider(root));
        services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
        services.AddSingleton<ILocker, MemoryLocker>();
        services.AddSingleton<INopDataProvider>(new SqliteNopDataProvider(connectionString));
        services.AddSingleton(new MigrationManager(connectionString));
        services.AddSingleton<IEventPublisher, EventPublisher>();
        services.AddSingleton<IPluginService, PluginService>();

        services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
        services.AddScoped<ISettingService, SettingService>();
        services.AddScoped<ILocalizationService, LocalizationService>();
        services.AddScoped<Nop.Services.Logging.ILogger, DefaultLogger>();
        services.AddScoped<ICustomerActivityService, CustomerActivityService>();
        services.AddScoped<INotificationService, NotificationService>();
        services.AddScoped<IEmailAccountService, EmailAccountService>();
        services.AddScoped<IQueuedEmailService, QueuedEmailService>();
        services.AddScoped<IProductService, ProductService>();
        services.AddScoped<IManufacturerService, ManufacturerService>();
        services.AddScoped<IProductAttributeService, ProductAttributeService>();
        services.AddScoped<IBackInStockSubscriptionService, BackInStockSubscriptionService>();
        services.AddScoped<ICustomerService, CustomerService>();
        services.AddScoped<IStoreContext, StoreContext>();
        services.AddScoped<IWebHelper, WebHelper>();
        services.AddScoped<IDateTimeHelper, DateTimeHelper>();
        services.AddScoped<IPermissionService, PermissionService>();
        services.AddScoped<IScheduleTaskService, ScheduleTaskService>();
        services.AddScoped<IBaseAdminModelFactory, BaseAdminModelFactory>();
        // Schedule tasks run in-process from this hosted service, whereas nopCommerce starts each
        // task with an HTTP request to the store's own URL, sent through its HttpClient.
        services.AddHostedService<TaskScheduler>();

        foreach (var type in TypeFinder.FindClassesOfType(typeof(ISettings)))
            services.AddScoped(type, sp => sp.GetRequiredService<ISettingService>().LoadSetting(type));
        foreach (var type in TypeFinder.FindClassesOfType(typeof(IConsumer<>)))
            foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                services.AddScoped(consumer, type);
        foreach (var type in TypeFinder.FindClassesOfType(typeof(IPermissionConfigManager)))
            services.AddScoped(typeof(IPermissionConfigManager), type);
        foreach (var type in TypeFinder.FindClassesOfType(typeof(IRouteProvider)))
            services.AddSingleton(typeof(IRouteProvider), type);
        foreach (var type in TypeFinder.FindClassesOfType(typeof(BaseMapperProfile)))
            Activator.CreateInstance(type);
        foreach (var startup in Startups)
            startup.ConfigureServices(services, configuration);
    }

    private static readonly Lazy<List<INopStartup>> StartupList = new(() => TypeFinder.FindClassesOfType(typeof(INopStartup))
        .Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order).ToList());

    private static IEnumerable<INopStartup> Startups => StartupList.Value;

    /// <summary>The administrator, the store (whose Url is this host's own address) and an email account.</summary>
    private static async Task SeedAsync(IServiceProvider services, IConfiguration configuration)
    {
        var roles = services.GetRequiredService<IRepository<CustomerRole>>();
        if (!roles.Table.Any())
        {
            // An administrator without a password is seeded only while no role exists; nopCommerce
            // creates its administrator, with a password, during installation.
            var role = new CustomerRole { Name = "Administrators", SystemName = NopCustomerDefaults.AdministratorsRoleName, Active = true };
            await roles.InsertAsync(role);
            var customer = new Customer { Email = "admin@example.com", Active = true };
            await services.GetRequiredService<IRepository<Customer>>().InsertAsync(customer);
            await services.GetRequiredService<IRepository<CustomerCustomerRoleMapping>>()
                .InsertAsync(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = role.Id });
            await services.GetRequiredService<IRepository<EmailAccount>>()
                .InsertAsync(new EmailAccount { Email = "store@example.com", DisplayName = "Store" });
        }

        var url = (configuration["urls"] ?? "http://127.0.0.1:5080").Split(';')[0].TrimEnd('/') + "/";
        var stores = services.GetRequiredService<IRepository<Store>>();
        var store = stores.Table.FirstOrDefault();
        if (store == null)
            await stores.InsertAsync(new Store { Name = "Store", Url = url });
        else if (store.Url != url)
        {
            store.Url = url;
            await stores.UpdateAsync(store);
        }
    }

    private static void ConfigurePipeline(WebApplication app)
    {
        app.UseRouting();
        foreach (var startup in Startups)
            startup.Configure(app);
        app.MapGet("/", () => Results.Redirect("/Admin"));
        app.MapAreaControllerRoute("admin", "Admin", "Admin/{controller=Home}/{action=Index}/{id?}");
        foreach (var routeProvider in app.Services.GetServices<IRouteProvider>().OrderByDescending(r => r.Priority))
            routeProvider.RegisterRoutes(app);
    }
}
