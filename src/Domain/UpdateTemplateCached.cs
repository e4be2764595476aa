namespace MelveVo.Plugin.Feed.AutomaticUpdates.Domain
{
    /// <summary>
    /// Keeps a template's Id together with its scheduler and backup settings, a subset of
    /// UpdateTemplate.
    /// </summary>
    public class UpdateTemplateCached
    {
        public int Id { get; set; }
        public bool EnableScheduler { get; set; }
        public bool EnableBackUp { get; set; }
        public string BackupFolder { get; set; }
        public string SheduleSettingsXML { get; set; }
    }
}
