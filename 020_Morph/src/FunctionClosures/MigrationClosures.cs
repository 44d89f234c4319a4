/*
 * Wraps small F# function values so they can be handed to F# list and printf functions during
 * migration. VersionTupler and LoggerFactory build a result from their input or from captured
 * state. The three adapters forward a curried int, int, string call one argument at a time,
 * wrapping each intermediate function in the next smaller adapter until the string reaches the
 * innermost function. Apart from the shared Instance and the captured fields, no state is kept
 * between calls.
 */
using Microsoft.FSharp.Core;
using Morph.PostInstall;
using System;
using System.Diagnostics;

namespace FunctionClosures
{
	/// <summary>Function closures used by the migration workflow.</summary>
	internal static partial class MigrationClosures
	{
		/// <summary>
		/// Pairs each strategy with its own version number as the first item, e.g. a strategy whose
		/// version is 3 becomes (3, strategy).
		/// </summary>
		[Serializable]
		internal sealed class VersionTupler : FSharpFunc<MigrationStrategyBase, Tuple<int, MigrationStrategyBase>>
		{
			/// <summary>
			/// A single shared instance is enough because this closure captures nothing.
			/// </summary>
			internal static readonly VersionTupler Instance = new VersionTupler();

			[DebuggerNonUserCode]
			internal VersionTupler()
			{
			}

			public override Tuple<int, MigrationStrategyBase> Invoke(MigrationStrategyBase x)
			{
				return new Tuple<int, MigrationStrategyBase>(x.version, x);
			}
		}

		/// <summary>
		/// Captures the config folder path and builds a fresh MigrationLogger from it on every
		/// Invoke; the unit argument is ignored, so repeated calls differ only in the logger
		/// instance returned.
		/// </summary>
		[Serializable]
		internal sealed class LoggerFactory : FSharpFunc<Unit, MigrationLogger>
		{
			public string configFolderPath;

			[DebuggerNonUserCode]
			internal LoggerFactory(string configFolderPath)
			{
				this.configFolderPath = configFolderPath;
			}

			public override MigrationLogger Invoke(Unit unitVar0)
			{
				return new MigrationLogger(configFolderPath);
			}
		}

		[Serializable]
		internal sealed class UnitStringInvoker : FSharpFunc<string, Unit>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<string, Unit> Inner;

			[DebuggerNonUserCode]
			internal UnitStringInvoker(FSharpFunc<string, Unit> inner)
			{
				this.Inner = inner;
			}

			public override Unit Invoke(string arg)
			{
				return Inner!.Invoke(arg);
			}
		}

		[Serializable]
		internal sealed class IntStringActionAdapter : FSharpFunc<int, FSharpFunc<string, Unit>>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<int, FSharpFunc<string, Unit>> Inner;

			[DebuggerNonUserCode]
			internal IntStringActionAdapter(FSharpFunc<int, FSharpFunc<string, Unit>> inner)
			{
				this.Inner = inner;
			}

			public override FSharpFunc<string, Unit> Invoke(int arg)
			{
				FSharpFunc<string, Unit> next = Inner!.Invoke(arg);
				return new UnitStringInvoker(next);
			}
		}

		/// <summary>
		/// Outermost adapter: the first int yields an IntStringActionAdapter, the second int yields
		/// a UnitStringInvoker, and the string finally reaches the innermost function; each step
		/// calls its own Inner, so a null Inner fails only when that step runs.
		/// </summary>
		[Serializable]
		internal sealed class IntIntCurriedAdapter : FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> Inner;

			[DebuggerNonUserCode]
			internal IntIntCurriedAdapter(FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> inner)
			{
				this.Inner = inner;
			}

			public override FSharpFunc<int, FSharpFunc<string, Unit>> Invoke(int arg)
			{
				FSharpFunc<int, FSharpFunc<string, Unit>> next = Inner!.Invoke(arg);
				return new IntStringActionAdapter(next);
			}
		}
	}
}
