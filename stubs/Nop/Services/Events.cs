// Stand-in of the host (nopCommerce): the event publisher hands every event to each registered consumer.
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    public class EventPublisher : IEventPublisher
    {
        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            var services = (IServiceProvider)EngineContext.Current.Resolve(typeof(IServiceProvider));
            // An exception from a consumer ends the loop and reaches the caller; nopCommerce
            // catches and logs each consumer's error and goes on to the next consumer.
            foreach (var consumer in services.GetServices<IConsumer<TEvent>>())
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Caching
{
    using Nop.Core;
    using Nop.Core.Caching;
    using Nop.Core.Events;
    using Nop.Services.Events;

    /// <summary>Clears cache entries when an entity is inserted, updated or deleted.</summary>
    public abstract class CacheEventConsumer<TEntity> : IConsumer<EntityInsertedEvent<TEntity>>, IConsumer<EntityUpdatedEvent<TEntity>>,
        IConsumer<EntityDeletedEvent<TEntity>> where TEntity : BaseEntity
    {
        protected readonly IStaticCacheManager _staticCacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();

        protected virtual Task ClearCacheAsync(TEntity entity) => Task.CompletedTask;

        protected virtual Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters) =>
            _staticCacheManager.RemoveByPrefixAsync(prefix, prefixParameters);

        public Task HandleEventAsync(EntityInsertedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
        public Task HandleEventAsync(EntityUpdatedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
        public Task HandleEventAsync(EntityDeletedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
    }
}
