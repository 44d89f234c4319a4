namespace Morph.Scheduler
{
    /// <summary>
    /// Builds the log objects the server's services hand to the event bus (a text at the info level, as the
    /// event bus pipes log information).
    /// </summary>
    public static class LogObjectBuilder
    {
        public static LogObject Info(string message) => LogObject.NewText(LogLevel.NewRegular(LogDomainType.Info), message);
    }
}
