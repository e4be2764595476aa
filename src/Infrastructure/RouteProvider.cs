using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Infrastructure;

/// <summary>
/// Represents the plugin's routes: the admin menu's pages, the configuration page and the task endpoint
/// </summary>
public class RouteProvider : IRouteProvider
{
    /// <summary>
    /// Register routes
    /// </summary>
    /// <param name="endpointRouteBuilder">Route builder</param>
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        endpointRouteBuilder.MapControllerRoute(PluginLog.SystemName + ".Configure", "Admin/AutomaticUpdates/Configure",
            new { controller = "AutomaticUpdatesSettings", action = "Configure", area = "Admin" });

        endpointRouteBuilder.MapControllerRoute(PluginLog.SystemName + ".ConfigurationPage", "AutomaticUpdates/Configure",
            new { controller = "AutomaticUpdatesSettings", action = "Configure", area = "Admin" });

        endpointRouteBuilder.MapControllerRoute(PluginLog.SystemName + ".ImportTemplate", "Admin/AutomaticUpdates/ImportTemplate",
            new { controller = "AutomaticUpdates", action = "List", area = "Admin" });

        endpointRouteBuilder.MapControllerRoute(PluginLog.SystemName + ".ImportHistory", "Admin/AutomaticUpdates/ImportHistory",
            new { controller = "AutomaticUpdates", action = "LogList", area = "Admin" });

        endpointRouteBuilder.MapControllerRoute(PluginLog.SystemName + ".RunTask", "Plugins/AutomaticUpdates/RunTask",
            new { controller = "AutomaticUpdatesTask", action = "RunTask" });
    }

    /// <summary>
    /// Gets a priority of route provider
    /// </summary>
    public int Priority => 0;
}
