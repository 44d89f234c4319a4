namespace Morph.CSContracts.Actions
{
    public partial class ImportODataAction
    {
        /// <summary>
        /// The property name the connector is validated under.
        /// </summary>
        private const string DC_Connection = "Connection";

        private const string ER_UnexpectedCommandType = "Unexpected command type.";

        /// <summary>
        /// XML names the step saves its connector, its command type and its command under.
        /// </summary>
        private readonly string XE_DataConnector = "DataConnector";

        private readonly string XA_CommandType = "CommandType";

        private readonly string XE_Command = "Command";
    }
}
