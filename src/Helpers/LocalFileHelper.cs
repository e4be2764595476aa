using System;
using System.IO;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;

/// <summary>
/// Represents helpers for local file names and paths
/// </summary>
public static class LocalFileHelper
{
    /// <summary>
    /// Gets the URL without its query and fragment
    /// </summary>
    public static string RemoveUrlQuery(string url)
    {
        if (string.IsNullOrEmpty(url))
            return url;

        var index = url.IndexOfAny(['?', '#']);
        return index < 0 ? url : url[..index];
    }

    /// <summary>
    /// Gets the full path of a relative path inside a folder
    /// </summary>
    /// <returns>The full path; null when it leads outside the folder</returns>
    public static string GetPathInsideFolder(string folder, string relative)
    {
        if (string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(relative))
            return null;

        var root = Path.GetFullPath(folder);
        if (!root.EndsWith(Path.DirectorySeparatorChar))
            root += Path.DirectorySeparatorChar;

        var path = Path.GetFullPath(Path.Combine(root, relative));

        return path.StartsWith(root, OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)
            ? path
            : null;
    }
}
