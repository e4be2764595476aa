/*
 * Typed HTTP client that posts form data and fails on any non-success status. Its timeout is fixed
 * once in the constructor, before any request is sent. It uses the plugin TaskRunTimeout in
 * seconds when above zero, otherwise the app ScheduleTaskRunTimeout in milliseconds when above
 * zero, otherwise the plugin default. For example, 600 gives ten minutes, and null with a
 * scheduler value of 0 gives the default.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Http;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Services
{
    public class TaskHttpClientAutomaticUpdates
    {
        private readonly HttpClient _httpClient;
        
        public TaskHttpClientAutomaticUpdates(HttpClient   client,
                                             AutomaticUpdatesSettings pluginSettings,
                                             AppSettings appSettings)
        {
            _httpClient = client;
            if (pluginSettings.TaskRunTimeout != null && pluginSettings.TaskRunTimeout.Value > 0)
            {
                client.Timeout = TimeSpan.FromSeconds(pluginSettings.TaskRunTimeout.Value);
            }else
            {
                var runTimeout = appSettings.Get<CommonConfig>().ScheduleTaskRunTimeout;
                if (runTimeout.HasValue && runTimeout.Value > 0)
                {
                    client.Timeout = TimeSpan.FromMilliseconds(runTimeout.Value);
                }else
                {
                    client.Timeout = AutomaticUpdatesDefaults.DefaultTaskRunTimeout;
                }
            }            
        }


        public  async Task PostAsync(string url, FormUrlEncodedContent data)
        {
            
            using var response = await _httpClient.PostAsync(url, data);

            // Turns a non-success status into HttpRequestException, so callers see it as a failed
            // post.
            response.EnsureSuccessStatusCode();
        }
    }
}
