/*
 * Filter model for the report list, with an optional creation date range, a report level id and
 * the options for the level drop-down; paging fields come from BaseSearchModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Models
{
    /// <summary>
    /// Represents a report search model
    /// </summary>
    public record ReportSearchModel : BaseSearchModel
    {
        #region Properties

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Report.List.CreatedOnFrom")]
        [UIHint("DateNullable")]
        public DateTime? CreatedOnFrom { get; set; }
        
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Report.List.CreatedOnTo")]
        [UIHint("DateNullable")]
        public DateTime? CreatedOnTo { get; set; }
        
        /// <summary>
        /// Plain int, so an unselected level binds as 0 rather than null.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.Report.List.ReportLevel")]
        public int ReportLevelId { get; set; }

        public IList<SelectListItem> AvailableReportLevels { get; set; }
        #endregion

        #region Ctor

        public ReportSearchModel()
        {
            // Starts empty so views can enumerate it before any level options are added.
            AvailableReportLevels = new List<SelectListItem>();
        }
        #endregion
    }
}
