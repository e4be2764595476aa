/*
 * Registers the plugin's services with the dependency container at startup and adds a middleware
 * that blocks three route prefixes. Most services are scoped to a request, the background update
 * thread is a singleton, and the validator is transient. The middleware answers 404 for matching
 * paths before any later component sees them. Order sets where this startup runs relative to other
 * startup classes.
 */
using FluentValidation;

using MelveVo.Plugin.Feed.AutomaticUpdates.Core;
using MelveVo.Plugin.Feed.AutomaticUpdates.Extentions;
using MelveVo.Plugin.Feed.AutomaticUpdates.Factories;
using MelveVo.Plugin.Feed.AutomaticUpdates.ImportManager;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using MelveVo.Plugin.Feed.AutomaticUpdates.Models;
using MelveVo.Plugin.Feed.AutomaticUpdates.Services;
using MelveVo.Plugin.Feed.AutomaticUpdates.Validators;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Infrastructure;

/// <summary>
/// Represents object for the configuring services on application startup
/// </summary>
public class NopStartup : INopStartup
{
    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration root of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddTransient<IValidator<UpdateTemplateModel>, UpdateTemplateValidator>();
        services.AddScoped<TestDataPlugin>();

        // This logger is built with debug output always on, whereas FileUrlHelper creates its own
        // logger from the showDebugInfo setting.
        services.AddScoped(_ => new ZENDATRALogger(true));

        #region Services

        services.AddScoped<IAutomaticUpdatesService, AutomaticUpdatesService>();

        #endregion

        #region Core

        services.AddScoped< IImportManagerProcessingCSV, ImportManagerProcessingCSV>();
        services.AddScoped< IImportManagerProcessingXLSX, ImportManagerProcessingXLSX>();
        services.AddScoped< IImportManagerProcessingXML, ImportManagerProcessingXML>();

        services.AddScoped< IUpdateProductService, UpdateProductService>();

        #endregion

        #region Factory

        services.AddScoped< IAutomaticUpdatesFactory, AutomaticUpdatesFactory>();

        #endregion

        services.AddScoped<IImportManagerAttributeParser , ImportManagerAttributeParser>();

        // A singleton outlives every request scope, so any scoped service registered above that it
        // uses would need to be resolved from a scope of its own.
        services.AddSingleton<IAutomaticUpdatesThread, AutomaticUpdatesThread>();

        #region HttpClient
        // Registers a typed client, so each time the container resolves
        // TaskHttpClientAutomaticUpdates, it builds one with an HttpClient from the factory.
        services.AddHttpClient<TaskHttpClientAutomaticUpdates>();
        #endregion
    }

    /// <summary>
    /// Configure the using of added middleware
    /// </summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    public void Configure(IApplicationBuilder application)
    {
        application.Use(async (context, next) =>
        {
            var path = context.Request.Path;
            // StartsWithSegments matches whole segments and ignores case, so a prefix of /abc
            // blocks /ABC and /abc/x but not /abcd.
            if (path.StartsWithSegments(AutomaticUpdatesDefaults.AutomaticUpdatesWebRoute, StringComparison.OrdinalIgnoreCase)
             || path.StartsWithSegments(AutomaticUpdatesDefaults.AutomaticUpdatesAppRoute, StringComparison.OrdinalIgnoreCase)
             || path.StartsWithSegments(AutomaticUpdatesDefaults.AutomaticUpdatesSwaggerRoute, StringComparison.OrdinalIgnoreCase))
            {
                // Returning without calling next ends the pipeline here, so no later middleware or
                // endpoint runs for these paths.
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }

            await next();
        });
    }

    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 11;
}
