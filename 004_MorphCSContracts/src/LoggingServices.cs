namespace Morph.CSContracts
{
    /// <summary>
    /// Names ActionBase.Create puts before an action's type name to find its class.
    /// </summary>
    public static class LoggingServices
    {
        /// <summary>
        /// The namespace of the action classes, with its closing dot: an action saved as ImportTextAction is the
        /// class Morph.CSContracts.Actions.ImportTextAction.
        /// </summary>
        public const string loggingFunctionSuffix = "Morph.CSContracts.Actions.";
    }
}
