extern alias launcher;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Morph.Scheduler;
using Xunit;
using JobEntry = launcher::JobEntry;
using LauncherJobConvertationPipeline = launcher::LauncherJobConvertationPipeline;
using NameValueSetting = launcher::NameValueSetting;
using SchedulableItemAdapter = launcher::SchedulableItemAdapter;
using ScheduledJob = launcher::ScheduledJob;
using ScriptKind = launcher::ScriptKind;

namespace Morph.Tests.Desktop;

// The launcher's jobs (013 ScheduledJob) in the tasks repository its main window opens (017 TasksRepository with the
// launcher's LauncherJobConvertationPipeline), watched by the desktop scheduler through the window's
// SchedulableItemAdapter, as App.Controls.MainWindow joins them (OnInitialized, StartSchedulerService).
public sealed class LauncherSchedulingTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-launcher-tasks-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }

    private TasksRepository<ScheduledJob> OpenRepository() =>
        new("Default", new SpaceStorageConfiguration(folder, new FileSystem()), new DefaultJobCollectionFactory<ScheduledJob>(), new LauncherJobConvertationPipeline());

    private static ScheduledJob AddProjectJob(TasksRepository<ScheduledJob> repository, string path, ScheduleBase schedule, string region)
    {
        ScheduledJob job = repository.SpaceTasks.BuildEmptyJob();
        job.TaskType = ScriptKind.Project;
        job.ProjectTaskDefinition.ProjectPath = path;
        job.Schedule = schedule;
        job.Parameters.Add(new NameValueSetting { Name = "Region", Value = region });
        repository.SpaceTasks.AddNewJob(job);
        return job;
    }

    [Fact]
    public async Task A_due_launcher_job_is_fired_once_with_its_parameters_and_a_disabled_one_is_not()
    {
        var repository = OpenRepository();
        DateTime at = DateTime.Now.AddSeconds(2);
        ScheduledJob job = AddProjectJob(repository, "/jobs/sales.morph", new OnceSchedule(at), "North");
        ScheduledJob disabled = AddProjectJob(repository, "/jobs/stock.morph", new OnceSchedule(at), "South");
        disabled.Disable();
        var fired = new List<ScheduledJob>();
        var first = new TaskCompletionSource<ScheduledJob>();
        var scheduler = new Scheduler<ScheduledJob>();
        scheduler.OnScheduledStart += (_, e) => { lock (fired) fired.Add(e.SchedulableItem); first.TrySetResult(e.SchedulableItem); };

        scheduler.AttachSchedulableItems(new SchedulableItemAdapter(repository));
        Assert.Equal(JobStatus.Scheduled, job.Status);
        scheduler.Start();
        ScheduledJob started = await first.Task.WaitAsync(TimeSpan.FromSeconds(20));
        await Task.Delay(1500);
        scheduler.Stop();

        Assert.Same(job, started);
        Assert.Equal(new[] { job }, fired);
        Assert.Equal(("Region", "North"), (started.Parameters.Single().Name, started.Parameters.Single().Value));
        Assert.Equal("/jobs/sales.morph", started.DisplayPath);
        Assert.Equal(JobStatus.Idle, job.Status);
    }

    [Fact]
    public void The_launcher_tasks_repository_writes_its_jobs_and_reads_them_back()
    {
        var repository = OpenRepository();
        ScheduledJob job = AddProjectJob(repository, "/jobs/sales.morph", new DailySchedule(6, 30, new[] { true, true, true, true, true, false, false }), "North");
        job.ProjectTaskDefinition.ResultTableName = "Totals";
        job.Tags.Add("finance");
        job.LinkedJobs.Add(new JobEntry { Name = "Mail the totals" });
        repository.SpaceTasks.UpdateJob(job);
        ScheduledJob python = repository.SpaceTasks.BuildEmptyJob();
        python.TaskType = ScriptKind.PythonScript;
        python.PythonTaskDefinition.ScriptPath = "/jobs/clean.py";
        repository.SpaceTasks.AddNewJob(python);

        var read = OpenRepository();
        read.SpaceTasks.LoadTasks();

        Assert.Equal(2, read.TaskCount);
        ScheduledJob loaded = read.SpaceTasks.GetJobById(job.ID);
        Assert.Equal(("/jobs/sales.morph", "Totals"), (loaded.ProjectTaskDefinition.ProjectPath, loaded.ProjectTaskDefinition.ResultTableName));
        Assert.Equal(job.Schedule.Description, loaded.Schedule.Description);
        Assert.Equal(("Region", "North"), (loaded.Parameters.Single().Name, loaded.Parameters.Single().Value));
        Assert.Equal(new[] { "finance" }, loaded.Tags);
        Assert.Equal("Mail the totals", loaded.LinkedJobs.Single().Name);
        Assert.Equal("/jobs/clean.py", read.SpaceTasks.GetJobById(python.ID).PythonTaskDefinition.ScriptPath);
    }

    [Fact]
    public void Tags_set_as_the_job_dialogs_set_them_read_back_from_the_tasks_repository()
    {
        var repository = OpenRepository();
        ScheduledJob job = AddProjectJob(repository, "/jobs/sales.morph", new NoSchedule(), "North");
        // The tag editor of the job dialogs (TagEditorPanel.SaveTags) gives its collection the item name "tags".
        job.Tags = new Morph.CSContracts.StringCollection(new[] { "finance" }) { ElementName = "tags" };
        repository.SpaceTasks.UpdateJob(job);

        var read = OpenRepository();
        read.SpaceTasks.LoadTasks();

        Assert.Equal(new[] { "finance" }, read.SpaceTasks.GetJobById(job.ID).Tags);
    }

    [Fact]
    public async Task A_job_added_while_the_scheduler_runs_is_fired_at_its_time()
    {
        var repository = OpenRepository();
        var scheduler = new Scheduler<ScheduledJob>();
        var first = new TaskCompletionSource<ScheduledJob>();
        scheduler.OnScheduledStart += (_, e) => first.TrySetResult(e.SchedulableItem);
        scheduler.AttachSchedulableItems(new SchedulableItemAdapter(repository));
        scheduler.Start();

        ScheduledJob job = AddProjectJob(repository, "/jobs/sales.morph", new OnceSchedule(DateTime.Now.AddMilliseconds(500)), "North");
        ScheduledJob started = await first.Task.WaitAsync(TimeSpan.FromSeconds(10));
        scheduler.Stop();

        Assert.Same(job, started);
    }
}
