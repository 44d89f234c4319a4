namespace Morph.DataDrivers.Json {
    /// <summary>
    /// Failure while splitting one row. The message is prefixed with the row number, in lower case,
    /// and the cause is kept as the inner exception.
    /// </summary>
    public class JsonSplitArrayException : System.Exception {
        public JsonSplitArrayException(int rowIndex, string message) : base(GetMessage(rowIndex, message)) {
        }
        public JsonSplitArrayException(int rowIndex, System.Exception ex) : base(GetMessage(rowIndex, ex.Message), ex) {
        }
        public static string GetMessage(int rowIndex, string message) {
            // An empty message is rejected, so the inner exception must carry a non-empty Message.
            Morph.CSContracts.Util.StringUtil.EnsureNonEmptyStringArgument(message, StringResolver.Lookup(-1523364957));
            return StringResolver.Lookup(-1523435726) + Morph.CSContracts.Util.ContractsUtil.RowNumberFromIndex(rowIndex).ToLower() + StringResolver.Lookup(-1523328827) + message;
        }
    }
}
