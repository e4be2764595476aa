/*
 * Helpers on an update template: one decides by extension whether a file name fits the template's
 * import type, and the other condenses messages into one stored report. SaveReportAsync joins the
 * messages with newlines, shortens long text to a head and a tail, and inserts an UpdateReport
 * through the automatic updates service resolved from the engine, stamped with the current UTC
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Services;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Extentions;

public static class UpdateTemplateExtentions
{
    public static bool IsImportFile(this UpdateTemplate importTemplate, string fileName, bool allowZip = true)
    {
        if (string.IsNullOrEmpty(fileName))
            return false;

        // The .zip check runs before the type switch, so "feed.ZIP" is accepted even for an XML
        // template while allowZip is true.
        if (allowZip && fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            return true;

        // Every comparison ignores case, so "Prices.CSV" matches a CSV template. A type not listed
        // in the switch returns false.
        switch (importTemplate.ImportFileType)
        {
            case ImportFileType.CSV:
                return fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase);
            case ImportFileType.TXT:
                return fileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase);
            case ImportFileType.XLSX:
                return fileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase);
            case ImportFileType.XML:
                return fileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase);
            default:
                return false;
        }
    }

    public static async Task SaveReportAsync(this UpdateTemplate importTemplate, IList<string> reportMessages, ReportLevel reportLevel = ReportLevel.Error)
    {
        // Nothing is stored for a null template, a null list or an empty list.
        if (importTemplate == null || reportMessages == null || !reportMessages.Any())
            return;

        const int maxLength = 1000;
        const int headLength = 600;
        const int tailLength = 380;

        var messages = string.Join(Environment.NewLine, reportMessages);

        // The kept text is 600 + 3 + 380 = 983 characters, which stays under the limit. For
        // example, 1500 characters keep characters 0–599, then "...", then characters 1120–1499.
        // Text of exactly 1000 characters is kept whole.
        if (messages.Length > maxLength)
            messages = messages.Substring(0, headLength) + "..." + messages.Substring(messages.Length - tailLength);

        // The report level defaults to Error when the caller passes none.
        await EngineContext.Current.Resolve<IAutomaticUpdatesService>().InsertImportReportAsync(new UpdateReport
        {
            ImportTemplateId = importTemplate.Id,
            ReportLevel = reportLevel,
            CreatedOnUtc = DateTime.UtcNow,
            FullMessage = messages
        });
    }
}
