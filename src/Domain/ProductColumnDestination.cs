/*
 * Names the product field that an import column's values map to; None is zero.
 */
namespace MelveVo.Plugin.Feed.AutomaticUpdates.Domain;

/// <summary>
/// Represents product column destination
/// </summary>
public enum ProductColumnDestination
{
    None,
    Key,
    Stock,
    Price,
    WarehouseId,
    TierPrice_Quantity = 5,
    TierPrice_Price,
    TierPrice_StoreId,
    TierPrice_CustomerRoleId,
    TierPrice_StartDateTimeUtc,
    TierPrice_EndDateTimeUtc,
    /// <summary>
    /// No member uses 11 to 14, so OldPrice is 15 and the members after it run to 20.
    /// </summary>
    OldPrice = 15,
    ProductCost,
    OverriddenPrice,
    BasepriceAmount,
    BasepriceBaseAmount,
    WarehouseReservedQuantity,
}
