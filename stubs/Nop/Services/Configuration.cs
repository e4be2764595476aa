// Stand-in of the host (nopCommerce): settings stored as name/value rows in the Setting table.
using System.ComponentModel;
using System.Globalization;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Configuration
{
    public static class NopSettingsDefaults
    {
        public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.");
    }

    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        ISettings LoadSetting(Type type);
    }

    public class SettingService : ISettingService
    {
        private readonly IRepository<Setting> _settingRepository;

        public SettingService(IRepository<Setting> settingRepository) => _settingRepository = settingRepository;

        private static string Key(Type type, string property) => (type.Name + "." + property).ToLowerInvariant();

        private static IEnumerable<System.Reflection.PropertyInfo> Properties(Type type) =>
            type.GetProperties().Where(p => p.CanRead && p.CanWrite);

        public ISettings LoadSetting(Type type)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            var stored = _settingRepository.Table.Where(s => s.Name.StartsWith(type.Name.ToLower() + ".")).ToList()
                .GroupBy(s => s.Name).ToDictionary(g => g.Key, g => g.First().Value);
            foreach (var property in Properties(type))
            {
                if (!stored.TryGetValue(Key(type, property.Name), out var value))
                    continue;
                var converter = TypeDescriptor.GetConverter(property.PropertyType);
                if (converter.CanConvertFrom(typeof(string)))
                    property.SetValue(settings, converter.ConvertFromString(null, CultureInfo.InvariantCulture, value));
            }
            return settings;
        }

        /// <summary>
        /// storeId is ignored here and in SaveSettingAsync, so all stores share one set of rows;
        /// nopCommerce reads a store's own values with the shared ones as fallback, and saves per
        /// store.
        /// </summary>
        public Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() => Task.FromResult((T)LoadSetting(typeof(T)));

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in Properties(typeof(T)))
            {
                var key = Key(typeof(T), property.Name);
                var raw = property.GetValue(settings);
                var value = raw == null ? "" : TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(raw);
                var setting = _settingRepository.Table.FirstOrDefault(s => s.Name == key);
                if (setting == null)
                    await _settingRepository.InsertAsync(new Setting { Name = key, Value = value });
                else if (setting.Value != value)
                {
                    setting.Value = value;
                    await _settingRepository.UpdateAsync(setting);
                }
            }
        }

        public async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var keys = Properties(typeof(T)).Select(p => Key(typeof(T), p.Name)).ToList();
            await _settingRepository.DeleteAsync(_settingRepository.Table.Where(s => keys.Contains(s.Name)).ToList());
        }
    }
}
