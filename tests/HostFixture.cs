using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Web;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Tests;

/// <summary>
/// Starts the host the way the start command does, on a loopback port of its own with its own data folder
/// </summary>
public sealed class HostFixture : IAsyncLifetime
{
    private readonly NopEngine _previousEngine = EngineContext.Current;
    public HostFixture()
    {
        RootPath = Path.Combine(Path.GetTempPath(), "au-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(RootPath);
    }

    public string RootPath { get; set; }
    public string BaseUrl { get; private set; }
    public WebApplication App { get; private set; }
    public HttpClient Client { get; private set; }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Extra arguments of the host, set before it starts.</summary>
    public string[] ExtraArgs { get; set; } = [];

    public async Task InitializeAsync()
    {
        BaseUrl = $"http://127.0.0.1:{FreePort()}";
        App = await NopHost.BuildAsync(["--urls", BaseUrl, "--RootPath", RootPath, .. ExtraArgs]);
        await App.StartAsync();
        Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, UseCookies = true, CookieContainer = new CookieContainer() })
        {
            BaseAddress = new Uri(BaseUrl),
            Timeout = TimeSpan.FromMinutes(5)
        };
    }

    public async Task DisposeAsync()
    {
        Client?.Dispose();
        if (App != null)
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }
        EngineContext.Current = _previousEngine;
    }

    /// <summary>Runs code with the host's services in a scope of their own.</summary>
    public async Task<T> WithServicesAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = App.Services.CreateScope();
        NopEngine.SetTaskScope(scope.ServiceProvider);
        try
        {
            return await action(scope.ServiceProvider);
        }
        finally
        {
            NopEngine.SetTaskScope(null);
        }
    }

    public Task<IList<T>> AllAsync<T>() where T : BaseEntity =>
        WithServicesAsync(sp => sp.GetRequiredService<IRepository<T>>().GetAllAsync());

    public Task<T> InsertAsync<T>(T entity) where T : BaseEntity =>
        WithServicesAsync(async sp =>
        {
            await sp.GetRequiredService<IRepository<T>>().InsertAsync(entity);
            return entity;
        });

    /// <summary>The entity as it is stored now.</summary>
    public Task<T> ReloadAsync<T>(T entity) where T : BaseEntity =>
        WithServicesAsync(sp => sp.GetRequiredService<IRepository<T>>().GetByIdAsync(entity.Id));

    /// <summary>Presses the edit page's run button (or its test-mode one) of a template.</summary>
    public async Task RunTemplateAsync(int templateId, bool fake = false) =>
        (await PostFormAsync("/Admin/AutomaticUpdates/Edit", ("Id", templateId.ToString()), (fake ? "starttaskfaketemplate" : "starttasktemplate", "x")))
            .EnsureSuccessStatusCode();

    /// <summary>Runs the plugin's schedule task at once, as the schedule tasks page's Run now link does.</summary>
    public async Task RunScheduleTaskAsync()
    {
        var task = (await AllAsync<Nop.Core.Domain.ScheduleTasks.ScheduleTask>()).Single(t => t.Type == AutomaticUpdatesDefaults.TaskType);
        (await Client.GetAsync($"/Admin/ScheduleTask/RunNow/{task.Id}")).EnsureSuccessStatusCode();
    }

    /// <summary>Posts a form, as a page does.</summary>
    public Task<HttpResponseMessage> PostFormAsync(string url, params (string Key, string Value)[] fields) =>
        Client.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value))));
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}
