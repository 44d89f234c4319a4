using Morph.DataDrivers.FileSplitter;

internal static partial class ImportHelpers
{
    /// <summary>
    /// Picks the splitter by the legacy-parser flag, the same rule the delimited import uses, so
    /// both read text the same way.
    /// </summary>
    internal static Morph.FSContracts.Field[] SplitFileFields(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.FileSplitterAction action)
    {
        if (!Morph.Engine.FeatureFlags.UseLegacyCsvParser)
        {
            var newFileSplitterDriver = new NewFileSplitterDriver(action, context.Model.Project, context.Model.Parameters, context.CancellationToken);
            return newFileSplitterDriver.Split().Fields;
        }

        var fileSplitterDriver = new FileSplitterDriver(action, context.Model.Project, context.Model.Parameters, context.CancellationToken);
        return fileSplitterDriver.Split().Fields;
    }
}
