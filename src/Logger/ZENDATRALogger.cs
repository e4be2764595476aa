using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Logger;

/// <summary>
/// Represents the plugin's debug log: one text file under App_Data
/// </summary>
public class ZENDATRALogger
{
    #region Fields

    private const string LOG_FILE_PATH = "~/App_Data/AutomaticUpdates/log.txt";

    //one lock for every instance: they all write the same file
    private static readonly SemaphoreSlim _locker = new(1, 1);

    private readonly bool _enabled;

    #endregion

    #region Ctor

    public ZENDATRALogger(bool enabled)
    {
        _enabled = enabled;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the full path of the log file
    /// </summary>
    public string GetLogFilePath()
    {
        return EngineContext.Current.Resolve<INopFileProvider>().MapPath(LOG_FILE_PATH);
    }

    /// <summary>
    /// Appends a timestamped line to the log file when the log is enabled
    /// </summary>
    /// <param name="message">Message</param>
    public async Task LogMessageAsync(string message)
    {
        if (!_enabled)
            return;

        var path = GetLogFilePath();
        var line = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} UTC {message}{Environment.NewLine}";

        await _locker.WaitAsync();
        try
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            await File.AppendAllTextAsync(path, line);
        }
        finally
        {
            _locker.Release();
        }
    }

    /// <summary>
    /// Empties the log file
    /// </summary>
    public void ClearLogFile()
    {
        var path = GetLogFilePath();

        _locker.Wait();
        try
        {
            if (File.Exists(path))
                File.WriteAllText(path, string.Empty);
        }
        finally
        {
            _locker.Release();
        }
    }

    /// <summary>
    /// Reads the log file
    /// </summary>
    /// <returns>The file's bytes; null when there is no file</returns>
    public async Task<byte[]> ReadAllBytesAsync()
    {
        var path = GetLogFilePath();

        await _locker.WaitAsync();
        try
        {
            return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
        }
        finally
        {
            _locker.Release();
        }
    }

    #endregion
}
