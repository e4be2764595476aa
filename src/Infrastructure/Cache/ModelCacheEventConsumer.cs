using Nop.Core.Caching;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Infrastructure.Cache;

/// <summary>
/// Represents a model cacheable performed a cache event consumer
/// </summary>
public class ModelCacheEventConsumer
{
    #region Const

    /// <summary>
    /// Key for caching
    /// </summary>
    public const string AutomaticUpdates_Pattern_PrefixCacheKey = "MelveVo.AutomaticUpdates.";

    #endregion

    #region Properties

    /// <summary>
    /// Gets a key for caching
    /// </summary>
    /// <value>
    /// The key for caching
    /// </value>
    public static CacheKey AutomaticUpdates_CacheKey => new CacheKey("MelveVo.AutomaticUpdates.{0}");

    /// <summary>
    /// Gets a key for caching
    /// </summary>
    /// <value>
    /// The key for caching
    /// </value>
    public static CacheKey AutomaticUpdatesAll_CacheKey => new CacheKey("MelveVo.AutomaticUpdates.ALL");

    #endregion
}
