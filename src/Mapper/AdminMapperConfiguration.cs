/*
 * Registers AutoMapper maps in both directions between four plugin entities and their admin
 * models, all declared in the profile's constructor. Each map lists destination members the mapper
 * must skip, and every other member with a matching name is copied by convention. A skipped member
 * keeps the value the target already holds when mapping onto an existing object, or its default
 * when a new object is created.
 */
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Models;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Mapper;

/// <summary>
/// Represents mapper configuration for Automatic Updates models
/// </summary>
public class AdminMapperConfiguration : BaseMapperProfile
{
    #region Ctor

    public AdminMapperConfiguration()
    {
        #region UpdateTemplate

        // The selectable lists, FTP and schedule settings, the copy template and IsRunning are not
        // part of the entity, so a mapped model arrives with these members unset and the caller
        // must fill them before display.
        CreateMap<UpdateTemplate, UpdateTemplateModel>()
            .ForMember(model => model.AvailableColumnDestinations, options => options.Ignore())
            .ForMember(model => model.AvailableImportFileTypes, options => options.Ignore())
            .ForMember(model => model.AvailableProductKeys, options => options.Ignore())
            .ForMember(model => model.AvailableDecimalDelimiters, options => options.Ignore())
            .ForMember(model => model.AvailableFileSources, options => options.Ignore())
            .ForMember(model => model.AvailableWarehouses, options => options.Ignore())
            .ForMember(model => model.AvailableManufacturers, options => options.Ignore())
            .ForMember(model => model.AvailableVendors, options => options.Ignore())
            .ForMember(model => model.AvailableEmailAccounts, options => options.Ignore())
            .ForMember(model => model.CopyImportTemplate, options => options.Ignore())
            .ForMember(model => model.FTPSettings, options => options.Ignore())
            .ForMember(model => model.SheduleSettings, options => options.Ignore())
            .ForMember(model => model.IsRunning, options => options.Ignore());

        // File source, decimal delimiter, product key and import file type are skipped, so mapping
        // a posted model onto a stored template leaves those four entity values unchanged.
        CreateMap<UpdateTemplateModel, UpdateTemplate>()
            .ForMember(entity => entity.FileSource, options => options.Ignore())
            .ForMember(entity => entity.DecimalDelimiter, options => options.Ignore())
            .ForMember(entity => entity.ProductKey, options => options.Ignore())
            .ForMember(entity => entity.ImportFileType, options => options.Ignore());
        #endregion

        #region UpdateColumn

        // ColumnDestination is skipped here, while the reverse map copies every matching member
        // with no exceptions.
        CreateMap<UpdateColumn, UpdateColumnModel>().ForMember(model => model.ColumnDestination, options => options.Ignore());
        CreateMap<UpdateColumnModel, UpdateColumn>();

        #endregion

        #region UpdateReport

        // CreatedOn and ReportLevel are not copied into the model, so both stay at their defaults
        // unless set after mapping.
        CreateMap<UpdateReport, UpdateReportModel>().ForMember(model => model.CreatedOn, options => options.Ignore())
            .ForMember(model => model.ReportLevel, options => options.Ignore());

        CreateMap<UpdateReportModel, UpdateReport>()
            .ForMember(entity => entity.ReportLevel, options => options.Ignore());
        #endregion

        #region AutomaticUpdatesSettings

        CreateMap<AutomaticUpdatesSettings, AutomaticUpdatesSettingsModel>()
            .ForMember(model => model.StoreUrl, options => options.Ignore())
            .ForMember(model => model.TaskRunTimeoutWarning, options => options.Ignore())
            .ForMember(model => model.LicenseStatus, options => options.Ignore());

        // Version and TaskSecret are skipped, so saving the settings form through this map keeps
        // the stored values of both.
        CreateMap<AutomaticUpdatesSettingsModel, AutomaticUpdatesSettings>()
            .ForMember(entity => entity.Version, options => options.Ignore())
            .ForMember(entity => entity.TaskSecret, options => options.Ignore());

        #endregion
    }

    #endregion
}
