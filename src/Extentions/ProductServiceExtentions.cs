/*
 * Extension methods that look up products by GTIN or by manufacturer part number. They resolve the
 * product repository from the engine's service locator on each call instead of using the extended
 * service. Both return lists because several non-deleted products may carry the same code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Extentions;

public static class ProductServiceExtentions
{
    /// <summary>
    /// Получить товары по GTIN
    /// </summary>
    /// <param name="productService"></param>
    /// <param name="gtin">Товар GTIN</param>
    /// <returns></returns>
    public static async Task<IList<Product>> GetProductByGtinAsync(this IProductService productService, string gtin)
    {
        var repository = EngineContext.Current.Resolve<IRepository<Product>>();
        // Soft-deleted products are excluded, so a GTIN held only by a product with Deleted set
        // gives an empty list.
        return await repository.Table
            .Where(c => c.Gtin == gtin && !c.Deleted)
            .ToListAsync();
    }

    /// <summary>
    /// Получить товары по MPN
    /// </summary>
    /// <param name="productService"></param>
    /// <param name="mpn">Товар MPN</param>
    /// <returns></returns>
    public static async Task<IList<Product>> GetProductByManufacturerPartNumberAsync(this IProductService productService, string mpn)
    {
        var repository = EngineContext.Current.Resolve<IRepository<Product>>();
        // The same Deleted exclusion applies here, and the match on ManufacturerPartNumber is
        // exact equality.
        return await repository.Table
            .Where(c => c.ManufacturerPartNumber == mpn && !c.Deleted)
            .ToListAsync();
    }
}
