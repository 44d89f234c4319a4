// The diagnostic log a task can ask for (023 DiagnosticLogger on a DiagnosticLog.FlushInfoFile setting), as the
// agent's run-session model builder (021 RunSessionModelBuilder) writes to it, and the builder's signature rule.
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Morph.CSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Exceptions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Agent;

public class RunSessionDiagnosticLogTests
{
    [Fact]
    public void The_task_log_records_each_model_build_and_an_unsigned_project_runs_only_where_allowed()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        try
        {
            string projectPath = Path.Combine(folder, "p" + Project.STR_FileExtension);
            new Project().SaveFile(projectPath);
            string logPath = Path.Combine(folder, "logs", "task.log");
            var builder = new RunSessionModelBuilder(new FileSystem(), null);
            var project = new ProjectReference.LocalFile(projectPath);

            using (var log = new DiagnosticLogger(DiagnosticLog.NewFlushInfoFile(logPath)))
            {
                Assert.Throws<ProjectModifiedException>(() => builder.BuildModel(project, StartupModule.Default(), false, log));
            }
            using (var log = new DiagnosticLogger(DiagnosticLog.NewFlushInfoFile(logPath)))
            {
                Assert.NotNull(builder.BuildModel(project, StartupModule.Default(), true, log).Module);
            }
            var off = new DiagnosticLogger(DiagnosticLog.Disabled);
            builder.BuildModel(project, StartupModule.Default(), true, off);
            Assert.False(off.IsConfigured());

            // Both runs are appended to the one file, each numbering its records from 1.
            string[] lines = File.ReadAllLines(logPath);
            Assert.Equal(2, lines.Count(l => l.Contains(" 000001 INFO      Enter BuildModel")));
            Assert.Contains(lines, l => l.EndsWith(" INFO      Unsigned projects are not allowed, but this project has no valid signature."));
            Assert.EndsWith("Leave BuildModel", lines.Last());
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void An_uploaded_project_runs_once_and_a_second_run_names_its_id()
    {
        using var store = new TTLConcurrentDictionary<Guid, Project>();
        var repository = new VirtualProjectRepository(store);
        var stream = new MemoryStream();
        new Project().SaveStream(stream, true);
        stream.Position = 0;
        Guid id = repository.Upload(stream);
        var builder = new RunSessionModelBuilder(new FileSystem(), repository);
        var project = new ProjectReference.VirtualProjectId(id);

        Assert.NotNull(builder.BuildModel(project, StartupModule.Default(), true, new DiagnosticLogger(DiagnosticLog.Disabled)).Module);
        var error = Assert.Throws<ProjectNotFoundException>(() => builder.BuildModel(project, StartupModule.Default(), true, new DiagnosticLogger(DiagnosticLog.Disabled)));
        Assert.Contains("projectid=" + id, error.Message);
    }
}
