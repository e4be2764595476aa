// Stand-in of the host (nopCommerce): the admin area's base controller, mapping extensions, warnings and select lists.
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Controllers
{
    [Area("Admin")]
    public abstract class BaseAdminController : Controller
    {
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    /// <summary>Maps entities, models and settings with the profiles' configuration.</summary>
    public static class MappingExtensions
    {
        public static TModel ToModel<TModel>(this BaseEntity entity) where TModel : BaseNopEntityModel =>
            entity.Adapt(entity.GetType(), typeof(TModel), AutoMapperConfiguration.Config) as TModel;

        public static TEntity ToEntity<TEntity>(this BaseNopEntityModel model) where TEntity : BaseEntity =>
            model.Adapt(model.GetType(), typeof(TEntity), AutoMapperConfiguration.Config) as TEntity;

        public static TEntity ToEntity<TEntity, TModel>(this TModel model, TEntity entity) where TEntity : BaseEntity where TModel : BaseNopEntityModel =>
            model.Adapt(entity, AutoMapperConfiguration.Config);

        public static TModel ToSettingsModel<TModel>(this ISettings settings) where TModel : BaseNopModel, ISettingsModel =>
            settings.Adapt(settings.GetType(), typeof(TModel), AutoMapperConfiguration.Config) as TModel;

        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings) where TSettings : class, ISettings
            where TModel : BaseNopModel, ISettingsModel =>
            model.Adapt(settings, AutoMapperConfiguration.Config);
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel { Pass, Recommendation, CopyrightRemovalKey, Warning, Fail }

    public record SystemWarningModel : BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    /// <summary>Published when the warnings page is built, so plugins can add theirs.</summary>
    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = [];
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    public interface IBaseAdminModelFactory
    {
        Task PrepareWarehousesAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
        Task PrepareManufacturersAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
        Task PrepareVendorsAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
    }

    public class BaseAdminModelFactory : IBaseAdminModelFactory
    {
        private readonly IRepository<Warehouse> _warehouseRepository;
        private readonly IRepository<Manufacturer> _manufacturerRepository;
        private readonly IRepository<Vendor> _vendorRepository;

        public BaseAdminModelFactory(IRepository<Warehouse> warehouseRepository, IRepository<Manufacturer> manufacturerRepository,
            IRepository<Vendor> vendorRepository)
        {
            _warehouseRepository = warehouseRepository;
            _manufacturerRepository = manufacturerRepository;
            _vendorRepository = vendorRepository;
        }

        private static void Prepare(IList<SelectListItem> items, IEnumerable<(int Id, string Name)> values, bool withSpecialDefaultItem, string defaultItemText)
        {
            // The default item's text falls back to a fixed "All" in this stub, where nopCommerce
            // reads the locale resource Admin.Common.All; the value "0" is the same in both.
            if (withSpecialDefaultItem)
                items.Insert(0, new SelectListItem(defaultItemText ?? "All", "0"));
            foreach (var (id, name) in values)
                items.Add(new SelectListItem(name, id.ToString()));
        }

        public async Task PrepareWarehousesAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null) =>
            Prepare(items, (await _warehouseRepository.GetAllAsync(q => q.OrderBy(w => w.Name))).Select(w => (w.Id, w.Name)), withSpecialDefaultItem, defaultItemText);

        public async Task PrepareManufacturersAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null) =>
            Prepare(items, (await _manufacturerRepository.GetAllAsync(q => q.Where(m => !m.Deleted).OrderBy(m => m.Name))).Select(m => (m.Id, m.Name)), withSpecialDefaultItem, defaultItemText);

        public async Task PrepareVendorsAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null) =>
            Prepare(items, (await _vendorRepository.GetAllAsync(q => q.Where(v => !v.Deleted).OrderBy(v => v.Name))).Select(v => (v.Id, v.Name)), withSpecialDefaultItem, defaultItemText);
    }
}
