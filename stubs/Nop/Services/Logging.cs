// Stand-in of the host (nopCommerce): the log writes to the console and the Log table; activity goes to ActivityLog.
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Logging;
using Nop.Data;

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task ErrorAsync(string message, Exception exception = null, Customer customer = null);
        Task InformationAsync(string message, Exception exception = null, Customer customer = null);
    }

    public class DefaultLogger : ILogger
    {
        private readonly IRepository<Log> _logRepository;

        public DefaultLogger(IRepository<Log> logRepository) => _logRepository = logRepository;

        /// <summary>
        /// The customer argument is dropped and no IP address or page URL is stored, which
        /// nopCommerce records with each entry; the console line is extra to the library.
        /// </summary>
        private async Task InsertAsync(int level, string message, Exception exception)
        {
            Console.WriteLine($"[{(level == 40 ? "error" : "info")}] {message} {exception}");
            await _logRepository.InsertAsync(new Log { LogLevelId = level, ShortMessage = message, FullMessage = exception?.ToString(), CreatedOnUtc = DateTime.UtcNow });
        }

        public Task ErrorAsync(string message, Exception exception = null, Customer customer = null) => InsertAsync(40, message, exception);

        public Task InformationAsync(string message, Exception exception = null, Customer customer = null) => InsertAsync(20, message, exception);
    }

    public interface ICustomerActivityService
    {
        Task InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null);
    }

    public class CustomerActivityService : ICustomerActivityService
    {
        private readonly IRepository<ActivityLog> _repository;

        public CustomerActivityService(IRepository<ActivityLog> repository) => _repository = repository;

        public Task InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null) =>
            _repository.InsertAsync(new ActivityLog
            {
                SystemKeyword = systemKeyword,
                Comment = comment,
                EntityId = entity?.Id,
                EntityName = entity?.GetType().Name,
                CreatedOnUtc = DateTime.UtcNow
            });
    }
}
