/*
 * Holds two read-only F# collections filled once by the static constructor: an ordered list of
 * eight strings fetched through StringLookup, and a set built from
 * MailUtilities.AllowedExtensionList.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.Actions;
using Morph.CSContracts;
using Morph.Engine;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

internal static class NameTables{
internal static readonly FSharpSet<string>NameSet;
internal static readonly FSharpList<string>Names;
/// <summary>
/// Shared mutable field with no initializer, so it starts at zero.
/// </summary>
internal static int Counter;
static NameTables(){
// The list keeps the array's order, while the set drops any duplicate extensions.
Names = ListModule.OfArray(new string[]{StringLookup.LookupString(-1667703077), StringLookup.LookupString(-1667703098), StringLookup.LookupString(-1667703091), StringLookup.LookupString(-1667703048), StringLookup.LookupString(-1667703068), StringLookup.LookupString(-1667703277), StringLookup.LookupString(-1667703266), StringLookup.LookupString(-1667703291)});NameSet = new FSharpSet<string>(MailUtilities.AllowedExtensionList);}
}
