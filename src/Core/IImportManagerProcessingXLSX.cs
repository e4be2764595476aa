namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core;

/// <summary>
/// Represents an import manager for Excel XLSX files
/// </summary>
public partial interface IImportManagerProcessingXLSX : IImportManagerProcessing
{
}
