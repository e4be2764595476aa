// Stand-in for the vendor's licence server, which no one can reach from here.
// It always refuses: it knows no serial number, grants no licence and no trial, and reports no trial end.

namespace LicenseServerStandIn;

/// <summary>
/// The licence server's answer, with its verdict: always a refusal
/// </summary>
/// <param name="Status">Licence status as the server names it (the names of the plugin's LicenseStatus)</param>
/// <param name="Granted">Whether the server granted what was asked (a trial renewal)</param>
/// <param name="Message">Why the server refused</param>
/// <param name="TrialPeriodEnd">Trial end the server reported; null when it reported none</param>
public record LicenseServerReply(string Status, bool Granted, string Message, DateTime? TrialPeriodEnd);

/// <summary>
/// Stand-in for the vendor's licence server, always refusing
/// </summary>
public class LicenseServer
{
    /// <summary>
    /// Asks the server to register a serial number for a store
    /// </summary>
    public Task<LicenseServerReply> RegisterAsync(string serialNumber, string storeUrl)
    {
        return Task.FromResult(string.IsNullOrWhiteSpace(serialNumber)
            ? new LicenseServerReply("Unregistered", false, "The licence server refused: no serial number was sent.", null)
            : new LicenseServerReply("BadSerialNumber", false, "The licence server refused: the serial number is not known.", null));
    }

    /// <summary>
    /// Asks the server to renew the trial period of a store
    /// </summary>
    public Task<LicenseServerReply> RenewTrialAsync(string serialNumber, string storeUrl)
    {
        return Task.FromResult(new LicenseServerReply(string.IsNullOrWhiteSpace(serialNumber) ? "Unregistered" : "BadSerialNumber",
            false, "The licence server refused to renew the trial period.", null));
    }
}
