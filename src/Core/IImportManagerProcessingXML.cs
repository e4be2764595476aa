namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core;

/// <summary>
/// Represents an import manager for XML files
/// </summary>
public partial interface IImportManagerProcessingXML : IImportManagerProcessing
{
}
