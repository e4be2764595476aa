// Stand-in of the host (nopCommerce): store context, web helper, date helper, permissions and schedule tasks.
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores
{
    /// <summary>The host runs one store, whose Url is the host's own address.</summary>
    public class StoreContext : IStoreContext
    {
        private readonly IRepository<Store> _repository;

        public StoreContext(IRepository<Store> repository) => _repository = repository;

        /// <summary>
        /// The store with the lowest Id is always returned; nopCommerce matches the request's host
        /// against the stores' hosts and falls back to the first store only when none matches.
        /// </summary>
        public async Task<Store> GetCurrentStoreAsync() => (await _repository.GetAllAsync(q => q.OrderBy(s => s.Id))).FirstOrDefault();
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IStoreContext _storeContext;

        public WebHelper(IHttpContextAccessor httpContextAccessor, IStoreContext storeContext)
        {
            _httpContextAccessor = httpContextAccessor;
            _storeContext = storeContext;
        }

        /// <summary>
        /// useSsl is ignored and the scheme comes from the request, unlike nopCommerce, which uses
        /// the argument to choose between http and https.
        /// </summary>
        public string GetStoreLocation(bool? useSsl = null)
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            var location = request != null ? $"{request.Scheme}://{request.Host}{request.PathBase}" : _storeContext.GetCurrentStoreAsync().Result?.Url ?? "";
            return location.TrimEnd('/') + "/";
        }
    }
}

namespace Nop.Services.Helpers
{
    public interface IDateTimeHelper
    {
        Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);
        DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);
        Task<TimeZoneInfo> GetCurrentTimeZoneAsync();
    }

    /// <summary>The administrator's time zone is UTC.</summary>
    public class DateTimeHelper : IDateTimeHelper
    {
        public Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind) =>
            Task.FromResult(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dt, sourceDateTimeKind), TimeZoneInfo.Utc));

        public DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone) =>
            TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone);

        public Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(TimeZoneInfo.Utc);
    }
}

namespace Nop.Services.Security
{
    /// <summary>A permission and the roles it is given to at install.</summary>
    public class PermissionConfig
    {
        public PermissionConfig(string systemName, string name, string category, params string[] defaultCustomerRoles)
        {
            SystemName = systemName;
            Name = name;
            Category = category;
            DefaultCustomerRoles = defaultCustomerRoles;
        }

        public string SystemName { get; }
        public string Name { get; }
        public string Category { get; }
        public string[] DefaultCustomerRoles { get; }
    }

    public interface IPermissionConfigManager
    {
        IList<PermissionConfig> AllConfigs { get; }
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(string permissionSystemName);
        Task InsertPermissionsAsync(IPermissionConfigManager configManager);
        Task DeletePermissionAsync(string permissionSystemName);
    }

    /// <summary>Every request acts as the administrator customer.</summary>
    public class PermissionService : IPermissionService
    {
        private readonly IRepository<PermissionRecord> _permissionRepository;
        private readonly IRepository<PermissionRecordCustomerRoleMapping> _mappingRepository;
        private readonly IRepository<CustomerRole> _roleRepository;
        private readonly IRepository<CustomerCustomerRoleMapping> _customerRoleRepository;
        private readonly IRepository<Customer> _customerRepository;

        public PermissionService(IRepository<PermissionRecord> permissionRepository, IRepository<PermissionRecordCustomerRoleMapping> mappingRepository,
            IRepository<CustomerRole> roleRepository, IRepository<CustomerCustomerRoleMapping> customerRoleRepository, IRepository<Customer> customerRepository)
        {
            _permissionRepository = permissionRepository;
            _mappingRepository = mappingRepository;
            _roleRepository = roleRepository;
            _customerRoleRepository = customerRoleRepository;
            _customerRepository = customerRepository;
        }

        public async Task<bool> AuthorizeAsync(string permissionSystemName)
        {
            // The acting customer is always the one with the lowest Id, not the signed-in customer
            // that nopCommerce takes from the work context.
            var customer = (await _customerRepository.GetAllAsync(q => q.OrderBy(c => c.Id))).FirstOrDefault();
            var permission = (await _permissionRepository.GetAllAsync(q => q.Where(p => p.SystemName == permissionSystemName))).FirstOrDefault();
            if (customer == null || permission == null)
                return false;
            var roleIds = (await _customerRoleRepository.GetAllAsync(q => q.Where(m => m.CustomerId == customer.Id))).Select(m => m.CustomerRoleId).ToList();
            return (await _mappingRepository.GetAllAsync(q => q.Where(m => m.PermissionRecordId == permission.Id && roleIds.Contains(m.CustomerRoleId)))).Any();
        }

        public async Task InsertPermissionsAsync(IPermissionConfigManager configManager)
        {
            foreach (var config in configManager.AllConfigs)
            {
                if ((await _permissionRepository.GetAllAsync(q => q.Where(p => p.SystemName == config.SystemName))).Any())
                    continue;
                var permission = new PermissionRecord { SystemName = config.SystemName, Name = config.Name, Category = config.Category };
                await _permissionRepository.InsertAsync(permission);
                foreach (var role in await _roleRepository.GetAllAsync(q => q.Where(r => config.DefaultCustomerRoles.Contains(r.SystemName))))
                    await _mappingRepository.InsertAsync(new PermissionRecordCustomerRoleMapping { PermissionRecordId = permission.Id, CustomerRoleId = role.Id });
            }
        }

        public async Task DeletePermissionAsync(string permissionSystemName)
        {
            var permissions = await _permissionRepository.GetAllAsync(q => q.Where(p => p.SystemName == permissionSystemName));
            if (permissions.Any())
                await _permissionRepository.DeleteAsync(permissions);
        }
    }
}

namespace Nop.Services.ScheduleTasks
{
    public interface IScheduleTask
    {
        Task ExecuteAsync();
    }

    public interface IScheduleTaskService
    {
        Task<ScheduleTask> GetTaskByIdAsync(int taskId);
        Task<ScheduleTask> GetTaskByTypeAsync(string type);
        Task<IList<ScheduleTask>> GetAllTasksAsync();
        Task InsertTaskAsync(ScheduleTask task);
        Task UpdateTaskAsync(ScheduleTask task);
        Task DeleteTaskAsync(ScheduleTask task);
    }

    public class ScheduleTaskService : IScheduleTaskService
    {
        private readonly IRepository<ScheduleTask> _repository;

        public ScheduleTaskService(IRepository<ScheduleTask> repository) => _repository = repository;

        public Task<ScheduleTask> GetTaskByIdAsync(int taskId) => _repository.GetByIdAsync(taskId);

        public async Task<ScheduleTask> GetTaskByTypeAsync(string type) =>
            string.IsNullOrWhiteSpace(type) ? null : (await _repository.GetAllAsync(q => q.Where(t => t.Type == type).OrderBy(t => t.Id))).FirstOrDefault();

        public Task<IList<ScheduleTask>> GetAllTasksAsync() => _repository.GetAllAsync(q => q.OrderBy(t => t.Id));
        public Task InsertTaskAsync(ScheduleTask task) => _repository.InsertAsync(task);
        public Task UpdateTaskAsync(ScheduleTask task) => _repository.UpdateAsync(task);
        public Task DeleteTaskAsync(ScheduleTask task) => _repository.DeleteAsync(task);
    }
}
