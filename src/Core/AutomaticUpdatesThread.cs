/*
 * Decides which import templates are due on a half-hourly weekly schedule and starts each one by
 * posting its id to the store's own RunTask endpoint. It also purges old backup files and old
 * import reports. UploadAllTemplatesAsync drives the cycle: it reads a cached lightweight list of
 * templates, cleans backups, filters with ShouldScheduleAsync, then calls RunAsync for each due
 * template and optionally queues a report email. ImportImportTemplateAsync does the actual import
 * in-process and records it in templateTasks while it runs. IsRunning reads templateTasks, which
 * RunAsync and the upload loop use to skip templates already being imported on this instance.
 */
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;
using MelveVo.Plugin.Feed.AutomaticUpdates.Infrastructure.Cache;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using MelveVo.Plugin.Feed.AutomaticUpdates.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Messages;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using System.Collections.Concurrent;
using System.Text;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core
{
    /// <summary>
    /// Holds no per-call state apart from the logger and the templateTasks map; settings and
    /// services are resolved from EngineContext on each use rather than injected.
    /// </summary>
    public class AutomaticUpdatesThread : IAutomaticUpdatesThread
    {
        
        private readonly ZENDATRALogger logger;
        /// <summary>
        /// Keyed by template id, an entry exists only while ImportImportTemplateAsync is running
        /// for that id, because its finally block removes it; IsRunning therefore sees only imports
        /// started in this process.
        /// </summary>
        private ConcurrentDictionary<int, ImportTemplateTask> templateTasks;

        public AutomaticUpdatesThread()
        {
            logger = new ZENDATRALogger(true);
            templateTasks = new ConcurrentDictionary<int, ImportTemplateTask>();
        }

        #region Log

        /// <summary>
        /// Writes through the plugin logger only when the showDebugInfo setting is on.
        /// </summary>
        private async Task LogAsync(string message)
        {
            if (showDebugInfo)
            {
                await logger.LogMessageAsync(message);
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// These properties resolve the settings object on every read, so a settings change is seen
        /// on the next access without rebuilding this class.
        /// </summary>
        private bool useLoadBalancer => EngineContext.Current.Resolve<AutomaticUpdatesSettings>().UseLoadBalancer;
        
        private bool showDebugInfo => EngineContext.Current.Resolve<AutomaticUpdatesSettings>().showDebugInfo;

        /// <summary>
        /// Builds the base address for self-calls from the current store: lowercase and trimmed,
        /// http upgraded to https when the store has SSL enabled, then downgraded back to http when
        /// a load balancer is configured, and always ending in a slash.
        /// </summary>
        private async Task<string> GetUrlAsync()
        {
            try
            {
                var store = await EngineContext.Current.Resolve<IStoreContext>().GetCurrentStoreAsync();
                string baseUrl = store.Url;
                if (string.IsNullOrWhiteSpace(baseUrl))
                {
                    // A store without a configured URL yields an empty string instead of an
                    // exception.
                    return "";
                }

                // force SSL
                baseUrl = baseUrl.ToLower().Trim();
                if (store.SslEnabled
                    && !baseUrl.StartsWith("https://"))
                {
                    // Replace swaps every occurrence of the scheme text, not only the prefix.
                    baseUrl = baseUrl.Replace("http://", "https://");
                }

                if (useLoadBalancer)
                {
                    // when a load balancer is trerminating SSL don't force SSL end to end
                    // but force it only between load balancer and the store server itself which is tipically 
                    // not accessible from the internet
                    baseUrl = baseUrl.Replace("https://", "http://");
                }

                // append '/' if doesn't exist
                if (!baseUrl.EndsWith("/"))
                {
                    // Guarantees the relative route appended by GetImportTemplateTaskUrlAsync is
                    // joined with exactly one separator when the store URL lacked a trailing
                    // slash.
                    baseUrl += "/";
                }
                return baseUrl;
            }
            catch { throw; }
        }

        #endregion
        #region Import Template

        /// <summary>
        /// Import products or categories using import template
        /// </summary>
        /// <param name="importTemplate">Import template</param>
        public virtual async Task ImportImportTemplateAsync(UpdateTemplate importTemplate, bool fake = false)
        {
            // Templates without a name are ignored silently, so no task entry is recorded for
            // them.
            if (importTemplate == null
                || string.IsNullOrWhiteSpace(importTemplate.Name)
                )
            {
                return;
            }            
            if (showDebugInfo)
            {
                await LogAsync($"BEGIN ExecuteImportTemplateAsync {importTemplate.Id} - {importTemplate.Name}");
            }

            var templateTask = new ImportTemplateTask
            {
                IsRunning = true,
                StartTimeUtc = DateTime.UtcNow
            };

            // Any existing entry for the same id is replaced by the new task object.
            templateTasks.AddOrUpdate(importTemplate.Id, templateTask, (key, oldValue) =>
            {
                return templateTask;
            });

            try
            {
                IImportManagerProcessing? import = null;

                // CSV and TXT share the CSV processor; any other file type leaves import null, so
                // nothing is imported but the task entry is still added and then removed.
                switch (importTemplate.ImportFileType)
                {
                    case ImportFileType.CSV:
                    case ImportFileType.TXT:
                        import = EngineContext.Current.Resolve<IImportManagerProcessingCSV>();
                        break;
                    case ImportFileType.XLSX:
                        import = EngineContext.Current.Resolve<IImportManagerProcessingXLSX>();
                        break;
                    case ImportFileType.XML:
                        import = EngineContext.Current.Resolve<IImportManagerProcessingXML>();
                        break;
                }

                if (import != null)
                {
                    await  import.ExecuteImportAsync(importTemplate, fake);
                }
            }
            finally { 
                // The finally block runs even when the import throws, so the id is always released
                // and IsRunning returns false again.
                templateTask.EndTimeUtc = DateTime.UtcNow;
                templateTasks.TryRemove(importTemplate.Id, out _);
            }
        }

        /// <summary>
        /// Deletes backup files for one template whose names start with "Import_{id}_" and whose
        /// creation time is older than the given number of days; with days = 7 a file created eight
        /// days ago is deleted and one created six days ago is kept.
        /// </summary>
        private async Task RemoveOldBackupAsync(UpdateTemplateCached importTemplate, int days)
        {
            try
            {
                if (importTemplate != null
                    && importTemplate.EnableBackUp
                    && !string.IsNullOrWhiteSpace(importTemplate.BackupFolder))
                {
                    var nopFileProvider = EngineContext.Current.Resolve<INopFileProvider>();

                    var folder = importTemplate.BackupFolder;

                    if(!Path.IsPathRooted(folder))
                    {
                        // Relative backup folders are resolved against the application root
                        // through MapPath.
                        folder = nopFileProvider.MapPath(folder);
                    }

                    if (nopFileProvider.DirectoryExists(folder))
                    {
                        // Holds the file being processed so the error log names the file that
                        // failed.
                        string name = "";

                        try
                        {

                            var files = nopFileProvider.GetFiles(folder, $"Import_{importTemplate.Id}_*", true);
                            foreach (var file in files)
                            {
                                name = file;

                                var modificationDateTime = nopFileProvider.GetCreationTime(file);
                                if (modificationDateTime < DateTime.Now.AddDays(-days))
                                {
                                    nopFileProvider.DeleteFile(file);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error is logged and not rethrown, so a failing file stops the
                            // remaining files of this template but lets the caller continue with
                            // the next template.
                            await EngineContext.Current.Resolve<ILogger>().ErrorAsync($"Error while removing old backup {importTemplate.Id}-{name}", ex);
                        }
                    }
                }
            }
            catch { throw; }
        }
        #endregion

        /// <summary>
        /// Scheduled entry point: one pass cleans backups for every cached template, collects the
        /// due templates, runs them one after another, emails their reports, and finally purges old
        /// import reports.
        /// </summary>
        public virtual async Task UploadAllTemplatesAsync()
        {
            try
            {
                var settings = EngineContext.Current.Resolve<AutomaticUpdatesSettings>();


                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Start task");


                List<UpdateTemplate> templatesToLoad = new List<UpdateTemplate>();

                var automaticUpdatesService = EngineContext.Current.Resolve<IAutomaticUpdatesService>();

                var cache = EngineContext.Current.Resolve<IStaticCacheManager>();
                var cacheKey = cache.PrepareKeyForDefaultCache(ModelCacheEventConsumer.AutomaticUpdatesAll_CacheKey);

                // The cache stores only the fields needed for cleanup and scheduling; the full
                // template is loaded by id later, and only for templates that are due.
                var importTemplates = await cache.GetAsync(cacheKey, async () =>
                {
                    var cachedTemplates = new List<UpdateTemplateCached>();
                    var templates = await automaticUpdatesService.GetAllImportTemplatesAsync();

                    foreach(var item in templates)
                    {
                        cachedTemplates.Add(new UpdateTemplateCached { Id = item.Id, EnableBackUp = item.EnableBackUp, BackupFolder = item.BackupFolder, EnableScheduler = item.EnableScheduler, SheduleSettingsXML = item.SheduleSettingsXML});
                    }

                    return cachedTemplates;
                });

                foreach (var importTemplate in importTemplates)
                {
                    #region Backup
                    // Backup cleanup runs for every template whether or not its scheduler is
                    // enabled, and any failure is swallowed so scheduling still proceeds.
                    if (settings.DeleteBackupAfterDays > 0)
                    {
                        try
                        {
                            await RemoveOldBackupAsync(importTemplate, settings.DeleteBackupAfterDays);
                        }
                        catch { }
                    }
                    #endregion

                    if (importTemplate != null && importTemplate.EnableScheduler)
                    {
                        try
                        {
                            // A template is due only during the half hour of one of its configured
                            // times, so each matching run of this method within that window adds
                            // it again; IsRunning is the only guard against overlap.
                            if (await ShouldScheduleAsync(importTemplate))
                            {
                                var template = await automaticUpdatesService.GetImportTemplateByIdAsync(importTemplate.Id);
                                if (template != null)
                                {
                                    templatesToLoad.Add(template);
                                    sb.AppendLine($"Add task to running: {template.Id} - {template.Name}");
                                }
                            }
                            else
                            {                                
                                sb.AppendLine($"Skip task (not to run) : {importTemplate.Id}");
                            }
                        }
                        catch { throw; }
                    }
                    else
                    {
                        // Reached for templates with the scheduler disabled.
                        sb.AppendLine($"Skip task: {importTemplate.Id}");
                    }
                }

                if (showDebugInfo)
                {
                    await LogAsync($"{sb.ToString()}{Environment.NewLine}END");
                }

                // Due templates run sequentially because each RunAsync call is awaited before the
                // next starts.
                foreach(var template in templatesToLoad)
                {
                    try
                    {
                        if (IsRunning(template))
                        {
                            await LogAsync($"Skip work (alreeady running): {template.Id}");
                            continue;
                        }

                        // Captured before the run so the report query below returns reports
                        // created from this moment on, which ties the email to this run.
                        var currentDate = DateTime.UtcNow;

                        await RunAsync(template, false);


                        // Only templates with an email account set get a report, and it is sent
                        // from and to that same account address.
                        if (template.EmailAccountId > 0)
                        {
                            var queuedEmailService = EngineContext.Current.Resolve<IQueuedEmailService>();
                            var emailAccountService = EngineContext.Current.Resolve<IEmailAccountService>();
                            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
                            var emailAccount = await emailAccountService.GetEmailAccountByIdAsync(template.EmailAccountId);

                            if (emailAccount != null)
                            {
                                var currentReports = await automaticUpdatesService.GetAllImportReportsAsync(createdFromUtc: currentDate, importTemplateId:template.Id);

                                // Only the first report returned is emailed; its HTML is passed
                                // through ReportHtmlHelper.Sanitize before queuing.
                                var firstReport = currentReports.FirstOrDefault();

                                if (firstReport != null)
                                {

                                    //email
                                    var queuedEmail = new QueuedEmail
                                    {
                                        Priority = QueuedEmailPriority.Low,
                                        From = emailAccount.Email,
                                        FromName = emailAccount.DisplayName,
                                        To = emailAccount.Email,
                                        Subject = await localizationService.GetResourceAsync("MelveVo.Feed.AutomaticUpdates.Task.Clean.Subject"),
                                        Body = ReportHtmlHelper.Sanitize(firstReport.FullMessage),
                                        CreatedOnUtc = DateTime.UtcNow,
                                        EmailAccountId = template.EmailAccountId,
                                        DontSendBeforeDateUtc = null
                                    };

                                    await queuedEmailService.InsertQueuedEmailAsync(queuedEmail);
                                }
                            }
                        }
                    }
                    catch { throw; }
                }

                #region Remove
                // Deletes reports created more than DeleteLogAfterDays before now; pageSize
                // int.MaxValue fetches them all in a single page so one delete call covers them.
                if(settings.DeleteLogAfterDays > 0)
                {
                    try
                    {
                        var reports = await automaticUpdatesService.GetAllImportReportsAsync(createdToUtc: DateTime.UtcNow.AddDays(-settings.DeleteLogAfterDays), pageSize: int.MaxValue);
                        if (reports.Any())
                        {
                            await automaticUpdatesService.DeleteImportReportsAsync(reports);
                        }
                    }
                    catch { throw; }
                }
                #endregion
            }
            catch { throw; }
        }

        /// <summary>
        /// Returns true when today's day number is in the template's day list and the current UTC
        /// time lies in the half hour of one of its listed times. Example: list "08:30" at 08:45
        /// UTC is true, while at 08:15 it is false.
        /// </summary>
        private async Task<bool> ShouldScheduleAsync(UpdateTemplateCached importTemplate)
        {
            try
            {
                if (importTemplate == null)
                {
                    return false;
                }

                var currentDate = DateTime.UtcNow;
                StringBuilder sb = new StringBuilder();

                sb.AppendLine($"** Schedule for template: {importTemplate.Id}");
                var xmlSettings = importTemplate.SheduleSettingsXML;
                List<string> dayOfWeek;
                List<string> hours;
                
                // The parser fills both lists from the stored schedule XML; the code that follows
                // assumes neither list is null.
                EngineContext.Current.Resolve<IImportManagerAttributeParser>().GetSheduleSettings(xmlSettings, out dayOfWeek, out hours);

                sb.AppendLine("dayOfWeek: " + String.Join(", ", dayOfWeek));
                sb.AppendLine("hours: " + String.Join(", ", hours));
                sb.AppendLine("datetime.dayofweek:" + (int)currentDate.DayOfWeek);
                sb.AppendLine($"datetime.hour.minute:{currentDate.Hour}:{currentDate.Minute}");

                if (showDebugInfo)
                {
                    await LogAsync(sb.ToString());
                }
                // An empty day list or hour list means the template never runs.
                if (!dayOfWeek.Any() || !hours.Any())
                {
                    return false;
                }

                // DayOfWeek numbers run from Sunday as 0 to Saturday as 6, and the stored days are
                // compared as text in that same numbering.
                string currentDay = ((int)currentDate.DayOfWeek).ToString();

                if (!dayOfWeek.Any(d => d.Equals(currentDay)))
                {
                    return false;
                }

                foreach (string h in hours)
                {
                    // Entries shorter than five characters are skipped, so "8:00" is ignored and
                    // only the "08:00" form is accepted.
                    if (h.Length < 5)
                    {
                        continue;
                    }

                    // Only the hour and minute of the parsed value are used; unparsable entries
                    // are skipped.
                    if (!DateTime.TryParse(h, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var time))
                    {
                        continue;
                    }
                    var (hour, min) = (time.Hour, time.Minute);
                    
                    if (showDebugInfo)
                    {
                        await LogAsync($"Shedule check {hour}:{min}");
                    }

                    // Only minutes 0 and 30 can match: "14:00" covers 14:00–14:29 and "14:30"
                    // covers 14:30–14:59 UTC, while a time such as "14:15" never matches.
                    if (hour == currentDate.Hour &&
                        ((min == 0 && currentDate.Minute < 30)
                        || (min == 30 && currentDate.Minute >= 30)))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch { throw; }
        }

        /// <summary>
        /// Reports true only while this instance has a running import entry for the template's id.
        /// </summary>
        public virtual bool IsRunning(UpdateTemplate importTemplate)
        {
            if (importTemplate == null)
            {
                return false;
            }
            
            if (templateTasks.TryGetValue(importTemplate.Id, out ImportTemplateTask? value))
            { 
                if (value != null && value.IsRunning)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Because a fixed route is appended, the result is never blank even when the store URL is
        /// empty.
        /// </summary>
        private async Task<string> GetImportTemplateTaskUrlAsync()
        {
            return await GetUrlAsync() + "Plugins/AutomaticUpdates/RunTask";
        }

        /// <summary>
        /// Does not import by itself: it posts the template id, the fake flag and a shared secret
        /// to the store's RunTask endpoint and awaits the response.
        /// </summary>
        public virtual async Task RunAsync(UpdateTemplate importTemplate, bool fake)
        {
            if (importTemplate == null)
            {
                return;
            }

            if (showDebugInfo)
            {
                await LogAsync("** Run importTemplate");
            }

            // Skips the call while this instance already runs an import for the template.
            if (IsRunning(importTemplate))
            {
                return;
            }

            var importTemplateTaskUrl = await GetImportTemplateTaskUrlAsync();

            if (showDebugInfo)
            {
                await LogAsync($"Run importTemplate - {importTemplate.Id} - url: {importTemplateTaskUrl}");
            }

            if (string.IsNullOrWhiteSpace(importTemplateTaskUrl))
            {
                return;
            }

            try
            {
                var client = EngineContext.Current.Resolve<TaskHttpClientAutomaticUpdates>();

                // The secret is obtained or created by TaskSecretHelper and sent with the form
                // fields.
                var secret = await TaskSecretHelper.GetOrCreateSecretAsync();

                // bool.ToString() sends "True" or "False" as the fake value.
                var data = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("id", importTemplate.Id.ToString()),
                    new KeyValuePair<string, string>("fake",  fake.ToString()),
                    new KeyValuePair<string, string>("secret", secret)
                });

                try
                {
                    // The response status is not inspected; only exceptions reach the handlers
                    // below.
                    await client.PostAsync(importTemplateTaskUrl, data);
                }
                catch { throw; }
            }
            catch (HttpRequestException ex)
            {
                // Errors are logged and swallowed, so UploadAllTemplatesAsync goes on to the email
                // step and the next template after a failed call.
                await new ZENDATRALogger(true).LogMessageAsync($"Error: {ex.StatusCode}, {ex.Message}, {ex.InnerException?.Message}");

                // ILogger is resolved from a new DI scope that is disposed as soon as the error
                // has been written.
                using (var scope = EngineContext.Current.Resolve<IServiceScopeFactory>().CreateScope())
                {
                    await scope.ServiceProvider.GetRequiredService<ILogger>().ErrorAsync(ex.Message, ex);
                }

            }
            catch (Exception ex)
            {

                // Other exceptions are logged to both loggers as well, in the reverse order.
                using (var scope = EngineContext.Current.Resolve<IServiceScopeFactory>().CreateScope())
                {
                    await scope.ServiceProvider.GetRequiredService<ILogger>().ErrorAsync(ex.Message, ex);
                }
                await new ZENDATRALogger(true).LogMessageAsync("Error: " + ex.Message);
            }
        }
    }
}
