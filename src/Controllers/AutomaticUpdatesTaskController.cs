/*
 * Exposes a POST endpoint that starts the import for one import template. It checks a shared
 * secret, looks up the template by id and skips it when the thread service reports it already
 * running. Otherwise it runs the import under a lock keyed by the template id. Only a rejected
 * secret returns 403, and every other outcome returns 204 No Content. Exceptions are written to
 * the platform log, and debug notes go to a ZENDATRALogger only when showDebugInfo is set.
 */
using MelveVo.Plugin.Feed.AutomaticUpdates.Core;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;
using MelveVo.Plugin.Feed.AutomaticUpdates.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Controllers;

public class AutomaticUpdatesTaskController : Controller
{
    private readonly IAutomaticUpdatesThread _automaticUpdatesThread;
    private readonly IAutomaticUpdatesService _automaticUpdatesService;
    private readonly bool _showDebugInfo;
    /// <summary>
    /// Captured once at construction and compared with the posted secret by TaskSecretHelper.
    /// </summary>
    private readonly string _taskSecret;

    public AutomaticUpdatesTaskController(IAutomaticUpdatesThread automaticUpdatesThread,
        IAutomaticUpdatesService automaticUpdatesService,
        AutomaticUpdatesSettings pluginSettings)
    {
        _automaticUpdatesThread = automaticUpdatesThread;
        _automaticUpdatesService = automaticUpdatesService;
        _showDebugInfo = pluginSettings.showDebugInfo;
        _taskSecret = pluginSettings.TaskSecret;
    }

    [HttpPost]
    public virtual async Task<IActionResult> RunTask(int id, bool fake, string secret)
    {
        if (!TaskSecretHelper.IsValid(_taskSecret, secret))
        {
            if (_showDebugInfo)
            {
                // A logger is created here because the constructor does not inject one.
                var logger = new ZENDATRALogger(true);
                await logger.LogMessageAsync($"RunTask({id}..): secret is rejected");
            }

            return StatusCode(403);
        }

        // An unknown id ends with 204, the same response as a successful run.
        var importTemplate = await _automaticUpdatesService.GetImportTemplateByIdAsync(id);
        if (importTemplate == null)
            return NoContent();

        if (_automaticUpdatesThread.IsRunning(importTemplate))
            return NoContent();

        try
        {
            var locker = EngineContext.Current.Resolve<ILocker>();
            // The key contains the template id, so different templates can import at the same time
            // while a second request for the same template gets false. The 10-second value is the
            // time span handed to the locker.
            var performed = await locker.PerformActionWithLockAsync($"AutomaticUpdates.PerformImport.{importTemplate.Id}", TimeSpan.FromSeconds(10),
                async () => await _automaticUpdatesThread.ImportImportTemplateAsync(importTemplate, fake));

            if (!performed && _showDebugInfo)
            {
                var logger = new ZENDATRALogger(true);
                await logger.LogMessageAsync($"RunTask({id}..): job is locked with concurrency semaphore");
            }
        }
        catch (Exception exc)
        {
            // Resolved from the engine context only when an exception occurs, and the entry names
            // the template and the exception message.
            var logger = EngineContext.Current.Resolve<ILogger>();
            await logger.ErrorAsync($"AUtomaticUpdates -> RunTask for task `{importTemplate.Name}`. {exc.Message}", exc);
        }

        // Callers get the same response whether the import ran, was skipped or failed.
        return NoContent();
    }
}
