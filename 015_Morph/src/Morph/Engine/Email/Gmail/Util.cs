#pragma warning disable CA1416, CA1717, CA1806
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Management.Automation;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataServices.Interfaces;
using Morph.Engine.HttpWebQueries.ExecuteWebQuery.NextRequest;
using Morph.Engine.Licensing.FeatureToken;
using Morph.Engine.Licensing.LicenseToken;
using Morph.Engine.Licensing.Types;
using Morph.Engine.Util.Ext;
using Morph.FSContracts;
using Morph.FSContracts.Directives;
using Morph.FSContracts.Messages;
using Morph.FSContracts.Messages.Errors;
using Morph.FSContracts.Messages.Result;
using Morph.FSContracts.Messages.ResultInfo;
using Morph.FSContracts.Messages.Status;
using Ply;
using Tuple = System.Tuple;

/// <summary>
/// Groups the function object that puts off reading a folder catalog's dictionary until it is
/// called.
/// </summary>
internal static class FolderFunctions {
	/// <summary>
	/// Invoking with unit calls the captured catalog's GetFolderDictionary again on each call. The
	/// thunk caches nothing, so two calls return whatever the catalog gives at each moment.
	/// </summary>
	[global::System.Serializable]
	internal sealed class FolderDictionaryThunk : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::System.Collections.Generic.Dictionary<global::System.String, global::Microsoft.Exchange.WebServices.Data.Folder>> {
		/// <summary>
		/// Catalog captured at construction; the attribute hides it from the debugger's variable
		/// view.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public global::FolderCatalog Source;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal FolderDictionaryThunk(global::FolderCatalog catalog) {
			// There is no null check: a null catalog is stored here and only fails when Invoke
			// dereferences it.
			Source = catalog;
		}

		/// <summary>
		/// The unit argument carries no data and is ignored.
		/// </summary>
		public override global::System.Collections.Generic.Dictionary<global::System.String, global::Microsoft.Exchange.WebServices.Data.Folder> Invoke(global::Microsoft.FSharp.Core.Unit unit) {
			// Any exception from GetFolderDictionary propagates to whoever invokes the thunk.
			return Source.GetFolderDictionary();
		}
	}
}

/// <summary>
/// Holder classes that let an account context be passed around as a single shared reference.
/// </summary>
internal static class WrapperTypes {
	/// <summary>
	/// Boxes an AccountContext in a mutable public field, so every holder of the same box sees a
	/// later assignment to Value.
	/// </summary>
	[global::System.Serializable]
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	[global::System.Runtime.CompilerServices.SpecialName]
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
	internal sealed class AccountBox {
		public global::AccountContext Value;

		public AccountBox(global::AccountContext account) {
			Value = account;
		}
	}

	/// <summary>
	/// Holds an FSharpRef cell rather than the context itself. Code sharing the cell can swap the
	/// context through the cell's contents, and every holder of that cell sees the new one.
	/// </summary>
	[global::System.Serializable]
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	[global::System.Runtime.CompilerServices.SpecialName]
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
	internal sealed class CellBox {
		/// <summary>
		/// The field is public and can itself be reassigned, which detaches this box from the cell
		/// other holders still share.
		/// </summary>
		public global::Microsoft.FSharp.Core.FSharpRef<global::AccountContext> Cell;

		public CellBox(global::Microsoft.FSharp.Core.FSharpRef<global::AccountContext> cell) {
			Cell = cell;
		}
	}
}

/// <summary>
/// State containers for integer sequences; the classes here declare only fields and constructors.
/// </summary>
internal static class SequenceStates {
	/// <summary>
	/// Keeps the starting value, the current element, a state number and the creating thread's id.
	/// </summary>
	internal sealed class IntSequenceState : global::SequenceBase<global::System.Int32>, global::IIterable, global::ISequence<global::System.Int32>, global::IResumable, global::IStateMachine {
		/// <summary>
		/// Starting value handed to the constructor.
		/// </summary>
		private global::System.Int32 source;

		/// <summary>
		/// Element being yielded; it stays zero until something assigns it.
		/// </summary>
		private global::System.Int32 current;

		/// <summary>
		/// Managed id of the thread that built the instance.
		/// </summary>
		private global::System.Int32 threadId;

		/// <summary>
		/// State number, zero after construction as for any Int32 field.
		/// </summary>
		private global::System.Int32 state;

		/// <summary>
		/// DebuggerHidden keeps the debugger from stepping into this constructor.
		/// </summary>
		[global::System.Diagnostics.DebuggerHidden]
		public IntSequenceState(global::System.Int32 start) {
			source = start;
			// Read from Thread.CurrentThread at construction, so an instance built on a pool
			// thread records that thread's id.
			threadId = global::System.Threading.Thread.CurrentThread.ManagedThreadId;
		}
	}

	/// <summary>
	/// Beside the basic four fields, adds an Index, a count, a position and a nested child sequence
	/// with its own state.
	/// </summary>
	internal sealed class IntSequenceStateWithChild : global::SequenceBase<global::System.Int32>, global::IIterable, global::ISequence<global::System.Int32>, global::IResumable, global::IStateMachine {
		private global::System.Int32 source;

		private global::System.Int32 current;

		private global::System.Int32 threadId;

		private global::System.Int32 state;

		/// <summary>
		/// Public, unlike the other fields, so code outside the class can set it directly.
		/// </summary>
		public global::System.Int32 Index;

		private global::System.Int32 count;

		private global::System.Int32 position;

		/// <summary>
		/// Nested sequence; null until assigned.
		/// </summary>
		private global::ISequence<global::System.Int32> child;

		/// <summary>
		/// State of the child, kept apart from this instance's own state field.
		/// </summary>
		private global::System.Int32 childState;

		[global::System.Diagnostics.DebuggerHidden]
		public IntSequenceStateWithChild(global::System.Int32 start) {
			source = start;
			threadId = global::System.Threading.Thread.CurrentThread.ManagedThreadId;
		}
	}

	/// <summary>
	/// Like the child variant, but with no position field and no child state field.
	/// </summary>
	internal sealed class IntSequenceStateSimple : global::SequenceBase<global::System.Int32>, global::IIterable, global::ISequence<global::System.Int32>, global::IResumable, global::IStateMachine {
		private global::System.Int32 source;

		private global::System.Int32 current;

		private global::System.Int32 threadId;

		private global::System.Int32 state;

		public global::System.Int32 Index;

		private global::System.Int32 count;

		/// <summary>
		/// Nested sequence, with no separate state counter for it in this class.
		/// </summary>
		private global::ISequence<global::System.Int32> child;

		[global::System.Diagnostics.DebuggerHidden]
		public IntSequenceStateSimple(global::System.Int32 start) {
			source = start;
			threadId = global::System.Threading.Thread.CurrentThread.ManagedThreadId;
		}
	}
}

/// <summary>
/// Function objects over strings, model objects and parameters, for places that expect F#
/// functions.
/// </summary>
internal static class PatternFunctions {
	/// <summary>
	/// Forwards a one-argument string function unchanged; CurriedStringFuncAdapter returns one of
	/// these after its first argument.
	/// </summary>
	[global::System.Serializable]
	internal sealed class StringFuncWrapper : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> {
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> Inner;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal StringFuncWrapper(global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> inner) {
			Inner = inner;
		}

		/// <summary>
		/// Passes the value through, including null; the inner function decides what null means.
		/// </summary>
		public override global::System.String Invoke(global::System.String value) {
			return Inner.Invoke(value);
		}
	}

	/// <summary>
	/// Two-step string function. Invoke(a) applies the captured curried function to a and wraps the
	/// result in StringFuncAdapter, so Invoke(a).Invoke(b) returns Function.Invoke(a).Invoke(b).
	/// </summary>
	[global::System.Serializable]
	internal sealed class CurriedStringFunc : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> {
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> Function;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal CurriedStringFunc(global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> function) {
			Function = function;
		}

		public override global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> Invoke(global::System.String value) {
			// Function.Invoke runs now, on the first argument. Any work or exception in the
			// captured function happens here, before the second argument arrives.
			global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> applied = Function.Invoke(value);
			// The returned wrapper holds the applied function, so the outer Function is not called
			// again for the second argument.
			return new global::PatternFunctions.StringFuncAdapter(applied);
		}
	}

	/// <summary>
	/// Returns true when a parameter's Name equals the captured name.
	/// </summary>
	[global::System.Serializable]
	internal sealed class ParameterNamePredicate : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.CSContracts.Parameters.ParameterBase, global::System.Boolean> {
		public global::System.String Name;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal ParameterNamePredicate(global::System.String name) {
			Name = name;
		}

		public override global::System.Boolean Invoke(global::Morph.CSContracts.Parameters.ParameterBase parameter) {
			// string.Equals on two strings is ordinal and case-sensitive: "Port" matches "Port"
			// but not "port". Two nulls count as equal, and a null parameter throws.
			return string.Equals(parameter.Name, Name);
		}
	}

	/// <summary>
	/// Picks Table instances out of model objects, returning an option as an F# choose step
	/// expects.
	/// </summary>
	[global::System.Serializable]
	internal sealed class TableSelector : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.CSContracts.ModelObject, global::Microsoft.FSharp.Core.FSharpOption<global::Morph.CSContracts.Table>> {
		[global::System.Diagnostics.DebuggerNonUserCode]
		internal TableSelector() {
		}

		/// <summary>
		/// The selector holds no state, so one shared instance serves all callers.
		/// </summary>
		internal static readonly global::PatternFunctions.TableSelector Instance = new global::PatternFunctions.TableSelector();

		public override global::Microsoft.FSharp.Core.FSharpOption<global::Morph.CSContracts.Table> Invoke(global::Morph.CSContracts.ModelObject modelObject) {
			// The as cast yields null both for a non-Table object and for a null input, so both
			// cases end as None.
			global::Morph.CSContracts.Table table = modelObject as global::Morph.CSContracts.Table;
			if (table != null) {
				global::Morph.CSContracts.Table found = table;
				// Some carries the same Table reference, not a copy.
				return global::Microsoft.FSharp.Core.FSharpOption<global::Morph.CSContracts.Table>.Some(found);
			}
			// null is how FSharpOption represents None.
			return null;
		}
	}

	/// <summary>
	/// Same ordinal, case-sensitive name test as ParameterNamePredicate, kept as a separate type.
	/// </summary>
	[global::System.Serializable]
	internal sealed class ParameterNameMatcher : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.CSContracts.Parameters.ParameterBase, global::System.Boolean> {
		public global::System.String Name;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal ParameterNameMatcher(global::System.String name) {
			Name = name;
		}

		public override global::System.Boolean Invoke(global::Morph.CSContracts.Parameters.ParameterBase parameter) {
			return string.Equals(parameter.Name, Name);
		}
	}

	/// <summary>
	/// Forwards a string function; CurriedStringFunc returns one after applying its first argument.
	/// </summary>
	[global::System.Serializable]
	internal sealed class StringFuncAdapter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> {
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> Inner;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal StringFuncAdapter(global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> inner) {
			Inner = inner;
		}

		public override global::System.String Invoke(global::System.String value) {
			return Inner.Invoke(value);
		}
	}

	/// <summary>
	/// Projects a parameter to its Name and throws if the parameter is null.
	/// </summary>
	[global::System.Serializable]
	internal sealed class ParameterNameSelector : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.CSContracts.Parameters.ParameterBase, global::System.String> {
		[global::System.Diagnostics.DebuggerNonUserCode]
		internal ParameterNameSelector() {
		}

		internal static readonly global::PatternFunctions.ParameterNameSelector Instance = new global::PatternFunctions.ParameterNameSelector();

		public override global::System.String Invoke(global::Morph.CSContracts.Parameters.ParameterBase parameter) {
			return parameter.Name;
		}
	}

	/// <summary>
	/// Mirror of CurriedStringFunc. It wraps the partly applied function in StringFuncWrapper
	/// instead of StringFuncAdapter; both wrappers only forward.
	/// </summary>
	[global::System.Serializable]
	internal sealed class CurriedStringFuncAdapter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> {
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> Function;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal CurriedStringFuncAdapter(global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> function) {
			Function = function;
		}

		public override global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> Invoke(global::System.String value) {
			global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> applied = Function.Invoke(value);
			return new global::PatternFunctions.StringFuncWrapper(applied);
		}
	}

	/// <summary>
	/// Keeps parameters that are not calculated and whose names are outside the excluded set.
	/// </summary>
	[global::System.Serializable]
	internal sealed class NonCalculatedExcludingFilter : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.CSContracts.Parameters.ParameterBase, global::System.Boolean> {
		/// <summary>
		/// The F# set is immutable, so sharing it between filters cannot change their results.
		/// </summary>
		public global::Microsoft.FSharp.Collections.FSharpSet<global::System.String> ExcludedNames;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal NonCalculatedExcludingFilter(global::Microsoft.FSharp.Collections.FSharpSet<global::System.String> excludedNames) {
			ExcludedNames = excludedNames;
		}

		public override global::System.Boolean Invoke(global::Morph.CSContracts.Parameters.ParameterBase parameter) {
			// The calculated test runs first and overrides the name test. With ExcludedNames =
			// {"Id"}, a plain "Name" gives true, a plain "Id" gives false, and a calculated "Name"
			// gives false.
			if (parameter.IsCalculated) {
				return false;
			}
			// SetModule.Contains uses F# comparison, which orders strings ordinally, so this name
			// match is also case-sensitive.
			return !global::Microsoft.FSharp.Collections.SetModule.Contains<global::System.String>(parameter.Name, ExcludedNames);
		}
	}

	/// <summary>
	/// Turns a model object's Actions collection into a typed sequence of ActionBase.
	/// </summary>
	[global::System.Serializable]
	internal sealed class ActionsSelector : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.CSContracts.ModelObject, global::System.Collections.Generic.IEnumerable<global::Morph.CSContracts.Actions.ActionBase>> {
		[global::System.Diagnostics.DebuggerNonUserCode]
		internal ActionsSelector() {
		}

		internal static readonly global::PatternFunctions.ActionsSelector Instance = new global::PatternFunctions.ActionsSelector();

		public override global::System.Collections.Generic.IEnumerable<global::Morph.CSContracts.Actions.ActionBase> Invoke(global::Morph.CSContracts.ModelObject modelObject) {
			// Seq.cast is lazy: each element is cast only as the result is enumerated. An element
			// that is not an ActionBase therefore throws InvalidCastException at that point, not
			// here.
			return global::Microsoft.FSharp.Collections.SeqModule.Cast<global::Morph.CSContracts.Actions.ActionBase>((global::System.Collections.IEnumerable)modelObject.Actions);
		}
	}
}

internal static partial class LicenseFunctions {
	[global::System.Serializable]
	internal sealed partial class LicenseTokenMatcher : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Morph.Engine.Licensing.LicenseToken.LicenseToken, global::System.String, global::System.String>, global::Microsoft.FSharp.Core.FSharpOption<global::System.Tuple<global::Morph.Engine.Licensing.LicenseToken.LicenseToken, global::System.String, global::System.String>>> {
		/// <summary>
		/// License the matcher works against. The class maps a (token, feature, key) triple to an
		/// optional triple of the same shape.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public global::Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense License;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal LicenseTokenMatcher(global::Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense license) {
			License = license;
		}
	}

	/// <summary>
	/// Forwards a string function; CurriedChainedStringFunc returns one after its first argument.
	/// </summary>
	[global::System.Serializable]
	internal sealed class ChainedStringFunc : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> {
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> Inner;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal ChainedStringFunc(global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> inner) {
			Inner = inner;
		}

		public override global::System.String Invoke(global::System.String value) {
			return Inner.Invoke(value);
		}
	}

	/// <summary>
	/// Licensing counterpart of CurriedStringFunc. Invoke(a) applies Function to a at once and
	/// wraps the result in ChainedStringFunc, so a second Invoke(b) reaches
	/// Function.Invoke(a).Invoke(b).
	/// </summary>
	[global::System.Serializable]
	internal sealed class CurriedChainedStringFunc : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> {
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> Function;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal CurriedChainedStringFunc(global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String>> function) {
			Function = function;
		}

		public override global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> Invoke(global::System.String value) {
			global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::System.String> applied = Function.Invoke(value);
			return new global::LicenseFunctions.ChainedStringFunc(applied);
		}
	}

	/// <summary>
	/// Maps a feature name to an optional key by asking the captured license.
	/// </summary>
	[global::System.Serializable]
	internal sealed class FeatureKeyLookup : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpOption<global::System.String>> {
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public global::Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense License;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal FeatureKeyLookup(global::Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense license) {
			License = license;
		}

		public override global::Microsoft.FSharp.Core.FSharpOption<global::System.String> Invoke(global::System.String feature) {
			// Returns the license's own option unchanged, so None passes straight through.
			return License.FindFeatureKey(feature);
		}
	}

	/// <summary>
	/// Maps a feature name to an optional (token, feature, key) triple taken from the license.
	/// </summary>
	[global::System.Serializable]
	internal sealed class LicenseTokenLookup : global::Microsoft.FSharp.Core.FSharpFunc<global::System.String, global::Microsoft.FSharp.Core.FSharpOption<global::System.Tuple<global::Morph.Engine.Licensing.LicenseToken.LicenseToken, global::System.String, global::System.String>>> {
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public global::Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense License;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal LicenseTokenLookup(global::Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense license) {
			License = license;
		}

		public override global::Microsoft.FSharp.Core.FSharpOption<global::System.Tuple<global::Morph.Engine.Licensing.LicenseToken.LicenseToken, global::System.String, global::System.String>> Invoke(global::System.String feature) {
			return License.FindLicenseToken(feature);
		}
	}

	/// <summary>
	/// Takes one (token, feature, key) triple, the shape LicenseTokenLookup yields, and asks the
	/// license for a key using all three parts.
	/// </summary>
	[global::System.Serializable]
	internal sealed class LicenseKeyExtractor : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Morph.Engine.Licensing.LicenseToken.LicenseToken, global::System.String, global::System.String>, global::Microsoft.FSharp.Core.FSharpOption<global::System.String>> {
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public global::Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense License;

		[global::System.Diagnostics.DebuggerNonUserCode]
		internal LicenseKeyExtractor(global::Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense license) {
			License = license;
		}

		public override global::Microsoft.FSharp.Core.FSharpOption<global::System.String> Invoke(global::System.Tuple<global::Morph.Engine.Licensing.LicenseToken.LicenseToken, global::System.String, global::System.String> entry) {
			// The tuple is split by position (Item1 the token, Item2 the feature, Item3 the key),
			// in the order the three-argument FindFeatureKey takes them.
			global::Morph.Engine.Licensing.LicenseToken.LicenseToken token = entry.Item1;
			global::System.String feature = entry.Item2;
			global::System.String key = entry.Item3;
			// The result is whatever option the license returns for that triple.
			return License.FindFeatureKey(token, feature, key);
		}
	}
}

namespace Morph.Engine.Email.Gmail {
	/// <summary>
	/// Gmail implementation of the generic folder service over GmLabel, and of the folder name
	/// service.
	/// </summary>
	[global::System.Serializable]
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public class GmailFoldersService : global::Morph.Engine.Email.Interfaces.IFoldersService<global::Morph.DataDrivers.GoogleApi.Gmail.Dto.GmLabel>, global::Morph.Engine.Email.Interfaces.IFolderNamesService {
		/// <summary>
		/// Gmail driver the service works through.
		/// </summary>
		internal global::Morph.DataDrivers.GoogleApi.Gmail.GmailDriver Driver;

		/// <summary>
		/// Label map keyed by string and wrapped in AsyncLazy.
		/// </summary>
		internal global::Morph.CSContracts.Util.AsyncLazy<global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::Morph.DataDrivers.GoogleApi.Gmail.Dto.GmLabel>> FolderCache;

		/// <summary>
		/// Explicit interface members are reachable only through an IFolderNamesService reference.
		/// Each member here hands the work to a task object built around this instance and returns
		/// the Task that runAsTask produces.
		/// </summary>
		global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::System.String>> Morph.Engine.Email.Interfaces.IFolderNamesService.GetAllFolderNames(global::System.Threading.CancellationToken cancellationToken) {
			// The cancellation token is not given to the task object; LoadFolderMap is the one
			// method here that passes its token on.
			return global::Ply.TplPrimitives.runAsTask<global::System.Collections.Generic.IList<global::System.String>>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::System.Collections.Generic.IList<global::System.String>>>)new global::GmailFolderTasks.GetAllFolderNamesTask(this));
		}

		/// <summary>
		/// Tells F# callers the method takes two argument groups of one value each: the token, then
		/// the folder name.
		/// </summary>
		[global::Microsoft.FSharp.Core.CompilationArgumentCounts(new global::System.Int32[] {
			1,
			1
		})]
		global::System.Threading.Tasks.Task<global::System.Boolean> Morph.Engine.Email.Interfaces.IFolderNamesService.IsFolderExists(global::System.Threading.CancellationToken cancellationToken, global::System.String folderName) {
			// The task object captures the folder name for use when it runs.
			return global::Ply.TplPrimitives.runAsTask<global::System.Boolean>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::System.Boolean>>)new global::GmailFolderTasks.IsFolderExistsTask(this, folderName));
		}

		/// <summary>
		/// Returns the labels as an IList of GmLabel.
		/// </summary>
		global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Morph.DataDrivers.GoogleApi.Gmail.Dto.GmLabel>> Morph.Engine.Email.Interfaces.IFoldersService<Morph.DataDrivers.GoogleApi.Gmail.Dto.GmLabel>.GetAllFolders(global::System.Threading.CancellationToken cancellationToken) {
			// Runs through the same runAsTask path as the other interface members.
			return global::Ply.TplPrimitives.runAsTask<global::System.Collections.Generic.IList<global::Morph.DataDrivers.GoogleApi.Gmail.Dto.GmLabel>>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::System.Collections.Generic.IList<global::Morph.DataDrivers.GoogleApi.Gmail.Dto.GmLabel>>>)new global::GmailFolderTasks.GetAllFoldersTask(this));
		}

		/// <summary>
		/// Same two-group shape as IsFolderExists, but the result is an FSharpOption of GmLabel.
		/// </summary>
		[global::Microsoft.FSharp.Core.CompilationArgumentCounts(new global::System.Int32[] {
			1,
			1
		})]
		global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.DataDrivers.GoogleApi.Gmail.Dto.GmLabel>> Morph.Engine.Email.Interfaces.IFoldersService<Morph.DataDrivers.GoogleApi.Gmail.Dto.GmLabel>.FindFolderByName(global::System.Threading.CancellationToken cancellationToken, global::System.String folderName) {
			return global::Ply.TplPrimitives.runAsTask<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.DataDrivers.GoogleApi.Gmail.Dto.GmLabel>>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.DataDrivers.GoogleApi.Gmail.Dto.GmLabel>>>)new global::GmailFolderTasks.FindFolderByNameTask(this, folderName));
		}

		/// <summary>
		/// Internal, so only code in this assembly builds the label map directly through this
		/// method.
		/// </summary>
		internal global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::Morph.DataDrivers.GoogleApi.Gmail.Dto.GmLabel>> LoadFolderMap(global::System.Threading.CancellationToken cancellationToken) {
			// Unlike the interface members, this one passes cancellationToken into the task
			// object.
			return global::Ply.TplPrimitives.runAsTask<global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::Morph.DataDrivers.GoogleApi.Gmail.Dto.GmLabel>>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::Microsoft.FSharp.Collections.FSharpMap<global::System.String, global::Morph.DataDrivers.GoogleApi.Gmail.Dto.GmLabel>>>)new global::GmailFolderTasks.LoadFolderMapTask(this, cancellationToken));
		}
	}
}

/// <summary>
/// Two ILicenseProvider implementations, each carrying one string.
/// </summary>
internal static class LicenseProviderTypes {
	[global::System.Serializable]
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	[global::System.Runtime.CompilerServices.SpecialName]
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
	internal sealed class ProviderKey : global::Morph.Engine.Licensing.Types.ILicenseProvider {
		/// <summary>
		/// Public field and no constructor, so the key is null until assigned.
		/// </summary>
		public global::System.String Key;
	}

	[global::System.Serializable]
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	[global::System.Runtime.CompilerServices.SpecialName]
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
	internal sealed class ProviderName : global::Morph.Engine.Licensing.Types.ILicenseProvider {
		/// <summary>
		/// Same shape as ProviderKey, holding a name instead of a key.
		/// </summary>
		public global::System.String Name;
	}
}

/// <summary>
/// Module-level holder for the customer license record.
/// </summary>
[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class CustomerLicenseTypes {
	/// <summary>
	/// Plain record with three fields; nothing in this class fills or checks them.
	/// </summary>
	[global::System.Serializable]
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	internal sealed class CustomerLicense {
		/// <summary>
		/// License token info; null until set.
		/// </summary>
		internal global::LicenseTypes.LicenseInfo Token;

		/// <summary>
		/// Defaults to false, so a record never given a value reads as not valid.
		/// </summary>
		internal global::System.Boolean IsValid;

		/// <summary>
		/// Customer details tied to the license; null until set.
		/// </summary>
		internal global::Morph.Engine.Licensing.Types.CustomerInfo Customer;
	}
}
