// The items SystemInformationEvaluator.cs (another version's runner) asks for, under the names it reads them by, each
// the item of the built list (004 SystemInformation) in the same place and of the same meaning: the process's account,
// the identity of the user behind the run, free RAM, machine name, UTC offset and temporary folder. Its engine
// version has no item in the built list, which holds the run session id in its place: no action asks for it.
using Morph.CSContracts;
using Morph.CSContracts.Actions;

internal static partial class SystemInformationEvaluator
{
    private const SystemInformation Username = SystemInformation.WindowsAccount;
    private const SystemInformation CurrentServerAddress = SystemInformation.WindowsIdentity;
    private const SystemInformation AvailableMemory = SystemInformation.FreeRam;
    private const SystemInformation Hostname = SystemInformation.MachineName;
    private const SystemInformation Timezone = SystemInformation.UtcOffset;
    private const SystemInformation TempDir = SystemInformation.TemporaryDirectory;
    private const SystemInformation EngineVersion = (SystemInformation)(-1);

    /// <summary>Whether the action lists the item among its items.</summary>
    private static bool IsRequested(SystemInformationAction action, SystemInformation item) => action.Items.Contains(item);
}
