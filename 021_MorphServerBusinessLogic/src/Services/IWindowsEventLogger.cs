using System;
using Morph.Scheduler;

namespace Morph.Server.BusinessLogic.Services
{
    public interface IWindowsEventLogger
    {
        void WriteFatalAndShutdown(string message, int errorCode);
        void Write(LogLevel logLevel, string message);
        void WriteException(Exception ex, string[] info = null);
    }
}
