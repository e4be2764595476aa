/*
 * Drops every cache entry under the update-columns prefix whenever an UpdateColumn change event
 * reaches this consumer, whichever entity changed.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Services.Caching;

public class UpdateColumnCacheEventConsumer : CacheEventConsumer<UpdateColumn>
{
    protected override async Task ClearCacheAsync(UpdateColumn entity)
    {
        await RemoveByPrefixAsync(AutomaticUpdatesDefaults.UpdateColumnsEntityName);
    }
}
