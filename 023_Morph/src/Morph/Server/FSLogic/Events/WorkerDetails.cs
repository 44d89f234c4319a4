/*
 * Serializable worker description holding a label and a configuration id, where the label reads as
 * an empty string instead of null.
 */
using Microsoft.FSharp.Core;
using System;

namespace Morph.Server.FSLogic.Events
{
    [Serializable]
    [Sealed]
    public sealed partial class WorkerDetails
    {
        internal string workerLabel;
        public string WorkerLabel
        {
            get
            {
                return workerLabel ?? string.Empty;
            }
        }

        internal Guid workerConfigurationId;
    }
}
