/*
 * Holds one shared action result with no fields, no messages, no warnings and a null last
 * argument, plus a static integer counter.
 */
using System;
using Morph.CSContracts.Errors;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static class ActionResultDefaults
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly ActionResult EmptyResult = new ActionResult(Array.Empty<Field>(), Array.Empty<string>(), Array.Empty<Warning>(), null);
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static int CallCount;
}
