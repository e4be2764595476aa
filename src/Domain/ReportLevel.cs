namespace MelveVo.Plugin.Feed.AutomaticUpdates.Domain;

/// <summary>
/// Represents report level
/// </summary>
public enum ReportLevel
{
    /// <summary>
    /// Starts at 1, so the default value 0 matches no report level.
    /// </summary>
    Success = 1,
    Warning = 2,
    Error = 3,
}
