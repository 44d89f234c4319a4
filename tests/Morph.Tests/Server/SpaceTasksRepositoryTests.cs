using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models;
using Xunit;

namespace Morph.Tests.Server;

// The tasks of a server space as the task services keep them: one file per task in the space folder, the
// groups the tasks name in the order the users set.
public class SpaceTasksRepositoryTests : IDisposable
{
    private readonly string root = Directory.CreateTempSubdirectory("morph-tasks-").FullName;

    public void Dispose() => Directory.Delete(root, true);

    private ServerTasksRepository Open()
    {
        var repository = new ServerTasksRepository("Sales", new SpaceStorageConfiguration(root, new FileSystem()));
        repository.SpaceTasks.LoadTasks();
        return repository;
    }

    private static ServerJob NewTask(ServerJobCollection tasks, string project, string group)
    {
        var job = tasks.BuildEmptyJob();
        job.ProjectPath = project;
        job.Group = JobGroupName.NewFromNullableString(group);
        tasks.AddNewJob(job);
        return job;
    }

    [Fact]
    public void A_task_is_saved_and_read_back_with_its_group()
    {
        var tasks = Open().SpaceTasks;
        var job = NewTask(tasks, "/projects/import.morph", "Nightly");
        job.Disable();
        job.TaskRunTimeLimit = new TaskRunTimeFailAfter(TaskTimeSpan.NewMinutes(5));
        job.RetryOnFailure = new NTimesEqualIntervalRetry(2, TaskTimeSpan.NewSeconds(30));
        job.Owner = FSharpOption<OwnerRef>.Some(new OwnerRef(UserId.GenerateNew(), UserName.FromString("ann"), "Ann"));
        tasks.UpdateJob(job);

        var read = Open().SpaceTasks.GetJobById(job.ID).Value;
        Assert.Equal("/projects/import.morph", read.ProjectPath);
        Assert.Equal("Nightly", read.Group.Value.name);
        Assert.True(read.IsDisabled);
        Assert.Equal(TimeSpan.FromMinutes(5), Assert.IsType<TaskRunTimeFailAfter>(read.TaskRunTimeLimit).TaskTimeSpan.ToTimespan());
        Assert.Equal(2, Assert.IsType<NTimesEqualIntervalRetry>(read.RetryOnFailure).RetryTimes);
        Assert.Equal("Ann", read.Owner.Value.DisplayName);
        Assert.Equal(FSharpOption<ServerJob>.None, Open().SpaceTasks.GetJobById(Guid.NewGuid()));
    }

    [Fact]
    public void Group_order_moves_renames_and_deletes_are_kept()
    {
        var tasks = Open().SpaceTasks;
        NewTask(tasks, "/a.morph", "A");
        var inB = NewTask(tasks, "/b.morph", "B");
        NewTask(tasks, "/c.morph", null);
        Assert.Equal(new[] { "A", "B" }, tasks.SpaceTaskGroups.Groups.Select(g => g.name));

        tasks.MoveGroupUp(JobGroupName.NewFromString("B"));
        Assert.Throws<TaskGroupNotFoundException>(() => tasks.MoveGroupDown(JobGroupName.NewFromString("Z")));
        Assert.Throws<TaskGroupWithTheSameNameAlreadyExistsException>(() => tasks.RenameGroup(JobGroupName.NewFromString("A"), JobGroupName.NewFromString("B")));
        var (groups, renamed) = tasks.RenameGroup(JobGroupName.NewFromString("B"), JobGroupName.NewFromString("Daily"));
        Assert.Equal(new[] { "Daily", "A" }, groups.Groups.Select(g => g.name));
        Assert.Equal(new[] { inB.ID }, renamed.Select(j => j.ID));

        Assert.Equal("1", (string)System.Xml.Linq.XElement.Load(Path.Combine(root, "Sales", "Tasks", ServerJobCollection.GroupsFileName)).Attribute("version"));
        var reopened = Open().SpaceTasks;
        Assert.Equal(new[] { "Daily", "A" }, reopened.SpaceTaskGroups.Groups.Select(g => g.name));
        var (removed, left, ungrouped) = reopened.DeleteGroup(JobGroupName.NewFromString("Daily"));
        Assert.True(removed);
        Assert.Equal(new[] { "A" }, left.Groups.Select(g => g.name));
        Assert.Equal(FSharpOption<JobGroupName>.None, Open().SpaceTasks.GetJobById(ungrouped.Single().ID).Value.Group);
        Assert.False(reopened.DeleteGroup(JobGroupName.NewFromString("Daily")).Item1);
    }

    // The space's folder is the spaces root and the space name (ServerSpace.SpaceRootFolder); the dev-mode
    // bootstrapper makes Spaces/Default/Tasks for the default space's tasks.
    [Fact]
    public void A_task_file_is_kept_in_the_Tasks_folder_of_its_space_folder()
    {
        var job = NewTask(Open().SpaceTasks, "/a.morph", null);
        Assert.True(File.Exists(Path.Combine(root, "Sales", "Tasks", job.ID.ToString("D") + ".xml")));
    }

    [Fact]
    public void Reloading_reports_a_task_file_that_cannot_be_read_and_keeps_the_others()
    {
        var repository = Open();
        var job = NewTask(repository.SpaceTasks, "/a.morph", null);
        File.WriteAllText(Path.Combine(root, "Sales", "Tasks", Guid.NewGuid().ToString("D") + ".xml"), "<Job>");

        var errors = repository.ReloadTasks();

        Assert.Single(errors);
        Assert.Equal(1, repository.TaskCount);
        Assert.Equal(job.ID, repository.SpaceTasks.GetTasks().Single().ID);
    }

    // A second task under an id the space holds, and an edit of a task removed meanwhile, are refused; the
    // task files stay as they were.
    [Fact]
    public void A_refused_task_leaves_the_task_files_as_they_were()
    {
        var tasks = Open().SpaceTasks;
        var first = NewTask(tasks, "/a.morph", null);
        var second = tasks.BuildEmptyJob();
        second.LoadXml(first.ToXml());
        second.ProjectPath = "/b.morph";
        var removed = NewTask(tasks, "/c.morph", null);
        tasks.RemoveJob(removed);

        Assert.Throws<InvalidOperationException>(() => tasks.AddNewJob(second));
        Assert.Throws<InvalidOperationException>(() => tasks.UpdateJob(removed));

        Assert.Equal("/a.morph", Open().SpaceTasks.GetTasks().Single().ProjectPath);
    }
}
