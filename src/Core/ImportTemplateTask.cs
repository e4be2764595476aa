/*
 * Holds whether an import run is active, with its UTC start and end times.
 */
using System;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core
{
    public class ImportTemplateTask
    {
        public bool IsRunning;
        public DateTime? StartTimeUtc;
        public DateTime? EndTimeUtc;
    }
}
