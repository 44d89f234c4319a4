/*
 * Groups module info entries with one signature verification result and a default note shared by
 * the whole collection.
 */
using System;

using Morph.CSContracts.ProjectSignatures;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Represents multiple <see cref="MorphProjectModuleInfo"/>
    /// </summary>
    [Serializable]
    public sealed class MorphProjectModuleInfoCollection
    {
        internal ProjectSignatureVerificationResult projectSignatureVerificationResult;

        internal MorphProjectModuleInfo[] modules;

        internal string defaultNote;
    }
}
