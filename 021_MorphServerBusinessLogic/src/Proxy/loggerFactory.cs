/*
 * Returns the one LoggerAdapter given to its constructor on every call, so all callers share it
 * and all see the effect of BuildNew.
 */
using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Proxy
{
    public class LoggerFactory : ILoggerFactory
    {
        private readonly LoggerAdapter loggerAdapter;
        public LoggerFactory(LoggerAdapter loggerAdapter)
        {
            this.loggerAdapter = loggerAdapter;
        }
        public ILogger GetLogger()
        {
            return loggerAdapter;
        }
    }
}
