using System;
using System.IO;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Xunit;
using static Morph.Tests.Engine.DispatchedRunnerTests;

namespace Morph.Tests.Engine;

// Workflow steps brought back into the engine's dispatch, each run through the dispatch step.
public class WorkflowRunnerTests
{
    // System information gives one row with a column per chosen item, in the runner's order; off a server the
    // identity behind the run is the process's user.
    [Fact]
    public void System_information_gives_one_row_of_the_chosen_items()
    {
        var information = new SystemInformationAction();
        information.Items.Add(SystemInformation.TemporaryDirectory);
        information.Items.Add(SystemInformation.MachineName);
        information.Items.Add(SystemInformation.WindowsIdentity);

        var result = Dispatch(information, Place(information, Column("Id", Cell.NewNumber(1m))));

        Assert.Equal(new[] { "current_server_address", "hostname", "temp_directory" }, Array.ConvertAll(result.Fields, f => f.Name));
        Assert.Equal(new[] { Cell.NewText(Environment.UserDomainName + @"\" + Environment.UserName) }, Cells(result.Fields[0]));
        Assert.Equal(new[] { Cell.NewText(Environment.MachineName) }, Cells(result.Fields[1]));
        Assert.Equal(new[] { Cell.NewText(Path.GetTempPath()) }, Cells(result.Fields[2]));
    }

    // Call Python hands the input table to the script on its standard input and takes the table the script prints
    // as its result (the return-output mode), the script run in the chosen working folder.
    [Fact]
    public void Call_python_gives_the_table_the_script_makes_of_its_input()
    {
        string folder = Directory.CreateTempSubdirectory("morph-python").FullName;
        try
        {
            File.WriteAllText(Path.Combine(folder, "double.py"),
                "import sys\nlines = sys.stdin.read().split()\nprint(lines[0] + ',Twice')\nfor line in lines[1:]:\n    print(line + ',' + str(2 * int(line)))\n");
            var python = new CallPythonAction
            {
                ScriptPath = new TypifiedPath(Path.Combine(folder, "double.py"), false), Mode = CallPythonMode.ReturnOutput,
                PassInputDatasetToScript = true, WorkingDirectoryMode = CallPythonWorkingDirectoryMode.Other, WorkingDirectory = new TypifiedPath(folder, true),
            };

            var result = Dispatch(python, Place(python, Column("Amount", Cell.NewNumber(1m), Cell.NewNumber(7m))));

            Assert.Equal(new[] { "Amount", "Twice" }, Array.ConvertAll(result.Fields, f => f.Name));
            Assert.Equal(new[] { Cell.NewNumber(2m), Cell.NewNumber(14m) }, Cells(result.Fields[1]));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    // Exclusive access: a run that starts it holds the named resource and passes its input through; another run that
    // starts it waits until the first finishes it.
    [Fact]
    public void Exclusive_access_keeps_another_run_waiting_until_the_holder_finishes_it()
    {
        var name = new TypifiedText("morph-test-" + Guid.NewGuid().ToString("N"), TypifiedTextType.Text);
        var start = new ExclusiveAccessAction { Mode = ExclusiveAccessMode.Start, ResourceName = name };
        var other = new ExclusiveAccessAction { Mode = ExclusiveAccessMode.Start, ResourceName = name };
        var holder = Place(start, Column("Id", Cell.NewNumber(1m)));

        var result = Dispatch(start, holder);
        var waiting = Task.Run(() => Dispatch(other, Place(other, Column("Id", Cell.NewNumber(2m)))));
        Assert.False(waiting.Wait(1500));
        Dispatch(new ExclusiveAccessAction { Mode = ExclusiveAccessMode.Finish, ResourceName = name, FirstInput = start.FirstInput }, holder);

        Assert.Equal(new[] { Cell.NewNumber(1m) }, Cells(result.Fields[0]));
        Assert.True(waiting.Wait(5000));
        Assert.Equal(new[] { Cell.NewNumber(2m) }, Cells(waiting.Result.Fields[0]));
    }
}
