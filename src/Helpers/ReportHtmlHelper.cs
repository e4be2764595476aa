using System.Net;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;

/// <summary>
/// Represents the HTML form of a report text
/// </summary>
public static class ReportHtmlHelper
{
    /// <summary>
    /// HTML-encodes the report text and keeps its line breaks as &lt;br /&gt;
    /// </summary>
    public static string Sanitize(string text)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        return WebUtility.HtmlEncode(text.Replace("\r\n", "\n"))
            .Replace("\n", "<br />");
    }
}
