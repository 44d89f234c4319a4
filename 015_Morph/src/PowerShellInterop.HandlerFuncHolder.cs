// The delegate target of HandlerFuncHolder (PowerShellInterop.cs), which ErrorHandlerFactory turns
// into the error stream's DataAdded handler; it does what HandlerInvoker does for the output stream.
using System.Management.Automation;
using Microsoft.FSharp.Core;

internal static partial class PowerShellInterop
{
  internal sealed partial class HandlerFuncHolder
  {
    internal void InvokeHandler(object sender, DataAddedEventArgs e)
    {
      FSharpFunc<object, DataAddedEventArgs>.InvokeFast<Unit>(this.handlerFunc, sender, e);
    }
  }
}
