using Morph.CSContracts;
using Morph.CSContracts.Errors;

/// <summary>
/// The warnings of the runs SessionRunner starts, handed to the run tabs that listen (RunSessionTabItem adds its
/// handler while its run lasts).
/// </summary>
internal static partial class SessionRunner
{
    public static void AddWarningHandler(ObjectEventHandler<Warning> handler)
    {
        warningOccured += handler;
    }

    public static void RemoveWarningHandler(ObjectEventHandler<Warning> handler)
    {
        warningOccured -= handler;
    }

    private static void OnWarningOccured(WarningOccuredEventArgs e)
    {
        warningOccured?.Invoke(null, new ObjectEventArgs<Warning>(e.Warning));
    }
}
