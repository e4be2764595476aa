/*
 * Drops every cache entry under the update-templates prefix whenever an UpdateTemplate change
 * event reaches this consumer, whichever entity changed.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Services.Caching;

public class UpdateTemplateCacheEventConsumer : CacheEventConsumer<UpdateTemplate>
{
    protected override async Task ClearCacheAsync(UpdateTemplate entity)
    {
        await RemoveByPrefixAsync(AutomaticUpdatesDefaults.UpdateTemplatesEntityName);
    }
}
