/*
 * Runs the plugin's scheduled task through the host and checks that only templates whose schedule
 * matches the current day and half-hour slot run, exactly once, that a report email is queued for
 * the template's account, and that reports older than the retention period are deleted.
 * ScheduledTemplateAsync builds a folder-sourced CSV template with a one-entry schedule, and the
 * test compares a template due now with one due twelve hours later.
 */
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using MelveVo.Plugin.Feed.AutomaticUpdates.ImportManager;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Messages;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Tests;

/// <summary>
/// Scheduled automatic updates through the host's scheduler (Run now)
/// </summary>
[Collection("host")]
public class SchedulerTests(HostFixture host)
{
    private async Task<(UpdateTemplate Template, Product Product)> ScheduledTemplateAsync(string sku, DayOfWeek day, DateTime slot, int emailAccountId = 0)
    {
        var folder = Path.Combine(host.RootPath, "scheduled-" + sku);
        Directory.CreateDirectory(folder);
        // One header line, skipped through SkipFirstLine, and one row setting the price to 42.5.
        File.WriteAllText(Path.Combine(folder, "prices.csv"), $"sku;price\n{sku};42.5\n");
        var product = await host.InsertAsync(new Product { Name = sku, Sku = sku, Price = 1, Published = true });
        // The slot time is rounded down to its half hour and formatted on a fixed date: 13:45
        // becomes "01:30:00 PM", 13:17 becomes "01:00:00 PM"; the day is the DayOfWeek number as
        // text.
        var template = await host.InsertAsync(new UpdateTemplate
        {
            Name = "Scheduled " + sku,
            ImportFileType = ImportFileType.CSV,
            FileSource = FileSource.Folder,
            FileFolder = folder,
            ColumnDelimiter = ";",
            SkipFirstLine = true,
            ProductKey = ProductKey.Sku,
            EnableScheduler = true,
            EmailAccountId = emailAccountId,
            // the times as the edit page's schedule writes them
            SheduleSettingsXML = new ImportManagerAttributeParser().AddSheduleSettings(null, [((int)day).ToString()],
                [new DateTime(2015, 1, 1, slot.Hour, slot.Minute < 30 ? 0 : 30, 0).ToString("hh:mm:ss tt")])
        });
        // Maps the "sku" column to the product key and "price" to the product price.
        await host.InsertAsync(new UpdateColumn { ImportTemplateId = template.Id, ColumnSource = "sku", ColumnDestinationId = (int)ProductColumnDestination.Key });
        await host.InsertAsync(new UpdateColumn { ImportTemplateId = template.Id, ColumnSource = "price", ColumnDestinationId = (int)ProductColumnDestination.Price });
        return (template, product);
    }

    [Fact]
    public async Task RunsTemplatesOfTheCurrentSlotOnceQueuesTheReportEmailAndDeletesOldReports()
    {
        // Within the last ten seconds of a slot (minute 29 or 59, second above 50) it waits 15
        // seconds, so setup and the run fall in one slot: 10:29:55 moves on to about 10:30:10.
        var now = DateTime.UtcNow;
        if (now.Minute % 30 == 29 && now.Second > 50)
            await Task.Delay(TimeSpan.FromSeconds(15));
        now = DateTime.UtcNow;
        await host.RunScheduleTaskAsync();

        var account = (await host.AllAsync<EmailAccount>()).First();
        var (due, dueProduct) = await ScheduledTemplateAsync("SCHED-NOW", now.DayOfWeek, now, account.Id);
        // Same weekday but 12 hours on, so its slot differs from the current one; no email account
        // is given, leaving 0.
        var (other, otherProduct) = await ScheduledTemplateAsync("SCHED-LATER", now.DayOfWeek, now.AddHours(12));
        // Against the default 10-day log retention the 20-day-old report must be deleted and the
        // 2-day-old one kept.
        var oldReport = await host.InsertAsync(new UpdateReport { ImportTemplateId = other.Id, ReportLevel = ReportLevel.Success, CreatedOnUtc = now.AddDays(-20), FullMessage = "old" });
        var recentReport = await host.InsertAsync(new UpdateReport { ImportTemplateId = other.Id, ReportLevel = ReportLevel.Success, CreatedOnUtc = now.AddDays(-2), FullMessage = "recent" });

        await host.RunScheduleTaskAsync();

        // The due template set the price to 42.5; the other product keeps its price of 1.
        Assert.Equal(42.5m, (await host.ReloadAsync(dueProduct)).Price);
        Assert.Equal(1m, (await host.ReloadAsync(otherProduct)).Price);
        var reports = await host.AllAsync<UpdateReport>();
        // Exactly one report for the due template shows it ran once.
        Assert.Single(reports, r => r.ImportTemplateId == due.Id);
        Assert.DoesNotContain(reports, r => r.Id == oldReport.Id);
        Assert.Contains(reports, r => r.Id == recentReport.Id);

        // The body names the due template's folder; the email goes from and to the chosen account
        // and is only queued, not sent.
        var email = Assert.Single(await host.AllAsync<QueuedEmail>(), e => e.Body.Contains("scheduled-SCHED-NOW"));
        Assert.Equal(account.Id, email.EmailAccountId);
        Assert.Equal(account.Email, email.To);
        Assert.Null(email.SentOnUtc);
    }
}
