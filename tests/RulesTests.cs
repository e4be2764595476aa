/*
 * Checks three pieces that need no request: CsvFileReader, ImportManagerAttributeParser and
 * TaskRunTimeoutHelper. The timeout helper still takes the host's localization service, which is
 * reached through WithServicesAsync on the shared host.
 */
using System.Text;
using MelveVo.Plugin.Feed.AutomaticUpdates.Core;
using MelveVo.Plugin.Feed.AutomaticUpdates.ImportManager;
using MelveVo.Plugin.Feed.AutomaticUpdates.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Tests;

/// <summary>
/// The rules the jobs rest on that run without the host: the CSV reader, the settings parser, the timeout warning
/// </summary>
[Collection("host")]
public class RulesTests(HostFixture host)
{
    /// <summary>
    /// Wraps the text in a UTF-8 memory stream and reads until ReadRowAsync returns false. The one
    /// CsvRow is reused for every read, so each row is copied into a new list before the next read.
    /// </summary>
    private static async Task<List<List<string>>> ReadCsvAsync(string text, string delimiter, string enclosure = "\"")
    {
        using var reader = new CsvFileReader(new MemoryStream(Encoding.UTF8.GetBytes(text)), Encoding.UTF8, delimiter, enclosure);
        var rows = new List<List<string>>();
        var row = new CsvRow();
        while (await reader.ReadRowAsync(row))
            rows.Add([.. row]);
        return rows;
    }

    [Fact]
    public async Task CsvReaderSplitsEnclosedDoubledTabAndTrailingFieldsOverCrlfAndLf()
    {
        // Trace: row one has an enclosed delimiter and doubled quotes; "d;;" gives three fields,
        // two of them empty; the blank line from "\n\n" yields no row (three rows, not four);
        // "multi\nline" keeps its newline because it is enclosed. CRLF and LF both end a row.
        var rows = await ReadCsvAsync("a;\"b;c\";\"say \"\"hi\"\"\"\r\nd;;\n\ne;\"multi\nline\"", ";");
        Assert.Equal(3, rows.Count);
        Assert.Equal(["a", "b;c", "say \"hi\""], rows[0]);
        Assert.Equal(["d", "", ""], rows[1]);
        Assert.Equal(["e", "multi\nline"], rows[2]);

        // The verbatim @"\t" passes a backslash and a t, which the reader treats as a tab; the
        // comma in "1,5" and the space in "y z" stay inside their fields.
        Assert.Equal([["x", "1,5", "y z"]], await ReadCsvAsync("x\t1,5\ty z\n", @"\t"));
        // The enclosure character can be a single quote.
        Assert.Equal([["q", "r"]], await ReadCsvAsync("'q','r'", ",", "'"));
    }

    [Fact]
    public void ParserRoundTripsFtpSettingsFingerprintAndSchedule()
    {
        var parser = new ImportManagerAttributeParser();
        // Starts from null XML; the hostname goes in with surrounding spaces and must come back
        // trimmed as "host.local".
        var xml = parser.AddFTPSettings(null, "SFTP", " host.local ", "2222", "user", "secret", true);
        xml = parser.SetFTPServerFingerprint(xml, "SHA256:abc");

        parser.GetFTPSettings(xml, out var protocol, out var hostname, out var port, out var username, out var password, out var passive);
        Assert.Equal(("SFTP", "host.local", "2222", "user", "secret", true), (protocol, hostname, port, username, password, passive));
        Assert.Equal("SHA256:abc", parser.GetFTPServerFingerprint(xml));
        // AddFTPSettings on XML that already holds settings replaces every value rather than
        // adding a second set.
        parser.GetFTPSettings(parser.AddFTPSettings(xml, "FTP", "new.local", "21", "other", "changed", false), out protocol, out hostname, out port, out username, out password, out passive);
        Assert.Equal(("FTP", "new.local", "21", "other", "changed", false), (protocol, hostname, port, username, password, passive));
        // Settings written without a fingerprint return "" for it, not null.
        Assert.Equal("", parser.GetFTPServerFingerprint(parser.AddFTPSettings(null, "FTP", "h", "", "", "", false)));

        // Days and 12-hour times are strings paired by position: day 1 at 01:00 PM, day 5 at 12:30
        // AM.
        var schedule = parser.AddSheduleSettings(null, ["1", "5"], ["01:00:00 PM", "12:30:00 AM"]);
        parser.GetSheduleSettings(schedule, out var days, out var times);
        Assert.Equal(["1", "5"], days);
        Assert.Equal(["01:00:00 PM", "12:30:00 AM"], times);
        // Adding to an existing schedule replaces it: only day 2 remains.
        parser.GetSheduleSettings(parser.AddSheduleSettings(schedule, ["2"], ["06:00:00 AM"]), out days, out times);
        Assert.Equal(["2"], days);
        Assert.Equal(["06:00:00 AM"], times);

        // Input that is not XML yields two empty lists instead of an exception.
        parser.GetSheduleSettings("not xml", out days, out times);
        Assert.Empty(days);
        Assert.Empty(times);
    }

    [Fact]
    public async Task TimeoutWarningOnlyWhenThePluginTimeoutIsNotBelowTheHostsOne()
    {
        // Arguments are the plugin timeout in seconds, then the host timeout in milliseconds, both
        // nullable. Null, zero, and 50 with no host value give no warning; 200 with no host value
        // gives a warning naming 200 and 100; 60 s against 60001 ms is below and gives none; 7200
        // s against 7200000 ms is equal and warns.
        var warnings = await host.WithServicesAsync(async sp =>
        {
            var localization = sp.GetRequiredService<ILocalizationService>();
            return new[]
            {
                await TaskRunTimeoutHelper.GetWarningAsync(localization, null, 1000),
                await TaskRunTimeoutHelper.GetWarningAsync(localization, 0, 1000),
                await TaskRunTimeoutHelper.GetWarningAsync(localization, 50, null),
                await TaskRunTimeoutHelper.GetWarningAsync(localization, 200, null),
                await TaskRunTimeoutHelper.GetWarningAsync(localization, 60, 60001),
                await TaskRunTimeoutHelper.GetWarningAsync(localization, 7200, 7200000)
            };
        });

        Assert.All(warnings[..3], w => Assert.Equal("", w));
        Assert.Contains("200", warnings[3]);
        Assert.Contains("100", warnings[3]);
        Assert.Equal("", warnings[4]);
        Assert.Contains("7200000", warnings[5]);
        // The "{0}" placeholder of the localized text must be filled in, not left as is.
        Assert.DoesNotContain("{0}", warnings[5]);
    }
}
