namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core;

/// <summary>
/// Represents an import manager for CSV and TXT files
/// </summary>
public partial interface IImportManagerProcessingCSV : IImportManagerProcessing
{
}
