// Stand-in of the host (nopCommerce): settings marker and the app settings read from configuration.
using Microsoft.Extensions.Configuration;

namespace Nop.Core.Configuration
{
    /// <summary>Marks a settings class stored through ISettingService.</summary>
    public interface ISettings
    {
    }

    public interface IConfig
    {
    }

    public class CommonConfig : IConfig
    {
        /// <summary>Timeout (ms) of a schedule task run; null or 0 means the HTTP client's default.</summary>
        public int? ScheduleTaskRunTimeout { get; set; }
    }

    /// <summary>App settings: each IConfig is bound from the configuration section of its name.</summary>
    public class AppSettings
    {
        private readonly IConfiguration _configuration;

        public AppSettings(IConfiguration configuration) => _configuration = configuration;

        public TConfig Get<TConfig>() where TConfig : class, IConfig, new()
        {
            var config = new TConfig();
            _configuration.GetSection(typeof(TConfig).Name).Bind(config);
            return config;
        }
    }
}
