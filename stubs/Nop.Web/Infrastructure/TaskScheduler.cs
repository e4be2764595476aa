// Stand-in host program: runs each enabled schedule task every Seconds; its type is found by name and created through DI.
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;
using Nop.Services.ScheduleTasks;

namespace Nop.Web;

public class TaskScheduler : BackgroundService
{
    private readonly IServiceProvider _services;
    private readonly DateTime _startedUtc = DateTime.UtcNow;

    public TaskScheduler(IServiceProvider services) => _services = services;

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            IList<ScheduleTask> tasks;
            using (var scope = _services.CreateScope())
                tasks = await scope.ServiceProvider.GetRequiredService<IScheduleTaskService>().GetAllTasksAsync();
            // Tasks are checked every 5 s and run one after another in-process with no time limit,
            // whereas nopCommerce gives each task its own timer and an HTTP call bounded by
            // ScheduleTaskRunTimeout when that is set.
            foreach (var task in tasks.Where(t => t.Enabled && (t.LastStartUtc ?? _startedUtc).AddSeconds(t.Seconds) <= DateTime.UtcNow))
                await RunAsync(_services, task.Id);
        }
    }

    /// <summary>Runs one task at once in a scope of its own.</summary>
    public static async Task RunAsync(IServiceProvider services, int taskId)
    {
        using var scope = services.CreateScope();
        NopEngine.SetTaskScope(scope.ServiceProvider);
        var taskService = scope.ServiceProvider.GetRequiredService<IScheduleTaskService>();
        var task = await taskService.GetTaskByIdAsync(taskId);
        if (task == null)
            return;
        task.LastStartUtc = DateTime.UtcNow;
        await taskService.UpdateTaskAsync(task);
        try
        {
            var type = TypeFinder.FindType(task.Type) ?? throw new InvalidOperationException($"Schedule task type {task.Type} was not found");
            await ((IScheduleTask)ActivatorUtilities.CreateInstance(scope.ServiceProvider, type)).ExecuteAsync();
            task.LastSuccessUtc = DateTime.UtcNow;
        }
        catch (Exception exception)
        {
            await scope.ServiceProvider.GetRequiredService<Nop.Services.Logging.ILogger>().ErrorAsync($"Error while running the '{task.Name}' schedule task", exception);
        }
        finally
        {
            task.LastEndUtc = DateTime.UtcNow;
            await taskService.UpdateTaskAsync(task);
            NopEngine.SetTaskScope(null);
        }
    }
}
