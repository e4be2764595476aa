// Stand-in host program: the host's own admin pages (dashboard, plugins, schedule tasks, warnings).
using Microsoft.AspNetCore.Mvc;
using Nop.Data.Migrations;
using Nop.Services.Events;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Models.Common;

namespace Nop.Web.Controllers;

public class HomeController : BaseAdminController
{
    public IActionResult Index() => View();
}

public class PluginController : BaseAdminController
{
    public IActionResult List() => View(PluginManager.Descriptors);

    [HttpPost]
    public async Task<IActionResult> Uninstall(string systemName)
    {
        // Uninstalls at once within the request, whereas nopCommerce's admin uninstall only marks
        // the plugin and does the work on the next application restart.
        var descriptor = PluginManager.Descriptors.FirstOrDefault(d => d.SystemName == systemName && d.Installed);
        if (descriptor != null)
            await PluginManager.UninstallAsync(descriptor, HttpContext.RequestServices, HttpContext.RequestServices.GetRequiredService<MigrationManager>());
        return RedirectToAction("List");
    }
}

public class ScheduleTaskController : BaseAdminController
{
    private readonly IScheduleTaskService _scheduleTaskService;

    public ScheduleTaskController(IScheduleTaskService scheduleTaskService) => _scheduleTaskService = scheduleTaskService;

    public async Task<IActionResult> List() => View(await _scheduleTaskService.GetAllTasksAsync());

    public async Task<IActionResult> RunNow(int id)
    {
        await TaskScheduler.RunAsync(HttpContext.RequestServices, id);
        return RedirectToAction("List");
    }
}

public class CommonController : BaseAdminController
{
    private readonly IEventPublisher _eventPublisher;

    public CommonController(IEventPublisher eventPublisher) => _eventPublisher = eventPublisher;

    public async Task<IActionResult> Warnings()
    {
        var warnings = new SystemWarningCreatedEvent();
        await _eventPublisher.PublishAsync(warnings);
        return View(warnings.SystemWarnings);
    }
}
