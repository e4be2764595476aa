/*
 * Adds the plugin's entries to the admin sidebar whenever the admin menu is built, but only for
 * users who hold the plugin's manage permission. It finds or creates a shared company-level parent
 * node under the root and places one plugin node beneath it. Under that node it adds three links:
 * configuration, import templates and import history. Titles come from localization resources, so
 * the alphabetical order of siblings depends on the current language.
 */
using MelveVo.Plugin.Feed.AutomaticUpdates.Security;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Infrastructure;

/// <summary>
/// Represents admin menu created event consumer
/// </summary>
/// <remarks>
/// Constructor
/// </remarks>
/// <param name="localizationService">Localization service</param>
/// <param name="permissionService">Permission service</param>
public class AdminMenuCreatedEventConsumer(ILocalizationService localizationService, IPermissionService permissionService) : IConsumer<AdminMenuCreatedEvent>
{
    #region Fields

    private readonly ILocalizationService _localizationService = localizationService;
    private readonly IPermissionService _permissionService = permissionService;

    #endregion

    #region Methods

    /// <summary>
    /// Handle admin menu created event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
    {
        // The null-conditional check covers both a null event and a null root, and in either case
        // the menu is left unchanged.
        if (eventMessage?.RootMenuItem == null)
            return;

        if (!await _permissionService.AuthorizeAsync(AutomaticUpdatesPermission.PLUGIN_MANAGE))
            return;

        var rootNode = eventMessage.RootMenuItem;

        // The parent is matched by SystemName, so a node with this name that was already added is
        // reused instead of a duplicate being created. Its literal Title is not localized here.
        var companyNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == AutomaticUpdatesDefaults.CompanyTitle);
        if (companyNode == null)
        {
            companyNode = new AdminMenuItem
            {
                Visible = true,
                SystemName = AutomaticUpdatesDefaults.CompanyTitle,
                Title = "Company.Title",
                IconClass = "far fa-dot-circle",
            };

            rootNode.ChildNodes.Add(companyNode);
        }

        var pluginMenuItem = new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("Admin.ZENDATRA.AutomaticUpdates.ZENDATRA_AutomaticUpdates"),
            Visible = true,
            SystemName = AutomaticUpdatesPermission.PLUGIN_MANAGE,
            IconClass = "far fa-dot-circle",
        };

        companyNode.ChildNodes.Add(pluginMenuItem);

        // Sorting after the add places the plugin item by localized title among its siblings. The
        // links added below still show, because pluginMenuItem is the same object held by the new
        // list.
        companyNode.ChildNodes = companyNode.ChildNodes
            .OrderBy(p => p.Title)
            .ToList();

        var pluginMenuItemConfiguration = new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("Admin.ZENDATRA.AutomaticUpdates.AdminMenu.ConfigurePlugin"),
            Url = "~/Admin/AutomaticUpdates/Configure",
            Visible = true,
            SystemName = $"{PluginLog.SystemName}.Configure",
            IconClass = "far fa-circle",
        };

        // Child links appear in the order they are added here, because only the company node's
        // children are sorted.
        pluginMenuItem.ChildNodes.Add(pluginMenuItemConfiguration);

        var ConfigurationUpdatesProducts = new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("Admin.ZENDATRA.AutomaticUpdates.Menu.ConfigurationUpdateProducts"),
            Url = "~/Admin/AutomaticUpdates/ImportTemplate",
            Visible = true,
            SystemName = $"{PluginLog.SystemName}.ImportTemplate",
            IconClass = "far fa-circle",
        };

        pluginMenuItem.ChildNodes.Add(ConfigurationUpdatesProducts);


        var updateProductHistory = new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("Admin.ZENDATRA.AutomaticUpdates.Menu.updateProductHistory"),
            Url = "~/Admin/AutomaticUpdates/ImportHistory",
            Visible = true,
            SystemName = $"{PluginLog.SystemName}.UpdateProductHistory",
            IconClass = "far fa-circle",
        };

        pluginMenuItem.ChildNodes.Add(updateProductHistory);

    }

    #endregion
}
