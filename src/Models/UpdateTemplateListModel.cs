using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Models;

/// <summary>
/// Represents a template list model
/// </summary>
public record UpdateTemplateListModel : BasePagedListModel<UpdateTemplateModel>
{
}
