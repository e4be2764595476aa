/*
 * Validates the update template model, rejecting a null or empty Name with the localized message
 * stored under the given resource key.
 */
using FluentValidation;
using MelveVo.Plugin.Feed.AutomaticUpdates.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Validators;

public class UpdateTemplateValidator : BaseNopValidator<UpdateTemplateModel>
{
    #region Ctor

    public UpdateTemplateValidator(ILocalizationService localizationService)
    {
        RuleFor(model => model.Name)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Feed.AutomaticUpdates.UpdateTemplate.Fields.Name.Required"));
    }

    #endregion
}
