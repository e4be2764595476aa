/*
 * Admin settings form model for the plugin. It binds values for log and backup retention, load
 * balancing, the task run timeout, debug output and back-in-stock notifications, and it also
 * carries display text for the timeout warning, the license status and the trial end.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Newtonsoft.Json;
using Nop.Web.Framework.Models;
using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace  MelveVo.Plugin.Feed.AutomaticUpdates.Models
{
    public record AutomaticUpdatesSettingsModel : BaseNopModel, ISettingsModel
    {
        #region Properties

        /// <summary>
        /// Store scope being edited; unlike the editable fields below it has no display resource.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.DeleteLogAfterDays")]
        public int DeleteLogAfterDays { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.DeleteBackupAfterDays")]
        public int DeleteBackupAfterDays { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.UseLoadBalancer")]
        public bool UseLoadBalancer { get; set; }

        /// <summary>
        /// Nullable so the field can be left empty; the timeout client treats a null or
        /// non-positive timeout as unset and falls back first to the scheduler timeout, then to the
        /// plugin default.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.TaskRunTimeout")]
        [UIHint("Int32Nullable")]
        public int? TaskRunTimeout { get; set; }

        public string TaskRunTimeoutWarning { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.showDebugInfo")]
        public bool showDebugInfo    { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.SendBackInStockNotifications")]
        public bool SendBackInStockNotifications  { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.SerialNumber")]
        public string SerialNumber  { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Settings.StoreUrl")]
        public string StoreUrl  { get; set; }

        public LicenseStatus LicenseStatus  { get; set; }

        public string TrialPeriodEnd { get; set; }
        #endregion    
    }
}
