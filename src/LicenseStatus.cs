namespace MelveVo.Plugin.Feed.AutomaticUpdates;

/// <summary>
/// Represents value for license status
/// </summary>
public enum LicenseStatus
{
    Unregistered = 0,
    Registered = 1,
    /// <summary>
    /// Value 2 is skipped; keep existing numbers when adding members.
    /// </summary>
    Expired = 3,
    BadProof = 4,
    BadSerialNumber = 5,
    Development = 6,
    ContactToSupport = 7,
    TrialExpired = 8,
}
