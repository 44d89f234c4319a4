using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Scheduler.Converter;
using Xunit;

namespace Morph.Tests.Libs;

// Job.ProjectRunner is one for the whole program, so the tests that run jobs stay in this class
// (xunit runs the tests of a class one after the other).
public sealed class SchedulerTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-scheduler-" + Guid.NewGuid().ToString("N"));
    private readonly ServerLogger logger;
    private readonly SpaceRef spaceRef = new("space1", "Sales");

    public SchedulerTests()
    {
        Directory.CreateDirectory(folder);
        logger = new ServerLogger(Path.Combine(folder, "server.log"));
    }

    public void Dispose()
    {
        Job.ProjectRunner = null;
        Directory.Delete(folder, true);
    }

    private SpaceTasks NewSpaceTasks()
        => new(spaceRef, Path.Combine(folder, "tasks"), Path.Combine(folder, "logs"), logger, new JobConversionFactory(), new FileSystem());

    private static Job AddJob(SpaceTasks tasks, ScheduleBase schedule)
    {
        var job = tasks.BuildEmptyJob();
        job.ProjectPath = "/projects/monthly report.morph";
        job.Parameters.Add(new JobParameter("Region", "North"));
        job.Parameters.Add(new JobParameter("Year", "2026"));
        job.Schedule = schedule;
        tasks.AddNewJob(job);
        return job;
    }

    [Fact]
    public async Task Starts_a_job_at_its_scheduled_time_with_its_parameters()
    {
        var tasks = NewSpaceTasks();
        var due = DateTime.Now.AddSeconds(2);
        var job = AddJob(tasks, new OnceSchedule(due));
        var fired = new TaskCompletionSource<(DateTime At, RunSession Session)>(TaskCreationOptions.RunContinuationsAsynchronously);
        Job.ProjectRunner = (j, session, token) => fired.TrySetResult((DateTime.Now, session));

        IScheduler scheduler = new Morph.Scheduler.Scheduler(logger);
        scheduler.AttachSpace(new SpaceBase(spaceRef, tasks));
        scheduler.Start();
        try
        {
            var run = await fired.Task.WaitAsync(TimeSpan.FromSeconds(15));
            Assert.True(run.At >= due, $"started at {run.At:O}, due at {due:O}");
            Assert.Equal(JobTriggerType.Schedule, run.Session.Trigger);
            Assert.Equal(new[] { "Region=North", "Year=2026" }, run.Session.JobParameters.Select(p => p.StringValue));
        }
        finally
        {
            scheduler.Stop();
        }
        // A once schedule has no next time after its run.
        Assert.True(job.ScheduledTime.IsNever);
    }

    [Fact]
    public async Task Does_not_start_a_disabled_job()
    {
        var tasks = NewSpaceTasks();
        var due = DateTime.Now.AddSeconds(2);
        var enabled = AddJob(tasks, new OnceSchedule(due));
        var disabled = AddJob(tasks, new OnceSchedule(due));
        disabled.Disable();
        var started = new System.Collections.Concurrent.ConcurrentBag<Job>();
        var firstRun = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Job.ProjectRunner = (j, session, token) => { started.Add(j); firstRun.TrySetResult(); };

        IScheduler scheduler = new Morph.Scheduler.Scheduler(logger);
        scheduler.AttachSpace(new SpaceBase(spaceRef, tasks));
        scheduler.Start();
        try
        {
            await firstRun.Task.WaitAsync(TimeSpan.FromSeconds(15));
            await Task.Delay(TimeSpan.FromSeconds(2));
        }
        finally
        {
            scheduler.Stop();
        }
        Assert.Same(enabled, Assert.Single(started));
        Assert.Equal(JobStatus.Disabled, disabled.Status);
    }

    [Fact]
    public void A_failing_run_leaves_the_error_on_the_job_and_calls_its_failure_function()
    {
        var tasks = NewSpaceTasks();
        var job = AddJob(tasks, new NoSchedule());
        Job failedJob = null;
        job.OnFailure = FSharpOption<FSharpFunc<Job, Unit>>.Some(FuncConvert.FromAction<Job>(j => failedJob = j));
        Job.ProjectRunner = (j, session, token) => throw new FileNotFoundException("Project file not found.");

        job.Run(new Morph.Scheduler.RunSession());

        Assert.Same(job, failedJob);
        Assert.Equal(JobStatus.Failed, job.Status);
        Assert.Equal("Project file not found.", Assert.Single(job.Errors).Message);
        Assert.Contains("Task failed with 1 error(s).", File.ReadAllText(job.GetLogPath().Value));
    }

    [Fact]
    public void A_space_reads_back_the_jobs_it_saved()
    {
        var saved = AddJob(NewSpaceTasks(), new DailySchedule(6, 30, new[] { false, true, false, false, false, true, false }));

        var loaded = Assert.Single(NewSpaceTasks().Items);

        Assert.Equal(saved.ID, loaded.ID);
        // The scheduler's log names a job by its LongID: the space's name, whether the job was added or read back.
        Assert.Equal(saved.LongID, loaded.LongID);
        Assert.Equal(saved.ProjectPath, loaded.ProjectPath);
        Assert.Equal(saved.ParameterDescription, loaded.ParameterDescription);
        var schedule = Assert.IsType<DailySchedule>(loaded.Schedule);
        Assert.Equal((6, 30), (schedule.Hour, schedule.Minute));
        Assert.Equal(saved.ScheduledTime, loaded.ScheduledTime);
    }

    // A session started with a value of its own keeps it: the job's parameter of that name is not given twice.
    [Fact]
    public async Task A_started_job_adds_only_the_parameters_its_session_lacks()
    {
        var job = AddJob(NewSpaceTasks(), new NoSchedule());
        var ran = new TaskCompletionSource<RunSession>(TaskCreationOptions.RunContinuationsAsynchronously);
        Job.ProjectRunner = (j, session, token) => ran.TrySetResult(session);
        var started = new Morph.Scheduler.RunSession { JobParameters = new() { new JobParameter("Region", "South") } };

        ((IScheduler)new Morph.Scheduler.Scheduler(logger)).StartJob(job, started);

        var run = await ran.Task.WaitAsync(TimeSpan.FromSeconds(15));
        Assert.Equal(new[] { "Region=South", "Year=2026" }, run.JobParameters.Select(p => p.StringValue));
    }
}
