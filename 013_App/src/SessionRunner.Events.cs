using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.Engine.RunSession;

/// <summary>
/// The warnings of the runs SessionRunner starts, handed to the run tabs that listen (RunSessionTabItem adds its
/// handler while its run lasts), and the count of running sessions the manager reports.
/// </summary>
internal static partial class SessionRunner
{
    /// <summary>
    /// The number of running sessions the manager reported last; it is only kept here (the launcher window counts
    /// its running tabs itself, and nothing reads this count).
    /// </summary>
    private static int sessionCount;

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

    private static void OnSessionCountChanged(SessionCountChangedEventArgs e)
    {
        sessionCount = e.RunSessionCount;
    }
}
