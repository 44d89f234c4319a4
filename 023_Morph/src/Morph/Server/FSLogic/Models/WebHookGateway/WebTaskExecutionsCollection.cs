using System;
using System.Collections.Concurrent;
using Morph.Server.FSLogic.Models.Shortcuts;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// Local collection of web task executions
    /// </summary>
    [Serializable]
    public class WebTaskExecutionsCollection
    {
        // ReSharper disable once InconsistentNaming
        internal object _lock;
    }
}
