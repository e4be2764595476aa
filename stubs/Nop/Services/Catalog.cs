// Stand-in of the host (nopCommerce): the catalog services the plugin calls, over the host's tables.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Data;
using Nop.Services.Messages;

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
        Task<Product> GetProductBySkuAsync(string sku);
        Task UpdateProductAsync(Product product);
        Task<IList<TierPrice>> GetTierPricesByProductAsync(int productId);
        Task InsertTierPriceAsync(TierPrice tierPrice);
        Task UpdateTierPriceAsync(TierPrice tierPrice);
        Task DeleteTierPriceAsync(TierPrice tierPrice);
        Task<int> GetTotalStockQuantityAsync(Product product, bool useReservedQuantity = true, int warehouseId = 0);
        Task<IList<ProductWarehouseInventory>> GetAllProductWarehouseInventoryRecordsAsync(int productId);
        Task InsertProductWarehouseInventoryAsync(ProductWarehouseInventory pwi);
        Task UpdateProductWarehouseInventoryAsync(ProductWarehouseInventory pwi);
        Task AddStockQuantityHistoryEntryAsync(Product product, int quantityAdjustment, int stockQuantity,
            int warehouseId = 0, string message = "", int? combinationId = null);
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<TierPrice> _tierPriceRepository;
        private readonly IRepository<ProductWarehouseInventory> _pwiRepository;
        private readonly IRepository<StockQuantityHistory> _historyRepository;

        public ProductService(IRepository<Product> productRepository, IRepository<TierPrice> tierPriceRepository,
            IRepository<ProductWarehouseInventory> pwiRepository, IRepository<StockQuantityHistory> historyRepository)
        {
            _productRepository = productRepository;
            _tierPriceRepository = tierPriceRepository;
            _pwiRepository = pwiRepository;
            _historyRepository = historyRepository;
        }

        public Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);

        public async Task<Product> GetProductBySkuAsync(string sku)
        {
            if (string.IsNullOrEmpty(sku))
                return null;
            sku = sku.Trim();
            return (await _productRepository.GetAllAsync(q => q.Where(p => p.Sku == sku && !p.Deleted).OrderBy(p => p.Id))).FirstOrDefault();
        }

        public Task UpdateProductAsync(Product product) => _productRepository.UpdateAsync(product);

        public Task<IList<TierPrice>> GetTierPricesByProductAsync(int productId) =>
            _tierPriceRepository.GetAllAsync(q => q.Where(t => t.ProductId == productId));

        public Task InsertTierPriceAsync(TierPrice tierPrice) => _tierPriceRepository.InsertAsync(tierPrice);
        public Task UpdateTierPriceAsync(TierPrice tierPrice) => _tierPriceRepository.UpdateAsync(tierPrice);
        public Task DeleteTierPriceAsync(TierPrice tierPrice) => _tierPriceRepository.DeleteAsync(tierPrice);

        public async Task<int> GetTotalStockQuantityAsync(Product product, bool useReservedQuantity = true, int warehouseId = 0)
        {
            if (product.ManageInventoryMethod != ManageInventoryMethod.ManageStock)
                return 0;
            if (!product.UseMultipleWarehouses)
                return product.StockQuantity;
            var records = (await GetAllProductWarehouseInventoryRecordsAsync(product.Id))
                .Where(w => warehouseId == 0 || w.WarehouseId == warehouseId);
            return records.Sum(w => w.StockQuantity - (useReservedQuantity ? w.ReservedQuantity : 0));
        }

        public Task<IList<ProductWarehouseInventory>> GetAllProductWarehouseInventoryRecordsAsync(int productId) =>
            _pwiRepository.GetAllAsync(q => q.Where(w => w.ProductId == productId));

        public Task InsertProductWarehouseInventoryAsync(ProductWarehouseInventory pwi) => _pwiRepository.InsertAsync(pwi);
        public Task UpdateProductWarehouseInventoryAsync(ProductWarehouseInventory pwi) => _pwiRepository.UpdateAsync(pwi);

        /// <summary>
        /// A history row is written even when quantityAdjustment is zero, whereas nopCommerce
        /// returns without writing one in that case.
        /// </summary>
        public Task AddStockQuantityHistoryEntryAsync(Product product, int quantityAdjustment, int stockQuantity,
            int warehouseId = 0, string message = "", int? combinationId = null) =>
            _historyRepository.InsertAsync(new StockQuantityHistory
            {
                ProductId = product.Id,
                CombinationId = combinationId,
                WarehouseId = warehouseId > 0 ? warehouseId : null,
                QuantityAdjustment = quantityAdjustment,
                StockQuantity = stockQuantity,
                Message = message,
                CreatedOnUtc = DateTime.UtcNow
            });
    }

    public interface IManufacturerService
    {
        Task<IDictionary<int, int[]>> GetProductManufacturerIdsAsync(int[] productIds);
    }

    public class ManufacturerService : IManufacturerService
    {
        private readonly IRepository<ProductManufacturer> _repository;

        public ManufacturerService(IRepository<ProductManufacturer> repository) => _repository = repository;

        public async Task<IDictionary<int, int[]>> GetProductManufacturerIdsAsync(int[] productIds) =>
            (await _repository.GetAllAsync(q => q.Where(pm => productIds.Contains(pm.ProductId))))
            .GroupBy(pm => pm.ProductId).ToDictionary(g => g.Key, g => g.Select(pm => pm.ManufacturerId).ToArray());
    }

    public interface IProductAttributeService
    {
        Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku);
        Task UpdateProductAttributeCombinationAsync(ProductAttributeCombination combination);
    }

    public class ProductAttributeService : IProductAttributeService
    {
        private readonly IRepository<ProductAttributeCombination> _repository;

        public ProductAttributeService(IRepository<ProductAttributeCombination> repository) => _repository = repository;

        /// <summary>
        /// Combinations of deleted products are matched here as well; nopCommerce joins with the
        /// product table and skips combinations whose product is deleted.
        /// </summary>
        public async Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku)
        {
            if (string.IsNullOrEmpty(sku))
                return null;
            sku = sku.Trim();
            return (await _repository.GetAllAsync(q => q.Where(c => c.Sku == sku).OrderBy(c => c.Id))).FirstOrDefault();
        }

        public Task UpdateProductAttributeCombinationAsync(ProductAttributeCombination combination) => _repository.UpdateAsync(combination);
    }

    public interface IBackInStockSubscriptionService
    {
        Task<int> SendNotificationsToSubscribersAsync(Product product);
    }

    /// <summary>Queues one email per subscription of the product, then removes the subscription.</summary>
    public class BackInStockSubscriptionService : IBackInStockSubscriptionService
    {
        private readonly IRepository<BackInStockSubscription> _repository;
        private readonly IRepository<Customer> _customerRepository;
        private readonly IEmailAccountService _emailAccountService;
        private readonly IQueuedEmailService _queuedEmailService;

        public BackInStockSubscriptionService(IRepository<BackInStockSubscription> repository, IRepository<Customer> customerRepository,
            IEmailAccountService emailAccountService, IQueuedEmailService queuedEmailService)
        {
            _repository = repository;
            _customerRepository = customerRepository;
            _emailAccountService = emailAccountService;
            _queuedEmailService = queuedEmailService;
        }

        /// <summary>
        /// This stub queues one fixed-text email for every subscription, even when the customer or
        /// their email is missing, and returns the count of all subscriptions; nopCommerce sends
        /// its templated message only to customers with a valid email and counts only those.
        /// </summary>
        public async Task<int> SendNotificationsToSubscribersAsync(Product product)
        {
            var account = (await _emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();
            var subscriptions = await _repository.GetAllAsync(q => q.Where(s => s.ProductId == product.Id));
            foreach (var subscription in subscriptions)
            {
                var customer = await _customerRepository.GetByIdAsync(subscription.CustomerId);
                await _queuedEmailService.InsertQueuedEmailAsync(new QueuedEmail
                {
                    Priority = QueuedEmailPriority.High,
                    From = account?.Email,
                    FromName = account?.DisplayName,
                    To = customer?.Email,
                    Subject = $"{product.Name} is back in stock",
                    Body = $"{product.Name} is back in stock.",
                    CreatedOnUtc = DateTime.UtcNow,
                    EmailAccountId = account?.Id ?? 0
                });
                await _repository.DeleteAsync(subscription);
            }
            return subscriptions.Count;
        }
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName);
    }

    public class CustomerService : ICustomerService
    {
        private readonly IRepository<CustomerRole> _repository;

        public CustomerService(IRepository<CustomerRole> repository) => _repository = repository;

        public async Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName) =>
            string.IsNullOrWhiteSpace(systemName) ? null
                : (await _repository.GetAllAsync(q => q.Where(r => r.SystemName == systemName))).FirstOrDefault();
    }
}
