namespace MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;

/// <summary>
/// Represents the check of a server's key (SFTP) or certificate (FTPES) against the template's saved fingerprint
/// </summary>
public class SftpHostKeyCheck
{
    /// <summary>
    /// Gets or sets the fingerprint saved in the template; empty when none
    /// </summary>
    public string SavedFingerprint { get; set; }

    /// <summary>
    /// Gets or sets the fingerprint the server showed
    /// </summary>
    public string ServerFingerprint { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the server was refused
    /// </summary>
    public bool Refused { get; set; }
}
