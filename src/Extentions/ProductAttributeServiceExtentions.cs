/*
 * Extension methods that fetch product attribute combinations whose product id, GTIN or
 * manufacturer part number matches the argument. None of them uses the service instance it
 * extends: each call resolves the combination repository from the engine's service locator,
 * filters its table directly and materializes the result with ToListAsync. A list is returned
 * because several combinations can share a key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Extentions;

public static class ProductAttributeServiceExtentions
{
    public static async Task<IList<ProductAttributeCombination>> GetProductAttributeCombinationByProductIdAsync(this IProductAttributeService productAttributeService, string productId)
    {
        var repository = EngineContext.Current.Resolve<IRepository<ProductAttributeCombination>>();

        // A productId that does not parse as an integer, such as null, empty or "12a", returns an
        // empty list without querying. For example, "42" filters on ProductId == 42.
        if (!int.TryParse(productId, out var id))
            return new List<ProductAttributeCombination>();

        return await repository.Table.Where(c => c.ProductId == id).ToListAsync();
    }

    /// <summary>
    /// Получить комбинации атрибутов товаров по GTIN
    /// </summary>
    /// <param name="productAttributeService"></param>
    /// <param name="gtin">Товар GTIN</param>
    /// <returns></returns>
    public static async Task<IList<ProductAttributeCombination>> GetProductAttributeCombinationByGtinAsync(this IProductAttributeService productAttributeService, string gtin)
    {
        var repository = EngineContext.Current.Resolve<IRepository<ProductAttributeCombination>>();
        // The match is exact equality on Gtin. Unlike the product lookups, no Deleted filter is
        // applied, so every combination with an equal code is returned.
        return await repository.Table
            .Where(c => c.Gtin == gtin)
            .ToListAsync();
    }

    /// <summary>
    /// Получить комбинации атрибутов товаров по MPN
    /// </summary>
    /// <param name="productAttributeService"></param>
    /// <param name="mpn">Товар MPN</param>
    /// <returns></returns>
    public static async Task<IList<ProductAttributeCombination>> GetProductAttributeCombinationByManufacturerPartNumberAsync(this IProductAttributeService productAttributeService, string mpn)
    {
        var repository = EngineContext.Current.Resolve<IRepository<ProductAttributeCombination>>();
        // This query has the same shape as the GTIN lookup but compares ManufacturerPartNumber,
        // and it also applies no deleted filter.
        return await repository.Table
            .Where(c => c.ManufacturerPartNumber == mpn)
            .ToListAsync();
    }
}
