namespace MelveVo.Plugin.Feed.AutomaticUpdates.Domain;

/// <summary>
/// Represents an encoding adjustment
/// </summary>
public enum EncodingAdjustment
{
    /// <summary>
    /// Auto-determined by the server
    /// </summary>
    Auto,

    /// <summary>
    /// UTF8
    /// </summary>
    UTF8,

    /// <summary>
    /// Windows 1251
    /// </summary>
    Windows1251,

    /// <summary>
    /// ISO-8859-7
    /// </summary>
    ISO88597,

    /// <summary>
    /// UTF-16(Unicode)
    /// </summary>
    Unicode,
}
