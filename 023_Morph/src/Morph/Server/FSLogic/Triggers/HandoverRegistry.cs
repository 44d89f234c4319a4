namespace Morph.Server.FSLogic.Triggers
{
    using System;
    using System.Runtime.CompilerServices;
    using Morph.Server.FSLogic.Exceptions;
    using Morph.Server.FSLogic.Services;
    using Morph.Server.FSLogic.Utils;

    /// <summary>
    /// Stores and executes responses.
    /// </summary>
    [Serializable]
    public class HandoverRegistry
    {
        // ReSharper disable once InconsistentNaming
        internal object _lock;
    }
}
