/*
 * Form model holding a single labelled Name field, with the entity identifier inherited from
 * BaseNopEntityModel.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Models;

/// <summary>
/// Represents a copy import template model
/// </summary>
public record CopyImportTemplateModel : BaseNopEntityModel
{
    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Feed.AutomaticUpdates.ImportTemplate.Fields.Name")]
    public string Name { get; set; }

    #endregion    
}
