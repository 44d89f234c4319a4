/*
 * Collects migration log lines in the messages list, prefixing each with <INFO> or <ERR>. An error
 * with an exception adds two or three entries: the message, the exception text, and the inner
 * exception text when there is one. The explicit interface members produce the same formatting.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Converters;
using Ply;

namespace Morph.Server.FSLogic.SpaceConfigConversion
{
    [Serializable]
    public partial class SpaceMigrationLogger : ISpaceMigrationLogger
    {
        public void LogInfo(string message) => messages.Add("<INFO> " + message);

        public void LogError(System.Exception ex, string message)
        {
            messages.Add("<ERR> " + message);
            messages.Add("<ERR> " + ex.ToString());
            if (ex.InnerException != null)
            {
                messages.Add("<ERR> " + ex.InnerException.ToString());
            }
        }

        public void LogError(string message) => messages.Add("<ERR> " + message);
        void ISpaceMigrationLogger.LogInfo(string message) => messages.Add("<INFO> " + message);

        void ISpaceMigrationLogger.LogError(string message) => messages.Add("<ERR> " + message);
    }

}
