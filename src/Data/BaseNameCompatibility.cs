using System;
using System.Collections.Generic;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Data;

/// <summary>
/// Represents data entity naming compatibility
/// </summary>
public class BaseNameCompatibility : INameCompatibility
{
    #region Properties

    /// <summary>
    /// Gets a dictionary of table and their compatible names
    /// </summary>
    public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
    {
        { typeof(UpdateTemplate), "MelveVo_AutomaticUpdates_Template" },
        { typeof(UpdateReport), "MelveVo_AutomaticUpdates_Report" },
        { typeof(UpdateColumn), "MelveVo_AutomaticUpdates_Column" }
    };

    public Dictionary<(Type, string), string> ColumnName => new Dictionary<(Type, string), string>();
    #endregion
}
