using System.IO;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.FSLogic.Triggers.Executors.FileEventsListener;
using Xunit;

namespace Morph.Tests.Server;

// The size bounds of a file listener's filter are kilobytes: a file of 1.5 KB is larger than 1 KB and smaller than 2 KB.
public class FileListenerFilterTests
{
    [Fact]
    public void A_file_between_the_size_bounds_passes_the_filter()
    {
        var folder = Directory.CreateTempSubdirectory("morph-listener-").FullName;
        var file = Path.Combine(folder, "orders.csv");
        File.WriteAllBytes(file, new byte[1536]);
        var noText = new FilterOptionalStringValue(FSharpOption<string>.None, false);
        var config = new FileSystemListenerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service), TriggerSwitch.Enabled,
            FSharpOption<string>.None, TaskTimeSpan.NewSeconds(0.2),
            new FileSystemListenerFilter(noText, new FilterStringArrayValue(new string[0], false),
                new FilterOptionalUInt64Value(FSharpOption<ulong>.Some(1), true), new FilterOptionalUInt64Value(FSharpOption<ulong>.Some(2), true)),
            DocumentVersion.GenerateNew(), FileEventsNotifySource.FileAppears, folder);

        Assert.True(new FileEventsListenerExecutor(null, config).Accepts(file));
        Directory.Delete(folder, true);
    }
}
