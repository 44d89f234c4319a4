namespace Morph.CSContracts.Actions;

public partial class SqlCommandAction
{
    // XML names the action writes and reads back: the timeout and command type attributes and
    // the element of the selected command.
    private const string TimeoutAttribute = "Timeout";
    private const string CommandTypeAttribute = "CommandType";
    private const string CommandXmlNode = "Command";
}
