/*
 * Carries one row of product values read through an update template, matched to a product by Key.
 * Every value other than Key and the override flag is nullable.
 */
using System;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Domain {
    /// <summary>
    /// Represents a row with a products information retrieved from a template
    /// </summary>
    public class RowItem {
        public string Key {get;set;}
        public int? Quantity {get;set;}
        public decimal? Price {get;set;}
        public decimal? OldPrice {get;set;}
        public decimal? ProductCost {get;set;}
        public decimal? OverriddenPrice {get;set;}
        /// <summary>
        /// Kept as a separate flag beside OverriddenPrice.
        /// </summary>
        public bool HasOverriddenPrice {get;set;}
        public decimal? BasepriceAmount {get;set;}
        public decimal? BasepriceBaseAmount {get;set;}
        public int? WarehouseId {get;set;}
        public int? WarehouseReservedQuantity {get;set;}
        /// <summary>
        /// The TierPrice_ fields together describe one tier price per row.
        /// </summary>
        public int? TierPrice_Quantity {get;set;}
        public decimal? TierPrice_Price {get;set;}
        public int? TierPrice_StoreId {get;set;}
        public int? TierPrice_CustomerRoleId {get;set;}
        public DateTime? TierPrice_StartDateTimeUtc {get;set;}
        public DateTime? TierPrice_EndDateTimeUtc {get;set;}
    }
}
