using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MelveVo.Plugin.Feed.AutomaticUpdates.Core;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Services;
using Nop.Core.Infrastructure;
using Renci.SshNet;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;

/// <summary>
/// Represents trust on first connect: the server's fingerprint is saved in the template's FTP settings
/// on the first connection, and a server showing another one is refused
/// </summary>
public static class ServerFingerprintHelper
{
    #region Fields

    //FTPES certificate checks by FTP host
    private static readonly ConcurrentDictionary<string, (SftpHostKeyCheck Check, UpdateTemplate Template)> _certificateChecks =
        new(StringComparer.OrdinalIgnoreCase);

    #endregion

    #region Utilities

    private static bool SameFingerprint(string saved, string shown)
    {
        //ssh-keygen shows the SHA256 fingerprint with this prefix
        saved = saved.Trim();
        if (saved.StartsWith("SHA256:", StringComparison.OrdinalIgnoreCase))
            saved = saved[7..];

        return string.Equals(saved, shown, StringComparison.Ordinal);
    }

    private static string GetHost(string ftpPath)
    {
        return Uri.TryCreate(ftpPath, UriKind.Absolute, out var uri) ? uri.Host : null;
    }

    private static bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        var host = (sender as SslStream)?.TargetHostName ?? (sender as WebRequest)?.RequestUri.Host;
        if (host is null || certificate is null || !_certificateChecks.TryGetValue(host, out var entry))
            return sslPolicyErrors == SslPolicyErrors.None;

        var check = entry.Check;
        check.ServerFingerprint = certificate.GetCertHashString(HashAlgorithmName.SHA256);

        if (string.IsNullOrEmpty(check.SavedFingerprint))
        {
            //the validation callback is synchronous
            SaveHostKeyAsync(entry.Template, check, null).GetAwaiter().GetResult();
            return true;
        }

        check.Refused = !string.Equals(check.SavedFingerprint.Trim(), check.ServerFingerprint, StringComparison.OrdinalIgnoreCase);

        return !check.Refused;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Checks the SFTP server's host key against the template's saved fingerprint when the client connects
    /// </summary>
    /// <param name="client">SFTP client, not connected yet</param>
    /// <param name="template">Template</param>
    /// <returns>The check, filled when the client connects</returns>
    public static SftpHostKeyCheck CheckHostKey(this SftpClient client, UpdateTemplate template)
    {
        var attributeParser = EngineContext.Current.Resolve<IImportManagerAttributeParser>();
        var check = new SftpHostKeyCheck { SavedFingerprint = attributeParser.GetFTPServerFingerprint(template.FTPSettingsXML) };

        client.HostKeyReceived += (_, e) =>
        {
            check.ServerFingerprint = e.FingerPrintSHA256;
            if (!string.IsNullOrWhiteSpace(check.SavedFingerprint) && !SameFingerprint(check.SavedFingerprint, e.FingerPrintSHA256))
            {
                check.Refused = true;
                e.CanTrust = false;
            }
        };

        return check;
    }

    /// <summary>
    /// Adds an error naming both fingerprints when the server was refused
    /// </summary>
    public static void AddHostKeyError(this SftpHostKeyCheck? check, List<string> errors)
    {
        if (check is null || !check.Refused || errors is null)
            return;

        errors.Add($"The server's fingerprint '{check.ServerFingerprint}' differs from the fingerprint saved in the template '{check.SavedFingerprint}', so the connection was refused. " +
            "If the server's key has changed, clear the server fingerprint in the template's FTP settings.");
    }

    /// <summary>
    /// Saves the fingerprint the server showed in the template when none was saved
    /// </summary>
    /// <param name="template">Template</param>
    /// <param name="check">Check of the connection</param>
    /// <param name="messages">Messages to add a note to; may be null</param>
    public static async Task SaveHostKeyAsync(UpdateTemplate template, SftpHostKeyCheck check, List<string> messages)
    {
        if (template is null || check is null || !string.IsNullOrWhiteSpace(check.SavedFingerprint) || string.IsNullOrEmpty(check.ServerFingerprint))
            return;

        var attributeParser = EngineContext.Current.Resolve<IImportManagerAttributeParser>();
        template.FTPSettingsXML = attributeParser.SetFTPServerFingerprint(template.FTPSettingsXML, check.ServerFingerprint);
        await EngineContext.Current.Resolve<IAutomaticUpdatesService>().UpdateImportTemplateAsync(template);
        check.SavedFingerprint = check.ServerFingerprint;

        messages?.Add($"The server's fingerprint '{check.ServerFingerprint}' has been saved in the template.");
    }

    /// <summary>
    /// Checks the FTPES server's certificate against the template's saved fingerprint (SHA-256 hash of the certificate)
    /// </summary>
    /// <param name="ftpPath">FTP URI of the request</param>
    /// <param name="template">Template</param>
    public static void UseCertificateValidation(this string ftpPath, UpdateTemplate template)
    {
        var host = GetHost(ftpPath);
        if (host is null || template is null)
            return;

        var attributeParser = EngineContext.Current.Resolve<IImportManagerAttributeParser>();
        var check = new SftpHostKeyCheck { SavedFingerprint = attributeParser.GetFTPServerFingerprint(template.FTPSettingsXML) };
        _certificateChecks[host] = (check, template);

        ServicePointManager.ServerCertificateValidationCallback = ValidateCertificate;
    }

    /// <summary>
    /// Adds an error naming both fingerprints when the FTPES server's certificate was refused
    /// </summary>
    public static void AddCertificateError(this string ftpPath, List<string> errors)
    {
        var host = GetHost(ftpPath);
        if (host is null || errors is null || !_certificateChecks.TryRemove(host, out var entry))
            return;

        entry.Check.AddHostKeyError(errors);
    }

    #endregion
}
