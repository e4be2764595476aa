// Stand-in of the host (nopCommerce): the host's entities the plugin reads and writes, with the columns it uses.
namespace Nop.Core.Domain.Catalog
{
    public enum ManageInventoryMethod { DontManageStock = 0, ManageStock = 1, ManageStockByAttributes = 2 }

    public enum BackorderMode { NoBackorders = 0, AllowQtyBelow0 = 1, AllowQtyBelow0AndNotifyCustomer = 2 }

    public enum LowStockActivity { Nothing = 0, DisableBuyButton = 1, Unpublish = 2 }

    public class Product : BaseEntity
    {
        public string Name { get; set; }
        public string Sku { get; set; }
        public string Gtin { get; set; }
        public string ManufacturerPartNumber { get; set; }
        public int VendorId { get; set; }
        public decimal Price { get; set; }
        public decimal OldPrice { get; set; }
        public decimal ProductCost { get; set; }
        public decimal BasepriceAmount { get; set; }
        public decimal BasepriceBaseAmount { get; set; }
        public int ManageInventoryMethodId { get; set; }
        public bool UseMultipleWarehouses { get; set; }
        public int WarehouseId { get; set; }
        public int StockQuantity { get; set; }
        public int MinStockQuantity { get; set; }
        public int LowStockActivityId { get; set; }
        public int BackorderModeId { get; set; }
        public bool AllowBackInStockSubscriptions { get; set; }
        public bool DisableBuyButton { get; set; }
        public bool DisableWishlistButton { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }

        public ManageInventoryMethod ManageInventoryMethod
        {
            get => (ManageInventoryMethod)ManageInventoryMethodId;
            set => ManageInventoryMethodId = (int)value;
        }

        public BackorderMode BackorderMode
        {
            get => (BackorderMode)BackorderModeId;
            set => BackorderModeId = (int)value;
        }

        public LowStockActivity LowStockActivity
        {
            get => (LowStockActivity)LowStockActivityId;
            set => LowStockActivityId = (int)value;
        }
    }

    public class ProductWarehouseInventory : BaseEntity
    {
        public int ProductId { get; set; }
        public int WarehouseId { get; set; }
        public int StockQuantity { get; set; }
        public int ReservedQuantity { get; set; }
    }

    public class TierPrice : BaseEntity
    {
        public int ProductId { get; set; }
        public int StoreId { get; set; }
        public int? CustomerRoleId { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public DateTime? StartDateTimeUtc { get; set; }
        public DateTime? EndDateTimeUtc { get; set; }
    }

    public class ProductAttributeCombination : BaseEntity
    {
        public int ProductId { get; set; }
        public string Sku { get; set; }
        public string Gtin { get; set; }
        public string ManufacturerPartNumber { get; set; }
        public int StockQuantity { get; set; }
        public decimal? OverriddenPrice { get; set; }
    }

    public class Manufacturer : BaseEntity
    {
        public string Name { get; set; }
        public bool Deleted { get; set; }
    }

    public class ProductManufacturer : BaseEntity
    {
        public int ProductId { get; set; }
        public int ManufacturerId { get; set; }
    }

    public class StockQuantityHistory : BaseEntity
    {
        public int ProductId { get; set; }
        public int? CombinationId { get; set; }
        public int? WarehouseId { get; set; }
        public int QuantityAdjustment { get; set; }
        public int StockQuantity { get; set; }
        public string Message { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class BackInStockSubscription : BaseEntity
    {
        public int ProductId { get; set; }
        public int CustomerId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Shipping
{
    public class Warehouse : BaseEntity
    {
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.Vendors
{
    public class Vendor : BaseEntity
    {
        public string Name { get; set; }
        public bool Deleted { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public static class NopCustomerDefaults
    {
        public static string AdministratorsRoleName => "Administrators";
    }

    public class Customer : BaseEntity
    {
        public string Email { get; set; }
        public bool Active { get; set; }
    }

    public class CustomerRole : BaseEntity
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
        public bool Active { get; set; }
    }

    public class CustomerCustomerRoleMapping : BaseEntity
    {
        public int CustomerId { get; set; }
        public int CustomerRoleId { get; set; }
    }
}

namespace Nop.Core.Domain.Messages
{
    public enum QueuedEmailPriority { Low = 0, High = 5 }

    public class EmailAccount : BaseEntity
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }
    }

    public class QueuedEmail : BaseEntity
    {
        public int PriorityId { get; set; }
        public string From { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime? DontSendBeforeDateUtc { get; set; }
        public DateTime? SentOnUtc { get; set; }
        public int EmailAccountId { get; set; }

        public QueuedEmailPriority Priority
        {
            get => (QueuedEmailPriority)PriorityId;
            set => PriorityId = (int)value;
        }
    }
}

namespace Nop.Core.Domain.ScheduleTasks
{
    public class ScheduleTask : BaseEntity
    {
        public string Name { get; set; }
        public int Seconds { get; set; }
        public string Type { get; set; }
        public bool Enabled { get; set; }
        public bool StopOnError { get; set; }
        public DateTime? LastStartUtc { get; set; }
        public DateTime? LastEndUtc { get; set; }
        public DateTime? LastSuccessUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public bool SslEnabled { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Logging
{
    public class Log : BaseEntity
    {
        /// <summary>
        /// Here the level is only a bare number, unlike nopCommerce, whose Log also offers a
        /// LogLevel enum property that reads and writes LogLevelId.
        /// </summary>
        public int LogLevelId { get; set; }
        public string ShortMessage { get; set; }
        public string FullMessage { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class ActivityLog : BaseEntity
    {
        /// <summary>
        /// This stub keeps the system keyword on the activity log entry itself, unlike nopCommerce,
        /// whose ActivityLog points to an ActivityLogType by ActivityLogTypeId and keeps the
        /// SystemKeyword on that type.
        /// </summary>
        public string SystemKeyword { get; set; }
        public string Comment { get; set; }
        public int? EntityId { get; set; }
        public string EntityName { get; set; }
        public int CustomerId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Security
{
    public class PermissionRecord : BaseEntity
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
        public string Category { get; set; }
    }

    public class PermissionRecordCustomerRoleMapping : BaseEntity
    {
        public int PermissionRecordId { get; set; }
        public int CustomerRoleId { get; set; }
    }
}
