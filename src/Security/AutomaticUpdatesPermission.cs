using System.Collections.Generic;
using Nop.Core.Domain.Customers;
using Nop.Services.Security;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Security;

/// <summary>
/// Permission tree configuration
/// </summary>
public class AutomaticUpdatesPermission
{
    /// <summary>
    /// Access to Plugin, Create, Edit and Delete
    /// </summary>
    public const string PLUGIN_MANAGE = "MelveVo.AutomaticUpdates";

}
/// <summary>
/// Represents a permission provider
/// </summary>
public class PluginPermissionConfigManager : IPermissionConfigManager
{
    /// <summary>
    /// Gets configuration of permissions
    /// </summary>
    public IList<PermissionConfig> AllConfigs
    {
        get
        {
            return new List<PermissionConfig>
            {
                new(
                    AutomaticUpdatesPermission.PLUGIN_MANAGE,
                    "AutomaticUpdates",
                    "AutomaticUpdates",
                    [NopCustomerDefaults.AdministratorsRoleName]
                )
            };
        }
    }
}
