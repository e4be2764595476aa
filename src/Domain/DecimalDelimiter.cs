namespace MelveVo.Plugin.Feed.AutomaticUpdates.Domain;

/// <summary>
/// Represents a decimal delimiter
/// </summary>
public enum DecimalDelimiter
{
    /// <summary>
    /// Dot
    /// </summary>
    Dot,

    /// <summary>
    /// Comma
    /// </summary>
    Comma,
}
