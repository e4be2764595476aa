/*
 * Lists the import file formats, numbered from one, so zero names none.
 */
namespace MelveVo.Plugin.Feed.AutomaticUpdates.Domain;

public enum ImportFileType
{
    CSV = 1,
    XML,
    XLSX,
    TXT,
}
