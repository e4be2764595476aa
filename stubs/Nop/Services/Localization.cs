// Stand-in of the host (nopCommerce): one language; resources are name/value rows, names compared case-insensitively.
using Microsoft.AspNetCore.Mvc.Rendering;
using LinqToDB.Async;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Localization;

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct;
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
        Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
    }

    public class LocalizationService : ILocalizationService
    {
        public const int LanguageId = 1;
        private readonly IRepository<LocaleStringResource> _repository;

        public LocalizationService(IRepository<LocaleStringResource> repository) => _repository = repository;

        public async Task<string> GetResourceAsync(string resourceKey)
        {
            var key = (resourceKey ?? "").Trim().ToLowerInvariant();
            var resource = await _repository.Table.FirstOrDefaultAsync(r => r.ResourceName == key);
            return resource?.ResourceValue ?? resourceKey;
        }

        public async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct
        {
            var key = $"Enums.{typeof(TEnum)}.{enumValue}";
            var value = await GetResourceAsync(key);
            // An enum value with no resource shows its plain name; nopCommerce splits such a name
            // into words at its capital letters.
            return value == key ? enumValue.ToString() : value;
        }

        /// <summary>
        /// Existing rows are matched by name whatever their language, and a null languageId inserts
        /// for language 1 only; nopCommerce works per language and, given null, covers every
        /// language.
        /// </summary>
        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
        {
            var existing = _repository.Table.ToList().GroupBy(r => r.ResourceName).ToDictionary(g => g.Key, g => g.First());
            foreach (var (name, value) in resources)
            {
                var key = name.Trim().ToLowerInvariant();
                if (!existing.TryGetValue(key, out var resource))
                    await _repository.InsertAsync(new LocaleStringResource { LanguageId = languageId ?? LanguageId, ResourceName = key, ResourceValue = value });
                else if (resource.ResourceValue != value)
                {
                    resource.ResourceValue = value;
                    await _repository.UpdateAsync(resource);
                }
            }
        }

        /// <summary>
        /// languageId is ignored in both delete overloads, so matching rows of every language are
        /// removed.
        /// </summary>
        public async Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null)
        {
            var keys = resourceNames.Select(n => n.Trim().ToLowerInvariant()).ToList();
            await _repository.DeleteAsync(_repository.Table.Where(r => keys.Contains(r.ResourceName)).ToList());
        }

        public async Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
        {
            var prefix = resourceNamePrefix.Trim().ToLowerInvariant();
            await _repository.DeleteAsync(_repository.Table.Where(r => r.ResourceName.StartsWith(prefix)).ToList());
        }
    }
}

namespace Nop.Services
{
    public static class EnumExtensions
    {
        /// <summary>The values of an enum as a select list, localized.</summary>
        public static async Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true) where TEnum : struct
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var items = new List<object>();
            foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
                items.Add(new { ID = Convert.ToInt32(value), Name = await localizationService.GetLocalizedEnumAsync(value) });
            return new SelectList(items, "ID", "Name", markCurrentAsSelected ? Convert.ToInt32(enumObj) : null);
        }
    }
}
