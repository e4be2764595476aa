// Stand-in of the host (nopCommerce): notifications kept in TempData for the admin layout; emails stay queued (no SMTP).
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Core.Domain.Messages;
using Nop.Data;

namespace Nop.Services.Messages
{
    /// <summary>
    /// Only success and error exist here; nopCommerce also has a warning type, and its notification
    /// service has a warning method.
    /// </summary>
    public enum NotifyType { Success, Error }

    public class NotifyData
    {
        public NotifyType Type { get; set; }
        public string Message { get; set; }
        public bool Encode { get; set; }
    }

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    public class NotificationService : INotificationService
    {
        public const string TempDataKey = "nop.notifications";
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

        public NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory)
        {
            _httpContextAccessor = httpContextAccessor;
            _tempDataDictionaryFactory = tempDataDictionaryFactory;
        }

        /// <summary>Reads (and keeps for this request) the queued notifications.</summary>
        public static List<NotifyData> Read(ITempDataDictionary tempData) =>
            tempData.Peek(TempDataKey) is string json ? JsonSerializer.Deserialize<List<NotifyData>>(json) : [];

        private void Prepare(NotifyType type, string message, bool encode)
        {
            var context = _httpContextAccessor.HttpContext;
            if (context == null)
                return;
            var tempData = _tempDataDictionaryFactory.GetTempData(context);
            var messages = Read(tempData);
            messages.Add(new NotifyData { Type = type, Message = message, Encode = encode });
            tempData[TempDataKey] = JsonSerializer.Serialize(messages);
        }

        public void SuccessNotification(string message, bool encode = true) => Prepare(NotifyType.Success, message, encode);

        public void ErrorNotification(string message, bool encode = true) => Prepare(NotifyType.Error, message, encode);
    }

    public interface IEmailAccountService
    {
        Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId);
        Task<IList<EmailAccount>> GetAllEmailAccountsAsync();
    }

    public class EmailAccountService : IEmailAccountService
    {
        private readonly IRepository<EmailAccount> _repository;

        public EmailAccountService(IRepository<EmailAccount> repository) => _repository = repository;

        public Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId) => _repository.GetByIdAsync(emailAccountId);

        public Task<IList<EmailAccount>> GetAllEmailAccountsAsync() => _repository.GetAllAsync(q => q.OrderBy(a => a.Id));
    }

    public interface IQueuedEmailService
    {
        Task InsertQueuedEmailAsync(QueuedEmail queuedEmail);
    }

    public class QueuedEmailService : IQueuedEmailService
    {
        private readonly IRepository<QueuedEmail> _repository;

        public QueuedEmailService(IRepository<QueuedEmail> repository) => _repository = repository;

        public Task InsertQueuedEmailAsync(QueuedEmail queuedEmail) => _repository.InsertAsync(queuedEmail);
    }
}
