/*
 * Search filter model that carries a selected import file type id, the dropdown options for
 * choosing it, and an import template id.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Models
{
    public record UpdateTemplateSearchModel : BaseSearchModel
    {
        #region Ctor

        public UpdateTemplateSearchModel()
        {
            // Starts as an empty list so callers can add options without first checking for null.
            AvailableImportFileTypes = new List<SelectListItem>();
        }

        #endregion

        #region Properties
      
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.List.ImportFileType")]
        public int ImportFileTypeId { get; set; }

        public IList<SelectListItem> AvailableImportFileTypes { get; set; }
        public int ImportTemplateId { get; set; }
      
        #endregion
    }
}
