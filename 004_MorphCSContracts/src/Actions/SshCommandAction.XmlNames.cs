namespace Morph.CSContracts.Actions;

/// <summary>
/// The XML names the SSH command action reads and writes; CommandsXmlNode is also the property name its
/// validation reports.
/// </summary>
public partial class SshCommandAction
{
    private const string CommandsXmlNode = "Commands";
    private const string UseCalculatedCommandsAttribute = "UseCalculatedCommands";
    private const string HaltIfExitCodeNotZeroAttribute = "HaltIfExitCodeNotZero";
    private const string CaptureOutputAttribute = "CaptureOutput";
}
