using System.Net.Http;
using System.Net.Security;
using Microsoft.Extensions.DependencyInjection;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Extentions;

public static class HttpClientBuilderExtensions
{
    /// <summary>
    /// Configures the primary http handler to accept only a valid server certificate
    /// </summary>
    /// <param name="httpClientBuilder">http client builder</param>
    public static void WithValidatedSSL(this IHttpClientBuilder httpClientBuilder)
    {
        httpClientBuilder.ConfigurePrimaryHttpMessageHandler(_ =>
        {
            var handler = new HttpClientHandler();
            handler.ServerCertificateCustomValidationCallback = (_, _, _, errors) => { return errors == SslPolicyErrors.None; };
            return handler;
        });
    }
}
