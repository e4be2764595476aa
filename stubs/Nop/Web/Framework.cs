// Stand-in of the host (nopCommerce): the admin area's MVC pieces the plugin uses (models, grid, attributes, menu, validators).
using System.ComponentModel;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;
using Nop.Services.Security;

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel
    {
    }

    public record BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    public interface ISettingsModel
    {
        int ActiveStoreScopeConfiguration { get; set; }
    }

    public interface IPagingRequestModel
    {
        int Page { get; }
        int PageSize { get; }
    }

    /// <summary>A grid's request: the grid posts Draw, Start and Length.</summary>
    public record BaseSearchModel : BaseNopModel, IPagingRequestModel
    {
        public BaseSearchModel() => Length = 10;

        /// <summary>
        /// A Length of 0 or less counts as 1 here, so neither property divides by zero, whereas
        /// nopCommerce's own model divides Start by Length as posted. With Start 30 and Length 15,
        /// Page is 30 / 15 + 1 = 3.
        /// </summary>
        public int Page => Start / Math.Max(Length, 1) + 1;
        public int PageSize => Math.Max(Length, 1);
        public string AvailablePageSizes { get; set; }
        public string Draw { get; set; }
        public int Start { get; set; }
        public int Length { get; set; }

        /// <summary>
        /// Called with no arguments, this stub uses a fixed 15 and "15,50,100", where nopCommerce's
        /// parameterless overload reads the default grid page size and the page sizes from the
        /// admin area settings.
        /// </summary>
        public void SetGridPageSize(int pageSize = 15, string availablePageSizes = "15,50,100")
        {
            Start = 0;
            Length = pageSize;
            AvailablePageSizes = availablePageSizes;
        }
    }

    /// <summary>A grid's answer.</summary>
    public record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }
        public string Draw { get; set; }
        public int RecordsFiltered { get; set; }
        public int RecordsTotal { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class ModelExtensions
    {
        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
            BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            var data = new List<TModel>();
            await foreach (var item in dataFillFunction())
                data.Add(item);
            listModel.Data = data;
            listModel.Draw = searchModel?.Draw;
            listModel.RecordsTotal = objectList?.TotalCount ?? 0;
            listModel.RecordsFiltered = objectList?.TotalCount ?? 0;
            return listModel;
        }

        public static IPagedList<T> ToPagedList<T>(this IList<T> list, IPagingRequestModel pagingRequestModel) =>
            new PagedList<T>(list.Skip((pagingRequestModel.Page - 1) * pagingRequestModel.PageSize).Take(pagingRequestModel.PageSize).ToList(),
                pagingRequestModel.Page - 1, pagingRequestModel.PageSize, list.Count);

        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, Task<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>A display name read from a locale resource.</summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey) => ResourceKey = resourceKey;

        public string ResourceKey { get; }

        public override string DisplayName =>
            EngineContext.Current?.Resolve<ILocalizationService>().GetResourceAsync(ResourceKey).Result ?? ResourceKey;
    }
}

namespace Nop.Web.Framework.Mvc
{
    public class NullJsonResult : JsonResult
    {
        public NullJsonResult() : base(null) { }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Lets the action run only when the current customer has the permission.</summary>
    public class CheckPermissionAttribute : TypeFilterAttribute
    {
        public CheckPermissionAttribute(string permissionSystemName) : base(typeof(CheckPermissionFilter)) =>
            Arguments = [permissionSystemName];

        private class CheckPermissionFilter : IAsyncAuthorizationFilter
        {
            private readonly string _permission;
            private readonly IPermissionService _permissionService;

            public CheckPermissionFilter(string permission, IPermissionService permissionService)
            {
                _permission = permission;
                _permissionService = permissionService;
            }

            public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
            {
                if (!await _permissionService.AuthorizeAsync(_permission))
                    context.Result = new StatusCodeResult(403);
            }
        }
    }
}

namespace Nop.Web.Framework.Controllers
{
    /// <summary>Selects the action only when one of the named buttons was posted.</summary>
    public class FormValueRequiredAttribute : ActionMethodSelectorAttribute
    {
        private readonly string[] _submitButtonNames;

        public FormValueRequiredAttribute(params string[] submitButtonNames) => _submitButtonNames = submitButtonNames;

        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return request.HasFormContentType && _submitButtonNames.Any(name => request.Form.ContainsKey(name));
        }
    }

    /// <summary>Sets a bool action argument to whether the named form key was posted.</summary>
    public class ParameterBasedOnFormNameAttribute : ActionFilterAttribute
    {
        private readonly string _formKeyName;
        private readonly string _actionParameterName;

        public ParameterBasedOnFormNameAttribute(string formKeyName, string actionParameterName)
        {
            _formKeyName = formKeyName;
            _actionParameterName = actionParameterName;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var request = context.HttpContext.Request;
            context.ActionArguments[_actionParameterName] = request.HasFormContentType && request.Form.ContainsKey(_formKeyName);
        }
    }
}

namespace Nop.Web.Framework.Validators
{
    public abstract class BaseNopValidator<TModel> : AbstractValidator<TModel> where TModel : class
    {
    }

    public static class ValidatorExtensions
    {
        public static IRuleBuilderOptions<TModel, TProperty> WithMessageAwait<TModel, TProperty>(this IRuleBuilderOptions<TModel, TProperty> rule,
            Task<string> message) => rule.WithMessage(message.Result);
    }
}

namespace Nop.Web.Framework.Menu
{
    public class AdminMenuItem
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public bool Visible { get; set; }
        public string IconClass { get; set; }
        public IList<AdminMenuItem> ChildNodes { get; set; } = [];
    }
}

namespace Nop.Web.Framework.Events
{
    using Nop.Web.Framework.Menu;

    /// <summary>Published when the admin menu is built, so plugins can add their items.</summary>
    public class AdminMenuCreatedEvent
    {
        public AdminMenuCreatedEvent(AdminMenuItem rootMenuItem) => RootMenuItem = rootMenuItem;
        public AdminMenuItem RootMenuItem { get; }
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    using Microsoft.AspNetCore.Routing;

    /// <summary>Registers a plugin's routes.</summary>
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }
}
