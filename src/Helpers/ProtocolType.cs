namespace MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;

/// <summary>
/// Represents the FTP protocols, lower-cased as FTPHelper compares them
/// </summary>
public static class ProtocolType
{
    /// <summary>
    /// SSH file transfer
    /// </summary>
    public const string SFTP = "sftp";

    /// <summary>
    /// FTP; also the URI scheme FtpWebRequest needs
    /// </summary>
    public const string FTPS = "ftp";

    /// <summary>
    /// FTP with explicit TLS
    /// </summary>
    public const string FTPES = "ftpes";
}
