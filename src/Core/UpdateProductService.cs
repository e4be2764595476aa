/*
 * Applies one imported row to an existing catalog product: prices, stock quantities and a tier
 * price, and then, when no product matched or the product manages stock by attributes, the
 * quantity and overridden price of matching attribute combinations. ImportEntityAsync is the entry
 * point. It calls FindEntityAsync, which looks up candidates by the template's key type and
 * narrows them with FilterEntitiesAsync. AdjustInventoryAsync runs after a stock change to toggle
 * the buy buttons or the published flag. Product edits are made in memory and saved with a single
 * UpdateProductAsync call, and only if some value actually differed. The set of products whose
 * tier prices were already cleared lives on the instance, so clearing happens once per product for
 * as long as this object is reused.
 */
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Extentions;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using System.Text;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core
{
    /// <summary>
    /// Represents a product service
    /// </summary>
    public class UpdateProductService : IUpdateProductService
    {
        #region Fields

        private readonly IProductService _productService;
        private readonly IManufacturerService _manufacturerService;
        private readonly ILocalizationService _localizationService;
        private readonly IProductAttributeService _productAttributeService;
        private readonly IBackInStockSubscriptionService _backInStockSubscriptionService;
        /// <summary>
        /// Writes the debug messages; it is only called through LogDebugInfoMessageAsync.
        /// </summary>
        private readonly ZENDATRALogger _zendatraLogger;

        /// <summary>
        /// Read once from settings in the constructor. It gates all debug logging, including
        /// building the per-row summary in ImportEntityAsync.
        /// </summary>
        private bool _showDebugInfo;
        /// <summary>
        /// Read once in the constructor. When false, the pre-update total stock is never fetched
        /// and no back-in-stock mail is sent.
        /// </summary>
        private readonly bool _sendBackInStockNotifications;

        /// <summary>
        /// Ids of products whose tier prices were already deleted by this instance. A second row
        /// for the same product then keeps the tier price the first row inserted instead of wiping
        /// it again.
        /// </summary>
        private List<int> _clearedTierPriceIdList = new List<int>();

        #endregion

        #region Ctor

        /// <summary>
        /// The services come from dependency injection, but the plugin settings are resolved from
        /// the engine container at construction. Their values are copied into fields, so later
        /// settings changes are not seen by this instance.
        /// </summary>
        public UpdateProductService(IProductService productService,
            IManufacturerService manufacturerService,
            IProductAttributeService productAttributeService,
            ILocalizationService localizationService,
            IBackInStockSubscriptionService backInStockSubscriptionService,
            ZENDATRALogger zendatraLogger)
        {
            _productService = productService;
            _manufacturerService = manufacturerService;
            _productAttributeService = productAttributeService;
            _localizationService = localizationService;
            _backInStockSubscriptionService = backInStockSubscriptionService;
            _zendatraLogger = zendatraLogger;

            // Both flags are booleans copied here. They are not re-read per row.
            var importSettings = EngineContext.Current.Resolve<AutomaticUpdatesSettings>();
            _showDebugInfo = importSettings.showDebugInfo;
            _sendBackInStockNotifications = importSettings.SendBackInStockNotifications;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Log message if debug info is enabled
        /// </summary>
        /// <param name="message">Message text</param>
        private async Task LogDebugInfoMessageAsync(string message)
        {
            // Does nothing when debug info is off, so callers can log freely without checking the
            // flag.
            if (_showDebugInfo)
                await _zendatraLogger.LogMessageAsync(message);
        }

        /// <summary>
        /// Process product items
        /// </summary>
        /// <param name="importTemplate">Import template</param>
        /// <param name="row">Record item</param>
        /// <returns>Task with flag specifying whether product was updated</returns>
        public virtual async Task<(bool IsImported, string ErrorMessage)> ImportEntityAsync(UpdateTemplate importTemplate, RowItem row)
        {
            await LogDebugInfoMessageAsync($"found entity with key: {row.Key}");
            // FindEntityAsync returns an error only for Id keys that fail to parse or parse to
            // zero. That aborts the row with false. A null product with no error is not a failure:
            // it falls through to the attribute-combination path below.
            var (product, errorMessage) = await FindEntityAsync(importTemplate, row.Key);
            if (!String.IsNullOrWhiteSpace(errorMessage))
                return (false, errorMessage);

            var isImported = false;

            // Null here means nothing matched the key, or every match was removed by the template
            // filters.
            if (product != null)
            {
                // Builds one multi-line message listing only the values the row actually supplies,
                // so absent columns leave no noise in the log.
                if (_showDebugInfo)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine($"product with id {product.Id} found, name: {product.Name}");
                    if (row.Price != null)
                        sb.AppendLine($"import price: {row.Price.Value}");
                    if (row.OldPrice != null)
                        sb.AppendLine($"import old-price: {row.OldPrice.Value}");
                    if (row.ProductCost != null)
                        sb.AppendLine($"import product cost: {row.ProductCost.Value}");
                    if (row.BasepriceAmount != null)
                        sb.AppendLine($"import base price amount: {row.BasepriceAmount.Value}");
                    if (row.BasepriceBaseAmount != null)
                        sb.AppendLine($"import base price base amount: {row.BasepriceBaseAmount.Value}");
                    if (row.HasOverriddenPrice)
                        sb.AppendLine($"import overridden price: {row.OverriddenPrice}");
                    if (row.Quantity != null)
                        sb.AppendLine($"import quantity: {row.Quantity.Value}");
                    if (row.WarehouseId != null)
                        sb.AppendLine($"import warehouse id: {row.WarehouseId.Value}");
                    if (row.WarehouseReservedQuantity != null)
                        sb.AppendLine($"import warehouse reserved qty: {row.WarehouseReservedQuantity.Value}");
                    if (row.TierPrice_Price != null && row.TierPrice_Quantity != null)
                        sb.AppendLine($"import tier price: {row.TierPrice_Price.Value} for {row.TierPrice_Quantity.Value}");
                    await LogDebugInfoMessageAsync(sb.ToString());
                }

                // Deletes every existing tier price of the product, but only the first time the
                // product is seen. This deletion alone does not set isImported, so it does not by
                // itself cause a product save.
                if (importTemplate.RemoveTierPrices && !_clearedTierPriceIdList.Any(p => p == product.Id))
                {
                    var productTierPrices = await _productService.GetTierPricesByProductAsync(product.Id);
                    foreach (var productTierPrice in productTierPrices)
                        await _productService.DeleteTierPriceAsync(productTierPrice);

                    _clearedTierPriceIdList.Add(product.Id);
                }

                // These locals carry stock details from the inventory step to the history and
                // notification step after the save. warehouseId stays 0 when the row has no stock
                // values.
                var warehouseId = 0;
                var importStockQuantity = false;
                var stockQuantity = 0;
                var oldStockQuantity = 0;
                var prevTotalStockQuantity = 0;
                // Each price field is written only if the row supplies it and it differs. For
                // example, row price 10 against product price 10 changes nothing and leaves
                // isImported false.
                if (row.Price != null && product.Price != row.Price.Value)
                {
                    isImported = true;
                    product.Price = row.Price.Value;
                }

                if (row.OldPrice != null && product.OldPrice != row.OldPrice.Value)
                {
                    isImported = true;
                    product.OldPrice = row.OldPrice.Value;
                }

                if (row.ProductCost != null && product.ProductCost != row.ProductCost.Value)
                {
                    isImported = true;
                    product.ProductCost = row.ProductCost.Value;
                }

                if (row.BasepriceAmount != null && product.BasepriceAmount != row.BasepriceAmount.Value)
                {
                    isImported = true;
                    product.BasepriceAmount = row.BasepriceAmount.Value;
                }

                if (row.BasepriceBaseAmount != null && product.BasepriceBaseAmount != row.BasepriceBaseAmount.Value)
                {
                    isImported = true;
                    product.BasepriceBaseAmount = row.BasepriceBaseAmount.Value;
                }

                // Either a quantity or a reserved quantity in the row is enough to enter stock
                // handling. Reserved quantity is used only in the multi-warehouse branch.
                if (row.Quantity != null || row.WarehouseReservedQuantity != null)
                {
                    // A warehouse in the row overrides the template's warehouse. 0 means no
                    // warehouse was specified.
                    warehouseId = row.WarehouseId != null ? (int)row.WarehouseId : importTemplate.WarehouseId;

                    // The total is taken before any change, so the notification check can tell
                    // whether the product was out of stock (total of 0 or less) before this row.
                    if (_sendBackInStockNotifications)
                        prevTotalStockQuantity = await _productService.GetTotalStockQuantityAsync(product);

                    if (product.UseMultipleWarehouses)
                    {
                        // With multiple warehouses but no warehouse id, no inventory record can be
                        // chosen, so stock is left untouched.
                        if (warehouseId > 0)
                        {
                            var hasUpdateWarehouseInventory = false;

                            var allPwis = await _productService.GetAllProductWarehouseInventoryRecordsAsync(product.Id);
                            var pwi = allPwis.FirstOrDefault(w => w.WarehouseId == warehouseId);
                            // No record exists for this warehouse yet, so one is created with
                            // missing values as 0. oldStockQuantity stays 0, so the history entry
                            // records the whole new quantity as the change.
                            if (pwi == null)
                            {
                                pwi = new ProductWarehouseInventory
                                {
                                    WarehouseId = warehouseId,
                                    ProductId = product.Id,
                                    StockQuantity = row.Quantity ?? 0,
                                    ReservedQuantity = row.WarehouseReservedQuantity ?? 0
                                };

                                await _productService.InsertProductWarehouseInventoryAsync(pwi);

                                hasUpdateWarehouseInventory = true;
                            }
                            else
                            {
                                // Kept so the history entry can record the difference. For
                                // example, old 5 and new 12 gives +7.
                                oldStockQuantity = pwi.StockQuantity;

                                if (row.Quantity != null && pwi.StockQuantity != row.Quantity.Value)
                                {
                                    pwi.StockQuantity = row.Quantity.Value;
                                    hasUpdateWarehouseInventory = true;
                                }

                                if (row.WarehouseReservedQuantity != null && pwi.ReservedQuantity != row.WarehouseReservedQuantity.Value)
                                {
                                    pwi.ReservedQuantity = row.WarehouseReservedQuantity.Value;
                                    hasUpdateWarehouseInventory = true;
                                }

                                if (hasUpdateWarehouseInventory)
                                    await _productService.UpdateProductWarehouseInventoryAsync(pwi);
                            }

                            // A new record always counts as a change here. An existing record
                            // counts only if the quantity or reserved value differed.
                            if (hasUpdateWarehouseInventory)
                            {
                                isImported = true;

                                // The history uses this warehouse's quantity, not the product's
                                // total across warehouses.
                                stockQuantity = pwi.StockQuantity;
                                importStockQuantity = true;

                                // Runs after the warehouse record is written, so the low-stock
                                // check sees the new total. Its flag changes are persisted by the
                                // product save below.
                                await AdjustInventoryAsync(product);
                            }
                        }
                    }
                    else
                    {
                        // Products that manage stock by attributes keep their product-level
                        // quantity. Their combinations are updated further down instead.
                        if (product.ManageInventoryMethod != ManageInventoryMethod.ManageStockByAttributes)
                        {
                            if (row.Quantity != null && product.StockQuantity != row.Quantity.Value)
                            {
                                // The row is applied only if it targets the product's own
                                // warehouse or names none. Otherwise the quantity is ignored for
                                // this product.
                                if (product.WarehouseId == warehouseId || warehouseId == 0)
                                {
                                    oldStockQuantity = product.StockQuantity;
                                    product.StockQuantity = row.Quantity.Value;
                                    isImported = true;

                                    stockQuantity = product.StockQuantity;
                                    importStockQuantity = true;

                                    // Called after StockQuantity is assigned in memory, so the
                                    // low-stock decision uses the imported value.
                                    await AdjustInventoryAsync(product);
                                }
                            }
                        }
                    }
                }

                // Both a tier price and a tier quantity are required. isImported is set even if
                // the price ends up unchanged, so the product is saved anyway.
                if (row.TierPrice_Price != null && row.TierPrice_Quantity != null)
                {
                    isImported = true;
                    // An existing tier matches only on exact quantity, store, customer role, start
                    // date and end date. A missing store id is compared as 0, and the nullable
                    // values must match exactly, including both being null.
                    var tierPrice = (await _productService.GetTierPricesByProductAsync(product.Id))
                        .FirstOrDefault(t =>
                            t.Quantity == row.TierPrice_Quantity.Value &&
                            t.StoreId == row.TierPrice_StoreId.GetValueOrDefault() &&
                            t.CustomerRoleId == row.TierPrice_CustomerRoleId &&
                            t.StartDateTimeUtc == row.TierPrice_StartDateTimeUtc &&
                            t.EndDateTimeUtc == row.TierPrice_EndDateTimeUtc
                        );

                    if (tierPrice != null)
                    {
                        // A matching tier keeps its identity and gets only the new price.
                        tierPrice.Price = row.TierPrice_Price.Value;
                        await _productService.UpdateTierPriceAsync(tierPrice);
                    }
                    else
                    {
                        // No matching tier exists, so a new one is inserted with the same
                        // defaulting of a missing store to 0.
                        tierPrice = new TierPrice
                        {
                            ProductId = product.Id,
                            Price = row.TierPrice_Price.Value,
                            Quantity = row.TierPrice_Quantity.Value,
                            StoreId = row.TierPrice_StoreId.GetValueOrDefault(),
                            CustomerRoleId = row.TierPrice_CustomerRoleId,
                            StartDateTimeUtc = row.TierPrice_StartDateTimeUtc,
                            EndDateTimeUtc = row.TierPrice_EndDateTimeUtc
                        };

                        await _productService.InsertTierPriceAsync(tierPrice);
                    }
                }

                if (isImported)
                {
                    // The single save for all product-level edits, including publish and button
                    // flags set by AdjustInventoryAsync.
                    await _productService.UpdateProductAsync(product);

                    if (importStockQuantity)
                    {
                        // stockQuantity is the new quantity for the warehouse or the product. With
                        // old 3 and new 0, the entry records −3.
                        var quantityChange = stockQuantity - oldStockQuantity;
                        await _productService.AddStockQuantityHistoryEntryAsync(product, quantityChange, stockQuantity,
                            warehouseId, await _localizationService.GetResourceAsync("Admin.StockQuantityHistory.Messages.ImportEditProduct"));

                        // Total stock is re-read after the save. It must be above zero, and the
                        // product must manage plain stock with backorders off and subscriptions
                        // allowed.
                        var sendNotification = _sendBackInStockNotifications
                            && product.ManageInventoryMethod == ManageInventoryMethod.ManageStock
                            && product.BackorderMode == BackorderMode.NoBackorders
                            && product.AllowBackInStockSubscriptions
                            && (await _productService.GetTotalStockQuantityAsync(product)) > 0;

                        // Mail is sent only on a transition from a total of 0 or less to above 0,
                        // and only for a published, non-deleted product. When notifications are
                        // off, prevTotalStockQuantity stays 0, but sendNotification is already
                        // false.
                        if (sendNotification && prevTotalStockQuantity <= 0 && product.Published && !product.Deleted)
                            await _backInStockSubscriptionService.SendNotificationsToSubscribersAsync(product);
                    }
                }
            }

            //update product attribute values
            if (product is not null && product.ManageInventoryMethod != ManageInventoryMethod.ManageStockByAttributes)
                return (isImported, errorMessage);

            // Execution reaches this point only when no product matched or the product manages
            // stock by attributes. Combinations are touched only if the row carries a quantity or
            // an overridden price.
            if (row.Quantity == null && !row.HasOverriddenPrice)
                return (isImported, errorMessage);

            // Combinations are looked up with the same key type as products. A key type not listed
            // below leaves the list empty, and the method returns the current result.
            var combinations = new List<ProductAttributeCombination>();

            if (importTemplate.ProductKey == ProductKey.Sku)
            {
                // A SKU lookup yields at most one combination. The other key types may yield
                // several.
                var productAttributeCombination = await _productAttributeService.GetProductAttributeCombinationBySkuAsync(row.Key);

                if (productAttributeCombination != null)
                    combinations.Add(productAttributeCombination);
            }
            else if (importTemplate.ProductKey == ProductKey.Id)
            {
                combinations.AddRange(await _productAttributeService.GetProductAttributeCombinationByProductIdAsync(row.Key));
            }
            else if (importTemplate.ProductKey == ProductKey.Gtin)
            {
                combinations.AddRange(await _productAttributeService.GetProductAttributeCombinationByGtinAsync(row.Key));
            }
            else if (importTemplate.ProductKey == ProductKey.ManufacturerPartNumber)
            {
                combinations.AddRange(await _productAttributeService.GetProductAttributeCombinationByManufacturerPartNumberAsync(row.Key));
            }

            await LogDebugInfoMessageAsync($"Found {combinations.Count} combinations for key {row.Key}");

            foreach (var combination in combinations)
            {
                // Each combination's parent product is loaded and passed through the same template
                // filters as products. Deleted or filtered-out parents are skipped.
                var productOfCombination = await _productService.GetProductByIdAsync(combination.ProductId);
                //filter (vendor, manufacturer, etc)
                if (productOfCombination == null ||
                    !(await FilterEntitiesAsync(importTemplate, new List<Product>() { productOfCombination })).Any())
                    continue;

                var importStockQuantity = false;
                var importOverriddenPrice = false;

                // The combination's own quantity before the change, used to compute the history
                // delta below.
                var prevTotalStockQuantity = combination.StockQuantity;

                // The debug line is written only when the quantity actually changes, not for every
                // combination found.
                if (row.Quantity != null && combination.StockQuantity != row.Quantity.Value)
                {
                    await LogDebugInfoMessageAsync($"Found combination with id {combination.Id} for product with id {combination.ProductId}");
                    combination.StockQuantity = row.Quantity.Value;
                    importStockQuantity = true;
                }
                if (row.HasOverriddenPrice && combination.OverriddenPrice != row.OverriddenPrice)
                {
                    combination.OverriddenPrice = row.OverriddenPrice;
                    importOverriddenPrice = true;
                }

                // A combination is saved once, even when both its quantity and its overridden
                // price changed.
                if (importStockQuantity || importOverriddenPrice)
                {
                    await _productAttributeService.UpdateProductAttributeCombinationAsync(combination);
                    isImported = true;
                }

                //register history
                if (importStockQuantity)
                {
                    // The history entry uses warehouse 0 and the combination id. A failure here is
                    // swallowed, so the remaining combinations and the row result are unaffected.
                    try
                    {
                        await _productService.AddStockQuantityHistoryEntryAsync(productOfCombination,
                            combination.StockQuantity - prevTotalStockQuantity, combination.StockQuantity, 0, await _localizationService.GetResourceAsync("Admin.StockQuantityHistory.Messages.ImportEditProduct"), combination.Id);
                    }
                    catch
                    {
                    }
                }
            }

            // isImported is true if the product or any combination was changed. errorMessage is
            // empty on every path that reaches here.
            return (isImported, errorMessage);
        }

        /// <summary>
        /// Find product
        /// </summary>
        /// <param name="importTemplate">Import template</param>
        /// <param name="productKey">Product key</param>
        /// <returns>Task with entity</returns>
        private async Task<(Product product, string errorMessage)> FindEntityAsync(UpdateTemplate importTemplate, string productKey)
        {
            // Only one of the key branches below runs, because the template names a single key
            // type.
            var foundProducts = new List<Product>();
            var messageError = string.Empty;

            await LogDebugInfoMessageAsync($"Start find entity with key: {productKey}");

            if (importTemplate.ProductKey == ProductKey.Id)
            {
                // An Id key must parse to a nonzero integer. "abc" and "0" both return no product
                // with the same message.
                var idResult = int.TryParse(productKey, out var productId);
                if (!idResult)
                {
                    messageError = $"Can not find product with product key {productKey}, can not parse to integer";
                    return (null, messageError);
                }

                if (productId == 0)
                {
                    messageError = $"Can not find product with product key {productKey}, can not parse to integer";
                    return (null, messageError);
                }

                var product = await _productService.GetProductByIdAsync(productId);
                if (product is not null)
                    foundProducts.Add(product);
            }

            if (importTemplate.ProductKey == ProductKey.Sku)
            {
                // A SKU lookup returns one product or none.
                var product = await _productService.GetProductBySkuAsync(productKey);
                if (product is not null)
                    foundProducts.Add(product);
            }

            if (importTemplate.ProductKey == ProductKey.Gtin)
            {
                // GTIN and manufacturer part number can match several products. All of them are
                // collected for filtering.
                foundProducts.AddRange(await _productService.GetProductByGtinAsync(productKey));
            }

            if (importTemplate.ProductKey == ProductKey.ManufacturerPartNumber)
            {
                foundProducts.AddRange(await _productService.GetProductByManufacturerPartNumberAsync(productKey));
            }

            if (_showDebugInfo)
            {
                await LogDebugInfoMessageAsync($"Found {foundProducts.Count()} products by key {productKey}");
            }

            // Filtering happens after the lookup, so debug output can show the count both before
            // and after.
            foundProducts = await FilterEntitiesAsync(importTemplate, foundProducts);

            if (_showDebugInfo)
            {
                await LogDebugInfoMessageAsync($"Found {foundProducts.Count()} products by key {productKey} after filter");
            }

            // Only the first remaining product is used, and further matches are ignored. The
            // message stays empty when nothing was found, so callers treat that case as "no
            // product" rather than an error.
            return (foundProducts.FirstOrDefault(), messageError);
        }

        /// <summary>
        /// Filter entities by criteria in the template
        /// </summary>
        /// <param name="importTemplate">Import template</param>
        /// <param name="products">Found products</param>
        /// <returns>Task with filtered entities</returns>
        private async Task<List<Product>> FilterEntitiesAsync(UpdateTemplate importTemplate, List<Product> products)
        {
            // Deleted products are always removed, whatever the template settings.
            products = products.Where(p => !p.Deleted).ToList();

            // The early return avoids a manufacturer query with an empty id array.
            if (!products.Any())
                return products;

            if (importTemplate.ManufacturerId > 0)
            {
                //load products IDs for specific manufacturer one time (performance optimization)
                var pmIds = await _manufacturerService.GetProductManufacturerIdsAsync(products.Select(p => p.Id).Distinct().ToArray());

                // A product with no manufacturer mapping is dropped, as is one whose mappings do
                // not include the template manufacturer.
                products = products.Where(p => pmIds.TryGetValue(p.Id, out var productManufacturerIds) &&
                                               productManufacturerIds.Contains(importTemplate.ManufacturerId)).ToList();
            }

            // A vendor id of 0 or less disables this filter. Otherwise the product's vendor must
            // match exactly.
            if (importTemplate.VendorId > 0)
                products = products.Where(p => p.VendorId == importTemplate.VendorId).ToList();

            // Multi-warehouse products always pass, because the warehouse record is chosen later
            // in ImportEntityAsync. Single-warehouse products must sit in the template warehouse.
            if (importTemplate.WarehouseId > 0)
                products = products.Where(p => p.UseMultipleWarehouses || p.WarehouseId == importTemplate.WarehouseId).ToList();

            return products;
        }

        /// <summary>
        /// Switch product to unpublish or publish when inventory is reached the minimum stock qty
        /// </summary>
        /// <param name="product">Product</param>
        private async Task AdjustInventoryAsync(Product product)
        {
            // Only products that manage plain stock are adjusted. Attribute-managed products and
            // products without inventory tracking are left alone.
            if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock)
            {
                // For multi-warehouse products this total includes the warehouse record written
                // just before the call.
                var stockQuantity = await _productService.GetTotalStockQuantityAsync(product);

                // Reaching the minimum counts as low stock. With a minimum of 5, a total of 5
                // disables buying or unpublishes, and a total of 6 reverses it. Other low-stock
                // activities change nothing.
                if (product.MinStockQuantity >= stockQuantity)
                {
                    switch (product.LowStockActivity)
                    {
                        case LowStockActivity.DisableBuyButton:

                            // The wishlist button is switched together with the buy button, so
                            // both always end up in the same state here.
                            product.DisableBuyButton = true;
                            product.DisableWishlistButton = true;

                            break;

                        case LowStockActivity.Unpublish:

                            product.Published = false;

                            break;
                    }
                }

                // This condition is the exact complement of the one above, so exactly one of the
                // two switches runs on every call.
                if (product.MinStockQuantity < stockQuantity)
                {
                    switch (product.LowStockActivity)
                    {
                        case LowStockActivity.DisableBuyButton:

                            product.DisableBuyButton = false;
                            product.DisableWishlistButton = false;

                            break;

                        case LowStockActivity.Unpublish:

                            // Republishing happens whenever stock is above the minimum, even for a
                            // product that was unpublished for another reason. Nothing is saved
                            // here: the caller's UpdateProductAsync persists these flags.
                            product.Published = true;

                            break;
                    }
                }
            }
        }

        #endregion
    }
}
