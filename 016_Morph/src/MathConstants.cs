/*
 * Holds ln 2, computed once by the static constructor before the class is first used, and an int
 * field Reserved that nothing here sets, so it starts at 0.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

internal static partial class MathConstants {
	[CompilerGenerated]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static readonly double Log2;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	[CompilerGenerated]
	internal static int Reserved;

	static MathConstants(){
		Log2 = Math.Log(2.0);
	}
}
