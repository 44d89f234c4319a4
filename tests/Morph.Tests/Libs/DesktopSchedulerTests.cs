using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.Scheduler;
using Morph.Scheduler.Converter;
using Xunit;

namespace Morph.Tests.Libs;

// The desktop scheduler and its tasks repository (017 Scheduler<TJob>, TasksRepository<TJob>), on a job that keeps
// a schedule and parameters the way 013 ScheduledJob does (ScheduledJob itself needs the WPF desktop project).
public sealed class DesktopSchedulerTests : IDisposable
{
    private sealed class TestJob : ISchedulable<TestJob>, IXmlPersistedJob
    {
        public Guid ID { get; set; } = Guid.NewGuid();
        public ScheduleBase Schedule { get; set; } = new NoSchedule();
        public ScheduledTime ScheduledTime { get; private set; } = ScheduledTime.Never;
        public bool IsDisabled { get; set; }
        public bool IsRunning => false;
        public Dictionary<string, string> Parameters { get; } = new();

        public void Reschedule() => ScheduledTime = Schedule.NextScheduledTime(DateTime.Now);

        public XDocument ToXml() => new(new XElement("job", new XAttribute("version", 1), new XElement("ID", ID),
            Parameters.Select(p => new XElement("Parameter", new XAttribute("Name", p.Key), new XAttribute("Value", p.Value)))));

        public void LoadXml(XDocument doc)
        {
            ID = Guid.Parse(doc.Root!.Element("ID")!.Value);
            foreach (var p in doc.Root.Elements("Parameter"))
                Parameters[p.Attribute("Name")!.Value] = p.Attribute("Value")!.Value;
        }
    }

    private sealed class Jobs : ISchedulableItemCollection<TestJob>
    {
        public TestJob[] All = Array.Empty<TestJob>();
        public ISchedulable<TestJob>[] Items => All;
        public string SpaceName => "Default";
        public string SpaceNameNormalized => "default";
    }

    private sealed class Pipeline : JobBaseConvertationPipeline
    {
        public override int ActiveVersion => 1;
        public override void HandleError(XElement rootXml, Exception ex, int ver, int activeVersion) => throw ex;
    }

    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-desktop-tasks-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }

    [Fact]
    public async Task Starts_a_due_job_with_its_parameters_once_and_skips_a_disabled_one()
    {
        DateTime at = DateTime.Now.AddMilliseconds(500);
        var job = new TestJob { Schedule = new OnceSchedule(at) };
        job.Parameters["Region"] = "North";
        var disabled = new TestJob { Schedule = new OnceSchedule(at), IsDisabled = true };
        var started = new List<TestJob>();
        var fired = new TaskCompletionSource<ScheduledStartEventArgs<TestJob>>();
        var scheduler = new Scheduler<TestJob>();
        scheduler.OnScheduledStart += (_, e) => { lock (started) started.Add(e.SchedulableItem); fired.TrySetResult(e); };

        scheduler.AttachSchedulableItems(new Jobs { All = new[] { job, disabled } });
        Assert.Equal(ScheduledTime.NewTime(at), job.ScheduledTime);
        scheduler.Start();
        var args = await fired.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await Task.Delay(1500);
        scheduler.Stop();

        Assert.Same(job, args.SchedulableItem);
        Assert.Equal("North", args.SchedulableItem.Parameters["Region"]);
        Assert.Equal(new[] { job }, started);
        Assert.True(job.ScheduledTime.IsNever);
        Assert.False(scheduler.IsRunning);
    }

    [Fact]
    public void The_repository_writes_each_job_to_its_file_and_reads_it_back()
    {
        var storage = new SpaceStorageConfiguration(folder, new FileSystem());
        var repository = new TasksRepository<TestJob>(" Default ", storage, new DefaultJobCollectionFactory<TestJob>(), new Pipeline());
        var job = repository.SpaceTasks.BuildEmptyJob();
        job.Parameters["Region"] = "North";
        repository.SpaceTasks.AddNewJob(job);
        var gone = repository.SpaceTasks.BuildEmptyJob();
        repository.SpaceTasks.AddNewJob(gone);
        Assert.True(repository.SpaceTasks.RemoveJob(gone));
        // A file of another version is handed to the pipeline, which refuses it: the job is left out.
        File.WriteAllText(Path.Combine(folder, "default", "old.xml"), "<job version=\"0\"><ID>" + Guid.NewGuid() + "</ID></job>");

        var read = new TasksRepository<TestJob>("Default", storage, new DefaultJobCollectionFactory<TestJob>(), new Pipeline());
        read.SpaceTasks.LoadTasks();

        var loaded = Assert.Single(read.SpaceTasks.GetTasks());
        Assert.Equal(job.ID, loaded.ID);
        Assert.Equal("North", loaded.Parameters["Region"]);
        Assert.Same(loaded, read.SpaceTasks.GetJobById(job.ID));
    }
}
