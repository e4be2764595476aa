namespace MelveVo.Plugin.Feed.AutomaticUpdates.Domain;

/// <summary>
/// Represents a file source
/// </summary>
public enum FileSource
{
    /// <summary>
    /// Numbered implicitly from zero, so inserting a member shifts every later value.
    /// </summary>
    Folder,
    Url,
    FTP,
    UploadZipFile,
    UploadFile,
}
