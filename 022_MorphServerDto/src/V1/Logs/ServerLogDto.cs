/*
 * Holds a batch of log file lines with a timestamp and last event id.
 */
using System;

namespace Morph.Server.Dto.V1.Logs
{
    public class ServerLogDto
    {
        public string[] LogFileContent { get; set; }

        public DateTime TimeStamp { get; set; }

        public int LastEventId { get; set; }

        public ServerLogDto()
        {
            // Starts empty rather than null.
            LogFileContent = new string[] { };
        }
    }
}
