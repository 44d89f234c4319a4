/*
 * Signature for handlers of profiling progress events, whose arguments carry the fields, analyzed
 * count and total count.
 */
using System;

namespace Morph.FSContracts.Profiling.Domain
{
    [Serializable]
    public delegate void ProfileCalculatedEventHandler(Object sender, ProfileCalculatedEventArgs e);
}
