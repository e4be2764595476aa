namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core;

/// <summary>
/// Represents a import attribute parser
/// </summary>
public partial interface IImportManagerAttributeParser
{
    /// <summary>
    /// Add ftp settings to attribute
    /// </summary>
    /// <param name="attributes">Old attribute</param>
    /// <param name="protocol">Protocol</param>
    /// <param name="hostname">Hostname</param>
    /// <param name="port">Port</param>
    /// <param name="username">Username</param>
    /// <param name="password">Password</param>
    /// <param name="passivemode">Passive mode</param>
    /// <returns>New attribute</returns>
    string AddFTPSettings(string attributes, string protocol, string hostname, string port, string username, string password, bool passivemode);

    /// <summary>
    /// Get ftp settings from attribute
    /// </summary>
    /// <param name="attributes">Attributes</param>
    /// <param name="protocol">Protocol</param>
    /// <param name="hostname">Hostname</param>
    /// <param name="port">Port</param>
    /// <param name="username">Username</param>
    /// <param name="password">Password</param>
    /// <param name="passivemode">Passivemode</param>
    void GetFTPSettings(string attributes, out string protocol, out string hostname, out string port, out string username, out string password, out bool passivemode);

    /// <summary>
    /// Get ftpserver fingerprint from attributes
    /// </summary>
    /// <param name="attributes">Attributes</param>
    /// <returns>Fingerprint</returns>
    string GetFTPServerFingerprint(string attributes);

    /// <summary>
    /// Add fingerprint to attribute
    /// </summary>
    /// <param name="attributes">Old attribute</param>
    /// <param name="fingerprint">New fingerprint</param>
    /// <returns>New attribute</returns>
    string SetFTPServerFingerprint(string attributes, string fingerprint);

    /// <summary>
    /// Add shedule settings to attribute
    /// </summary>
    /// <param name="attributes">Old attribute</param>
    /// <param name="dayweeks">Dayweeks</param>
    /// <param name="times">Times</param>
    /// <returns>New attribute</returns>
    string AddSheduleSettings(string attributes, List<string> dayweeks, List<string> times);

    /// <summary>
    /// Get shedule settings from attribute
    /// </summary>
    /// <param name="attributes">Attributes</param>
    /// <param name="dayweeks">Dayweeks</param>
    /// <param name="times">Times</param>
    void GetSheduleSettings(string attributes, out List<string> dayweeks, out List<string> times);
}
