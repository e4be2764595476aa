/*
 * Static identifiers for this plugin and related plugins, plus the release number that
 * AutomaticUpdatesPlugin compares with the stored settings Version.
 */
using Nop.Core.Domain.Messages;
using System;

namespace MelveVo.Plugin.Feed.AutomaticUpdates;

public static class PluginLog
{
    public static string SystemName => "MelveVo.Plugin.Feed.AutomaticUpdates";

    public static string SystemName2 => "MelveVo.Plugin.Import.CustomCsvImporter";

    public static string SystemName2All => "MelveVo.Plugin.Feed.Custom";

    public static string SystemName3 => "MelveVo.Plugin.Import.NewCsvImporter";

    public static string Folder => "melvevo";

    /// <summary>
    /// Current release version of the plugin
    /// </summary>
    public const int ReleaseVersion = 110;

    public static DateTime NopCommerceReleaseDate => new(2026, 10, 27);
}
