/*
 * Turns an update template into the list of file URLs to fetch, and downloads a URL as raw bytes.
 * Both methods report problems by adding messages to a caller-supplied errors list instead of
 * throwing, so callers must check for an empty list or a null result.
 */
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.Logger;

using Nop.Core.Infrastructure;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Helpers;

public static class FileUrlHelper
{
    /// <summary>
    /// Возвращает список URL-файлов для загрузки
    /// </summary>
    public static Task<IList<string>> GetFilesAsync(UpdateTemplate importTemplate, List<string> errors)
    {
        var result = new List<string>();

        // A null, empty or whitespace FileUrl yields an empty list plus one error message.
        if (string.IsNullOrWhiteSpace(importTemplate.FileUrl))
        {
            errors.Add(AutomaticUpdatesDefaults.ErorrEmptyFields);
            return Task.FromResult<IList<string>>(result);
        }

        result.Add(importTemplate.FileUrl);
        return Task.FromResult<IList<string>>(result);
    }

    /// <summary>
    /// Скачивает один файл по URL и возвращает его как byte[]
    /// </summary>
    public static async Task<byte[]?> GetOneFileAsync(UpdateTemplate importTemplate, string file, List<string> errors)
    {
        if (string.IsNullOrWhiteSpace(file))
        {
            errors.Add("Ссылка на файл пуста.");
            return null;
        }

        var automaticUpdatesSettings = EngineContext.Current.Resolve<AutomaticUpdatesSettings>();
        var showDebugInfo = automaticUpdatesSettings.showDebugInfo;
        var zendatraLogger = new ZENDATRALogger(showDebugInfo);

        var httpClientFactory = EngineContext.Current.Resolve<IHttpClientFactory>();
        var httpClient = httpClientFactory.CreateClient(Nop.Core.Http.NopHttpDefaults.DefaultHttpClient);
        // CreateClient returns a new HttpClient on each call, so this Timeout affects only this
        // download; a timeout surfaces as an exception in the catch below.
        httpClient.Timeout = AutomaticUpdatesDefaults.DefaultTaskRunTimeout;

        try
        {
            return await httpClient.GetByteArrayAsync(file);
        }
        catch (Exception exc)
        {
            errors.Add($"Файл '{file}' не загружен (внутренняя ошибка): {exc.Message}");

            // The plugin debug log line is written only when the setting is on, while the platform
            // error log below is written for every failure.
            if (showDebugInfo)
            {
                await zendatraLogger.LogMessageAsync(
                    $"AutomaticUpdatesThread: Шаблон id={importTemplate.Id}: недоступный файл '{file}': {exc.Message}");
            }

            var logger = EngineContext.Current.Resolve<ILogger>();
            await logger.ErrorAsync($"AutomaticUpdatesThread: Файл '{file}', шаблон {importTemplate.Id}", exc);

            return null;
        }
    }
}
