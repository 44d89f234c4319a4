namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The XML names the database command action reads and writes (its older version, SqlCommandTransformation,
    /// saves the same three settings under their property names), and the text its list commands are run with.
    /// </summary>
    public partial class SqlCommandAction
    {
        private const string TimeoutAttribute = "Timeout";
        private const string CommandTypeAttribute = "CommandType";
        private const string CommandXmlNode = "Command";

        /// <summary>
        /// The schema whose tables are listed (when one is set) or the table whose fields are listed; the other
        /// commands have none.
        /// </summary>
        internal TypifiedText CommandText =>
            CommandType == SqlCommandType.ListTables ? (CommandListTables.UseSchema ? new TypifiedText(CommandListTables.Schema, TypifiedTextType.Text) : null)
            : CommandType == SqlCommandType.ListFields ? CommandListFields.TableName : null;
    }
}
