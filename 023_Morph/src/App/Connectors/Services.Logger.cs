/*
 * Connects server logging in two ways. RouteLogEntry forwards one entry to the info and debug
 * loggers of a multiplexed server logger, chosen by the level's tag. The remaining classes let F#
 * event code subscribe function values to an ILogger's Logged event, and they come in six groups
 * of four. In each group, an add function and a remove function hold an ILogger and apply += or -=
 * to Logged. A bridge holds a curried callback and exposes it as an (object, LoggedEventArgs)
 * method, and a stateless factory wraps a callback in a new bridge and returns an FSharpHandler
 * over it. A caller first turns a callback into a handler through a factory, then gives that same
 * handler to the add function and later to the remove function.
 */
using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.Scheduler;

namespace App.Connectors
{
/// <summary>
/// Static holder for the routing method and the event helper classes; it has no state of its own,
/// so each helper carries its own target or callback in a field.
/// </summary>
internal static class LoggerEventBindings
{
	/// <summary>
	/// Writes one entry to zero, one or two of the logger's inner loggers, passing dt, obj and
	/// group through unchanged; nothing is returned and no entry is buffered or reordered here.
	/// </summary>
	internal static void RouteLogEntry(Morph.Server.FSLogic.Services.ServerLoggerMultiplexed @this, DateTime dt, LogLevel level, LogObject obj, string group) {
		// Branches on the union tag number of the level, not on its name. Tags 2 to 5 reach both
		// loggers, tag 1 reaches debug only, and any other tag, such as 0, matches no case and is
		// dropped without any write or error.
		switch (level.Tag) {
			// For tags 2, 3 and 4 the info logger is written before the debug logger. If the info
			// call throws, the debug logger never receives the entry.
			case 2: case 3: case 4: @this.infoLogger.LogObjectWithDateTime(dt, obj, group);
				@this.debugLogger.LogObjectWithDateTime(dt, obj, group);
				break;
			// Tag 1 goes to the debug logger alone, so entries with this tag never appear in the
			// info logger's output.
			case 1: @this.debugLogger.LogObjectWithDateTime(dt, obj, group);
				break;
			// Tag 5 takes the same two writes in the same order as tags 2 to 4; only the case
			// grouping differs.
			case 5: @this.infoLogger.LogObjectWithDateTime(dt, obj, group);
				@this.debugLogger.LogObjectWithDateTime(dt, obj, group);
				break;
		}
	}

	/// <summary>
	/// Function value that subscribes a handler to the held logger's Logged event when applied; it
	/// is the add half paired with RemoveLoggedHandler.
	/// </summary>
	[global::System.Serializable]
	internal sealed class AddLoggedHandler : FSharpFunc<FSharpHandler<LoggedEventArgs>, Unit> {
  /// <summary>
  /// Logger whose Logged event is changed; it is set once by the constructor, and nothing here
  /// checks it for null, so a null target fails only when Invoke runs.
  /// </summary>
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public ILogger eventTarget;
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal AddLoggedHandler(ILogger eventTarget) { this.eventTarget = eventTarget; }
		/// <summary>
		/// Applies += to Logged and returns null, which is how F# represents the unit value.
		/// Applying it twice with one handler subscribes that handler twice, so each Logged raise
		/// then calls it twice.
		/// </summary>
		public override Unit Invoke(FSharpHandler<LoggedEventArgs> eventDelegate) { this.eventTarget.Logged += eventDelegate; return null; }
	}
	/// <summary>
	/// Remove half of the first group. Removal matches by delegate equality, so it only detaches a
	/// handler if it is given the same FSharpHandler that was added, not one rebuilt from the same
	/// callback.
	/// </summary>
	[global::System.Serializable]
	internal sealed class RemoveLoggedHandler : FSharpFunc<FSharpHandler<LoggedEventArgs>, Unit> {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public ILogger eventTarget;
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal RemoveLoggedHandler(ILogger eventTarget) { this.eventTarget = eventTarget; }
		/// <summary>
		/// Applies -= to Logged and returns unit as null; if the handler was never added, the
		/// event's handler list is left as it was.
		/// </summary>
		public override Unit Invoke(FSharpHandler<LoggedEventArgs> eventDelegate) { this.eventTarget.Logged -= eventDelegate; return null; }
	}
	/// <summary>
	/// Holds an F# callback taking the sender and then the event arguments, so it can be the target
	/// of an FSharpHandler delegate.
	/// </summary>
	[global::System.Serializable]
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	[global::System.Runtime.CompilerServices.SpecialName]
	[CompilationMapping(SourceConstructFlags.Closure)]
	internal sealed class LoggedHandlerBridge {
  /// <summary>
  /// Curried callback: applying it to the sender yields a function that takes the event arguments
  /// and returns unit.
  /// </summary>
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback;
		public LoggedHandlerBridge(FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback) { this.callback = callback; }
		/// <summary>
		/// InvokeFast supplies both arguments in one call when the callback supports two-argument
		/// application, and otherwise applies them one at a time. The unit result is discarded, and
		/// any exception from the callback propagates to whoever raised Logged.
		/// </summary>
		internal void Invoke(object delegateArg0, LoggedEventArgs delegateArg1) { _ = FSharpFunc<object, LoggedEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1); }
	}
	/// <summary>
	/// Turns a curried callback into an FSharpHandler; it holds no state, so the shared Instance
	/// serves all callers.
	/// </summary>
	[global::System.Serializable]
	internal sealed class LoggedHandlerBridgeFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>>, FSharpHandler<LoggedEventArgs>> {
  	/// <summary>
  	/// Single shared instance; since Invoke reads no fields, sharing it across threads adds no
  	/// coordination.
  	/// </summary>
  	internal static readonly LoggedHandlerBridgeFactory Instance=new LoggedHandlerBridgeFactory();
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal LoggedHandlerBridgeFactory() { }
		/// <summary>
		/// Builds a new bridge on every call. Two calls with the same callback therefore return
		/// delegates with different targets, which do not compare equal, so keep the returned
		/// handler if it must be removed later.
		/// </summary>
		public override FSharpHandler<LoggedEventArgs> Invoke(FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback) { return new FSharpHandler<LoggedEventArgs>(new LoggedHandlerBridge(callback).Invoke); }
	}
	/// <summary>
	/// Second add function; it behaves the same as AddLoggedHandler, subscribing the given handler
	/// to the held logger's Logged event.
	/// </summary>
	[global::System.Serializable]
	internal sealed class AddLoggedEventHandler : FSharpFunc<FSharpHandler<LoggedEventArgs>, Unit> {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public ILogger eventTarget;
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal AddLoggedEventHandler(ILogger eventTarget) { this.eventTarget = eventTarget; }
		/// <summary>
		/// Subscribes with += and returns unit as null; no check is made for a handler that is
		/// already subscribed.
		/// </summary>
		public override Unit Invoke(FSharpHandler<LoggedEventArgs> eventDelegate) { this.eventTarget.Logged += eventDelegate; return null; }
	}
	/// <summary>
	/// Remove half of the second group; it must receive the handler instance that was added to
	/// detach it.
	/// </summary>
	[global::System.Serializable]
	internal sealed class RemoveLoggedEventHandler : FSharpFunc<FSharpHandler<LoggedEventArgs>, Unit> {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public ILogger eventTarget;
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal RemoveLoggedEventHandler(ILogger eventTarget) { this.eventTarget = eventTarget; }
		/// <summary>
		/// Unsubscribes with -= and returns unit as null.
		/// </summary>
		public override Unit Invoke(FSharpHandler<LoggedEventArgs> eventDelegate) { this.eventTarget.Logged -= eventDelegate; return null; }
	}
	/// <summary>
	/// Second bridge type; it stores a curried callback and forwards sender and arguments to it.
	/// </summary>
	[global::System.Serializable]
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	[global::System.Runtime.CompilerServices.SpecialName]
	[CompilationMapping(SourceConstructFlags.Closure)]
	internal sealed class LoggedEventHandlerBridge {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback;
		public LoggedEventHandlerBridge(FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback) { this.callback = callback; }
		/// <summary>
		/// Calls the callback with both arguments through InvokeFast and ignores the unit result.
		/// </summary>
		internal void Invoke(object delegateArg0, LoggedEventArgs delegateArg1) { _ = FSharpFunc<object, LoggedEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1); }
	}
	/// <summary>
	/// Second factory; it wraps each callback in a fresh LoggedEventHandlerBridge.
	/// </summary>
	[global::System.Serializable]
	internal sealed class LoggedEventHandlerBridgeFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>>, FSharpHandler<LoggedEventArgs>> {
  	internal static readonly LoggedEventHandlerBridgeFactory Instance=new LoggedEventHandlerBridgeFactory();
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal LoggedEventHandlerBridgeFactory() { }
		/// <summary>
		/// Returns a delegate bound to a new bridge, so the result of one call is the only handle
		/// that can later be removed.
		/// </summary>
		public override FSharpHandler<LoggedEventArgs> Invoke(FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback) { return new FSharpHandler<LoggedEventArgs>(new LoggedEventHandlerBridge(callback).Invoke); }
	}
	/// <summary>
	/// Third add function; it attaches a handler to the held logger's Logged event.
	/// </summary>
	[global::System.Serializable]
	internal sealed class AttachLoggedListener : FSharpFunc<FSharpHandler<LoggedEventArgs>, Unit> {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public ILogger eventTarget;
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal AttachLoggedListener(ILogger eventTarget) { this.eventTarget = eventTarget; }
		/// <summary>
		/// Attaches with += and returns unit as null.
		/// </summary>
		public override Unit Invoke(FSharpHandler<LoggedEventArgs> eventDelegate) { this.eventTarget.Logged += eventDelegate; return null; }
	}
	/// <summary>
	/// Third remove function; it detaches by delegate equality, so a handler rebuilt from the same
	/// callback will not be removed.
	/// </summary>
	[global::System.Serializable]
	internal sealed class DetachLoggedListener : FSharpFunc<FSharpHandler<LoggedEventArgs>, Unit> {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public ILogger eventTarget;
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal DetachLoggedListener(ILogger eventTarget) { this.eventTarget = eventTarget; }
		/// <summary>
		/// Detaches with -= and returns unit as null.
		/// </summary>
		public override Unit Invoke(FSharpHandler<LoggedEventArgs> eventDelegate) { this.eventTarget.Logged -= eventDelegate; return null; }
	}
	/// <summary>
	/// Third bridge; it adapts the curried callback to the two-parameter delegate signature.
	/// </summary>
	[global::System.Serializable]
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	[global::System.Runtime.CompilerServices.SpecialName]
	[CompilationMapping(SourceConstructFlags.Closure)]
	internal sealed class LoggedListenerBridge {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback;
		public LoggedListenerBridge(FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback) { this.callback = callback; }
		/// <summary>
		/// Passes sender and arguments in one InvokeFast call and drops the result.
		/// </summary>
		internal void Invoke(object delegateArg0, LoggedEventArgs delegateArg1) { _ = FSharpFunc<object, LoggedEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1); }
	}
	/// <summary>
	/// Third factory, with one shared stateless Instance.
	/// </summary>
	[global::System.Serializable]
	internal sealed class LoggedListenerBridgeFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>>, FSharpHandler<LoggedEventArgs>> {
  	internal static readonly LoggedListenerBridgeFactory Instance=new LoggedListenerBridgeFactory();
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal LoggedListenerBridgeFactory() { }
		/// <summary>
		/// Each call creates a separate bridge and delegate.
		/// </summary>
		public override FSharpHandler<LoggedEventArgs> Invoke(FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback) { return new FSharpHandler<LoggedEventArgs>(new LoggedListenerBridge(callback).Invoke); }
	}
	/// <summary>
	/// Fourth add function; it subscribes a handler to Logged on the held logger.
	/// </summary>
	[global::System.Serializable]
	internal sealed class AttachLoggedObserver : FSharpFunc<FSharpHandler<LoggedEventArgs>, Unit> {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public ILogger eventTarget;
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal AttachLoggedObserver(ILogger eventTarget) { this.eventTarget = eventTarget; }
		/// <summary>
		/// Subscribes and returns unit as null.
		/// </summary>
		public override Unit Invoke(FSharpHandler<LoggedEventArgs> eventDelegate) { this.eventTarget.Logged += eventDelegate; return null; }
	}
	/// <summary>
	/// Fourth remove function, used with the exact handler that was subscribed.
	/// </summary>
	[global::System.Serializable]
	internal sealed class DetachLoggedObserver : FSharpFunc<FSharpHandler<LoggedEventArgs>, Unit> {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public ILogger eventTarget;
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal DetachLoggedObserver(ILogger eventTarget) { this.eventTarget = eventTarget; }
		/// <summary>
		/// Unsubscribes and returns unit as null.
		/// </summary>
		public override Unit Invoke(FSharpHandler<LoggedEventArgs> eventDelegate) { this.eventTarget.Logged -= eventDelegate; return null; }
	}
	/// <summary>
	/// Fourth bridge; it keeps the curried callback alive for as long as the delegate built over it
	/// stays subscribed.
	/// </summary>
	[global::System.Serializable]
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	[global::System.Runtime.CompilerServices.SpecialName]
	[CompilationMapping(SourceConstructFlags.Closure)]
	internal sealed class LoggedObserverBridge {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback;
		public LoggedObserverBridge(FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback) { this.callback = callback; }
		/// <summary>
		/// Forwards both arguments to the callback and discards the result.
		/// </summary>
		internal void Invoke(object delegateArg0, LoggedEventArgs delegateArg1) { _ = FSharpFunc<object, LoggedEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1); }
	}
	/// <summary>
	/// Fourth factory; it produces a handler over a new LoggedObserverBridge.
	/// </summary>
	[global::System.Serializable]
	internal sealed class LoggedObserverBridgeFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>>, FSharpHandler<LoggedEventArgs>> {
  	internal static readonly LoggedObserverBridgeFactory Instance=new LoggedObserverBridgeFactory();
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal LoggedObserverBridgeFactory() { }
		/// <summary>
		/// Creates the bridge and returns a delegate to its Invoke method.
		/// </summary>
		public override FSharpHandler<LoggedEventArgs> Invoke(FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback) { return new FSharpHandler<LoggedEventArgs>(new LoggedObserverBridge(callback).Invoke); }
	}
	/// <summary>
	/// Fifth add function; it attaches a handler to the held logger.
	/// </summary>
	[global::System.Serializable]
	internal sealed class AttachLoggedSink : FSharpFunc<FSharpHandler<LoggedEventArgs>, Unit> {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public ILogger eventTarget;
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal AttachLoggedSink(ILogger eventTarget) { this.eventTarget = eventTarget; }
		/// <summary>
		/// Adds the handler with += and returns unit as null.
		/// </summary>
		public override Unit Invoke(FSharpHandler<LoggedEventArgs> eventDelegate) { this.eventTarget.Logged += eventDelegate; return null; }
	}
	/// <summary>
	/// Fifth remove function; it is paired with AttachLoggedSink.
	/// </summary>
	[global::System.Serializable]
	internal sealed class DetachLoggedSink : FSharpFunc<FSharpHandler<LoggedEventArgs>, Unit> {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public ILogger eventTarget;
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal DetachLoggedSink(ILogger eventTarget) { this.eventTarget = eventTarget; }
		/// <summary>
		/// Removes the handler with -= and returns unit as null.
		/// </summary>
		public override Unit Invoke(FSharpHandler<LoggedEventArgs> eventDelegate) { this.eventTarget.Logged -= eventDelegate; return null; }
	}
	/// <summary>
	/// Fifth bridge; it holds the callback for the handler delegate.
	/// </summary>
	[global::System.Serializable]
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	[global::System.Runtime.CompilerServices.SpecialName]
	[CompilationMapping(SourceConstructFlags.Closure)]
	internal sealed class LoggedSinkBridge {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback;
		public LoggedSinkBridge(FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback) { this.callback = callback; }
		/// <summary>
		/// Calls the callback with sender and arguments and ignores the unit result.
		/// </summary>
		internal void Invoke(object delegateArg0, LoggedEventArgs delegateArg1) { _ = FSharpFunc<object, LoggedEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1); }
	}
	/// <summary>
	/// Fifth factory; it wraps callbacks in LoggedSinkBridge objects.
	/// </summary>
	[global::System.Serializable]
	internal sealed class LoggedSinkBridgeFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>>, FSharpHandler<LoggedEventArgs>> {
  	internal static readonly LoggedSinkBridgeFactory Instance=new LoggedSinkBridgeFactory();
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal LoggedSinkBridgeFactory() { }
		/// <summary>
		/// Builds a new bridge and handler on each call.
		/// </summary>
		public override FSharpHandler<LoggedEventArgs> Invoke(FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback) { return new FSharpHandler<LoggedEventArgs>(new LoggedSinkBridge(callback).Invoke); }
	}
	/// <summary>
	/// Sixth add function; it subscribes a handler to Logged.
	/// </summary>
	[global::System.Serializable]
	internal sealed class AttachLoggedTarget : FSharpFunc<FSharpHandler<LoggedEventArgs>, Unit> {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public ILogger eventTarget;
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal AttachLoggedTarget(ILogger eventTarget) { this.eventTarget = eventTarget; }
		/// <summary>
		/// Subscribes and returns unit as null.
		/// </summary>
		public override Unit Invoke(FSharpHandler<LoggedEventArgs> eventDelegate) { this.eventTarget.Logged += eventDelegate; return null; }
	}
	/// <summary>
	/// Sixth remove function, the counterpart of AttachLoggedTarget.
	/// </summary>
	[global::System.Serializable]
	internal sealed class DetachLoggedTarget : FSharpFunc<FSharpHandler<LoggedEventArgs>, Unit> {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public ILogger eventTarget;
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal DetachLoggedTarget(ILogger eventTarget) { this.eventTarget = eventTarget; }
		/// <summary>
		/// Unsubscribes and returns unit as null.
		/// </summary>
		public override Unit Invoke(FSharpHandler<LoggedEventArgs> eventDelegate) { this.eventTarget.Logged -= eventDelegate; return null; }
	}
	/// <summary>
	/// Sixth bridge; it adapts a curried callback to the event handler shape.
	/// </summary>
	[global::System.Serializable]
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	[global::System.Runtime.CompilerServices.SpecialName]
	[CompilationMapping(SourceConstructFlags.Closure)]
	internal sealed class LoggedTargetBridge {
  [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback;
		public LoggedTargetBridge(FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback) { this.callback = callback; }
		/// <summary>
		/// Forwards sender and arguments through InvokeFast and drops the result.
		/// </summary>
		internal void Invoke(object delegateArg0, LoggedEventArgs delegateArg1) { _ = FSharpFunc<object, LoggedEventArgs>.InvokeFast<Unit>(this.callback, delegateArg0, delegateArg1); }
	}
	/// <summary>
	/// Sixth factory, with a shared Instance and no state.
	/// </summary>
	[global::System.Serializable]
	internal sealed class LoggedTargetBridgeFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>>, FSharpHandler<LoggedEventArgs>> {
  	internal static readonly LoggedTargetBridgeFactory Instance=new LoggedTargetBridgeFactory();
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute] internal LoggedTargetBridgeFactory() { }
		/// <summary>
		/// Returns a handler bound to a fresh LoggedTargetBridge; keep this handler to detach it
		/// later.
		/// </summary>
		public override FSharpHandler<LoggedEventArgs> Invoke(FSharpFunc<object, FSharpFunc<LoggedEventArgs, Unit>> callback) { return new FSharpHandler<LoggedEventArgs>(new LoggedTargetBridge(callback).Invoke); }
	}
}
}
