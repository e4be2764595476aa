// Stand-in of the host (nopCommerce): Nop.Core basics that the plugin calls, written from its callers.
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    /// <summary>Base class of every stored entity.</summary>
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    /// <summary>A page of a list.</summary>
    public interface IPagedList<T> : IList<T>
    {
        /// <summary>
        /// nopCommerce's IPagedList also has HasPreviousPage and HasNextPage, which this interface
        /// lacks.
        /// </summary>
        int PageIndex { get; }
        int PageSize { get; }
        int TotalCount { get; }
        int TotalPages { get; }
    }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IList<T> items, int pageIndex, int pageSize, int totalCount)
        {
            AddRange(items);
            PageIndex = pageIndex;
            PageSize = Math.Max(pageSize, 1);
            TotalCount = totalCount;
            TotalPages = (int)((TotalCount + (long)PageSize - 1) / PageSize);
        }

        public int PageIndex { get; }
        public int PageSize { get; }
        public int TotalCount { get; }
        public int TotalPages { get; }
    }

    public class NopException : Exception
    {
        /// <summary>
        /// Only the message constructor exists here; nopCommerce's NopException also takes a format
        /// with arguments, or an inner exception.
        /// </summary>
        public NopException(string message) : base(message) { }
    }

    public static class MimeTypes
    {
        public const string ApplicationOctetStream = "application/octet-stream";
    }

    /// <summary>The store the request runs in.</summary>
    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
    }
}

namespace Nop.Core.Http
{
    public static class NopHttpDefaults
    {
        public const string DefaultHttpClient = "default";
    }
}

namespace Nop.Core.Events
{
    public class EntityInsertedEvent<T> where T : BaseEntity
    {
        public EntityInsertedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityUpdatedEvent<T> where T : BaseEntity
    {
        public EntityUpdatedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityDeletedEvent<T> where T : BaseEntity
    {
        public EntityDeletedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }
}
