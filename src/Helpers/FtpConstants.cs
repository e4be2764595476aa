namespace MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;

/// <summary>
/// Represents the values of the FTP protocol list
/// </summary>
public static class FtpConstants
{
    /// <summary>
    /// No protocol: empty, so FTPHelper asks for one instead of connecting
    /// </summary>
    public const string None = "";

    /// <summary>
    /// SFTP
    /// </summary>
    public const string Sftp = "SFTP";

    /// <summary>
    /// FTP
    /// </summary>
    public const string Ftp = "FTP";
}
