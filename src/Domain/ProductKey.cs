namespace MelveVo.Plugin.Feed.AutomaticUpdates.Domain;

/// <summary>
/// Represents product key
/// </summary>
public enum ProductKey
{
    /// <summary>
    /// Numbered implicitly from zero, so an unset value reads as Id.
    /// </summary>
    Id,
    Sku,
    Gtin,
    ManufacturerPartNumber,
}
