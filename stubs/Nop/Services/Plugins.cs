// Stand-in of the host (nopCommerce): plugin descriptors from plugin.json, installed state in App_Data/plugins.json.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Nop.Core.Infrastructure;
using Nop.Data.Migrations;
using Nop.Services.Security;

namespace Nop.Services.Plugins
{
    public interface IPlugin
    {
        string GetConfigurationPageUrl();
        PluginDescriptor PluginDescriptor { get; set; }
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public interface IMiscPlugin : IPlugin
    {
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual string GetConfigurationPageUrl() => null;
        public virtual PluginDescriptor PluginDescriptor { get; set; }
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }

    /// <summary>What plugin.json says of a plugin, and whether it is installed.</summary>
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public string Version { get; set; }
        public string Folder { get; set; }
        public string FileName { get; set; }
        [JsonIgnore] public bool Installed { get; set; }
        [JsonIgnore] public string InstalledVersion { get; set; }
        [JsonIgnore] public Assembly Assembly { get; set; }
        [JsonIgnore] public Type PluginType { get; set; }

        public IPlugin Instance(IServiceProvider services)
        {
            var plugin = (IPlugin)ActivatorUtilities.CreateInstance(services, PluginType);
            plugin.PluginDescriptor = this;
            return plugin;
        }
    }

    public enum LoadPluginsMode { All, InstalledOnly, NotInstalledOnly }

    public interface IPluginService
    {
        Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly)
            where TPlugin : class, IPlugin;
    }

    public class PluginService : IPluginService
    {
        public Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly)
            where TPlugin : class, IPlugin =>
            Task.FromResult(PluginManager.Descriptors.FirstOrDefault(d => d.SystemName.Equals(systemName, StringComparison.OrdinalIgnoreCase)
                && typeof(TPlugin).IsAssignableFrom(d.PluginType)
                && (loadMode == LoadPluginsMode.All || d.Installed == (loadMode == LoadPluginsMode.InstalledOnly))));
    }

    /// <summary>Loads plugins and installs, updates and uninstalls them.</summary>
    public static class PluginManager
    {
        private class InstalledPlugin
        {
            public string SystemName { get; set; }
            public string Version { get; set; }
        }

        public static List<PluginDescriptor> Descriptors { get; } = [];

        private static string _stateFile;

        /// <summary>Reads every Plugins/*/plugin.json under the folder and loads its assembly.</summary>
        public static void Load(string binFolder, string stateFile)
        {
            _stateFile = stateFile;
            Descriptors.Clear();
            var pluginsFolder = Path.Combine(binFolder, "Plugins");
            if (Directory.Exists(pluginsFolder))
                foreach (var file in Directory.GetFiles(pluginsFolder, "plugin.json", SearchOption.AllDirectories))
                {
                    var descriptor = JsonConvert.DeserializeObject<PluginDescriptor>(File.ReadAllText(file));
                    descriptor.Assembly = Assembly.Load(Path.GetFileNameWithoutExtension(descriptor.FileName));
                    descriptor.PluginType = descriptor.Assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
                    Descriptors.Add(descriptor);
                }
            var installed = ReadState();
            foreach (var descriptor in Descriptors)
            {
                var state = installed.FirstOrDefault(p => p.SystemName == descriptor.SystemName);
                descriptor.Installed = state != null;
                descriptor.InstalledVersion = state?.Version;
            }
        }

        private static List<InstalledPlugin> ReadState() => File.Exists(_stateFile)
            ? JsonConvert.DeserializeObject<List<InstalledPlugin>>(File.ReadAllText(_stateFile)) ?? []
            : [];

        private static void SaveState()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_stateFile));
            File.WriteAllText(_stateFile, JsonConvert.SerializeObject(Descriptors.Where(d => d.Installed)
                .Select(d => new InstalledPlugin { SystemName = d.SystemName, Version = d.InstalledVersion }), Formatting.Indented));
        }

        public static async Task InstallAsync(PluginDescriptor descriptor, IServiceProvider services, MigrationManager migrationManager)
        {
            migrationManager.ApplyUpMigrations(descriptor.Assembly);
            await descriptor.Instance(services).InstallAsync();
            var permissionService = services.GetRequiredService<IPermissionService>();
            foreach (var type in descriptor.Assembly.GetTypes().Where(t => typeof(IPermissionConfigManager).IsAssignableFrom(t) && !t.IsAbstract))
                await permissionService.InsertPermissionsAsync((IPermissionConfigManager)Activator.CreateInstance(type));
            descriptor.Installed = true;
            descriptor.InstalledVersion = descriptor.Version;
            SaveState();
        }

        public static async Task UpdateAsync(PluginDescriptor descriptor, IServiceProvider services)
        {
            await descriptor.Instance(services).UpdateAsync(descriptor.InstalledVersion, descriptor.Version);
            descriptor.InstalledVersion = descriptor.Version;
            SaveState();
        }

        public static async Task UninstallAsync(PluginDescriptor descriptor, IServiceProvider services, MigrationManager migrationManager)
        {
            await descriptor.Instance(services).UninstallAsync();
            migrationManager.ApplyDownMigrations(descriptor.Assembly);
            descriptor.Installed = false;
            descriptor.InstalledVersion = null;
            SaveState();
        }

        /// <summary>At start: installs what is not installed, updates what plugin.json says is newer.</summary>
        public static async Task StartAsync(IServiceProvider services, MigrationManager migrationManager)
        {
            // Every descriptor missing from the state file is installed at start, and an installed
            // one is updated when its plugin.json Version is higher than the saved one, a missing
            // saved version counting as 0.0; nopCommerce installs at start only plugins an
            // administrator has marked for install.
            foreach (var descriptor in Descriptors)
            {
                if (!descriptor.Installed)
                    await InstallAsync(descriptor, services, migrationManager);
                else if (Version.Parse(descriptor.Version) > Version.Parse(descriptor.InstalledVersion ?? "0.0"))
                    await UpdateAsync(descriptor, services);
            }
        }
    }
}
