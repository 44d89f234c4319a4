/*
 * Converts dataset cells into PowerShell values and turns the outcome of a PowerShell run into
 * result fields. BuildResult reads the shell's invocation state after a run. With output capture
 * on, each failure becomes one row with an empty output cell and a message in the errors column,
 * and both columns are returned as fields; with capture off, failures are thrown and the incoming
 * fields are returned unchanged. The nested function objects subscribe and unsubscribe DataAdded
 * handlers on the output and error collections, so each emitted item appends one row to both
 * columns.
 */
using System;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Morph.DataDrivers.Common.ProtoDataset;

namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class PowerShell
    {
        /// <summary>
        /// A number that Helper.TryToInt converts is wrapped as an int; any other number keeps its
        /// original value.
        /// </summary>
        internal static PSObject ToPSObject(Cell cell)
        {
            if (cell is Cell.Number number)
            {
                // An F# option of None is represented as null, so this null check is the None
                // test.
                FSharpOption<int> integer = Helper.TryToInt(number.Item);
                if (integer != null)
                    return new PSObject(integer.Value);
                return new PSObject(number.Item);
            }
            if (cell is Cell.Text text)
                return new PSObject(text.Item);
            if (cell is Cell.Boolean boolean)
                return new PSObject(boolean.Item);
            // Any cell kind other than Number, Text or Boolean becomes an empty string rather than
            // a null value.
            return new PSObject(string.Empty);
        }

        internal static Field[] BuildResult(PowerShellAction action, Field[] fields, ProtoColumn output, ProtoColumn errors, System.Management.Automation.PowerShell shell, PSDataCollection<ErrorRecord> errorCollection, Unit unit)
        {
            // Holds the exception that ended the invocation, or null when the run ended without
            // one.
            Exception reason = shell.InvocationStateInfo.Reason;
            string message;
            if (action.CaptureOutput)
            {
                if (shell.HadErrors)
                {
                    if (reason != null)
                    {
                        // The message gets one string replacement, and line breaks become spaces,
                        // so it fits in a single cell.
                        message = reason.Message.Replace(fp.cja(-1604481129), fp.cja(-1604468786)).Replace('\n', ' ').Replace('\r', ' ');
                        // Adding an empty output cell beside each error keeps the output and
                        // errors columns at equal row counts.
                        output.AddNothing();
                        errors.Add(message);
                    }
                    else
                    {
                        output.AddNothing();
                        // When errors occurred but no reason was recorded, a fixed message is used
                        // instead.
                        errors.Add(fp.cja(-1604468778));
                    }
                }
                else if (reason is PSSnapInException)
                {
                    output.AddNothing();
                    // A snap-in failure is reported with a fixed message rather than the
                    // exception's own text.
                    errors.Add(fp.cja(-1604468754));
                }
                else if (reason != null)
                {
                    message = reason.Message;
                    output.AddNothing();
                    errors.Add(message);
                }
                // Fields come back in this order: output first, then errors.
                ProtoColumn[] columns = new ProtoColumn[2] { output, errors };
                Field[] result = new Field[columns.Length];
                for (int index = 0; index < result.Length; ++index)
                    result[index] = columns[index].ToField();
                return result;
            }
            // Without output capture, nothing is written to the columns and every failure surfaces
            // as an exception.
            if (shell.HadErrors)
            {
                if (reason != null)
                {
                    message = reason.Message.Replace(fp.cja(-1604481129), fp.cja(-1604468786)).Replace('\n', ' ').Replace('\r', ' ');
                    throw new Exception(message);
                }
                // With no reason, only the first error record is consulted, and later records are
                // ignored.
                if (errorCollection.Count != 0)
                {
                    Exception firstError = errorCollection[0].Exception;
                    if (firstError != null)
                    {
                        message = errorCollection[0].Exception.Message;
                        throw new Exception(message);
                    }
                }
                // This is reached when there are no error records, or when the first record
                // carries no exception.
                throw new Exception(fp.cja(-1604468778));
            }
            if (reason is PSSnapInException)
                throw new Exception(fp.cja(-1604468754));
            if (reason != null)
            {
                message = reason.Message;
                throw new Exception(message);
            }
            // A clean run without capture passes the incoming fields through unchanged.
            return fields;
        }

        [Serializable]
        internal sealed class AddOutputHandler : FSharpFunc<EventHandler<DataAddedEventArgs>, Unit>
        {
            public PSDataCollection<PSObject> outputCollection;

            [DebuggerNonUserCode]
            internal AddOutputHandler(PSDataCollection<PSObject> outputCollection)
            {
                this.outputCollection = outputCollection;
            }

            /// <summary>
            /// Subscribes the handler to the output collection. Returning null is how F# unit is
            /// represented.
            /// </summary>
            public override Unit Invoke(EventHandler<DataAddedEventArgs> handler)
            {
                outputCollection.DataAdded += handler;
                return null;
            }
        }

        [Serializable]
        internal sealed class RemoveOutputHandler : FSharpFunc<EventHandler<DataAddedEventArgs>, Unit>
        {
            public PSDataCollection<PSObject> outputCollection;

            [DebuggerNonUserCode]
            internal RemoveOutputHandler(PSDataCollection<PSObject> outputCollection)
            {
                this.outputCollection = outputCollection;
            }

            public override Unit Invoke(EventHandler<DataAddedEventArgs> handler)
            {
                // Removal only detaches a delegate equal to the one that was added, so callers
                // need the delegate built earlier.
                outputCollection.DataAdded -= handler;
                return null;
            }
        }

        [Serializable]
        internal sealed class ToOutputHandler : FSharpFunc<FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>>, EventHandler<DataAddedEventArgs>>
        {
            [DebuggerNonUserCode]
            internal ToOutputHandler()
            {
            }

            /// <summary>
            /// One shared instance suffices because the converter holds no state.
            /// </summary>
            internal static readonly ToOutputHandler Instance = new ToOutputHandler();

            public override EventHandler<DataAddedEventArgs> Invoke(FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>> callback)
            {
                // Wraps the curried F# callback in a new closure and returns its Handle method as
                // a .NET event delegate.
                return new OutputHandlerClosure(callback).Handle;
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class OutputHandlerClosure
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>> callback;

            public OutputHandlerClosure(FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>> callback)
            {
                this.callback = callback;
            }

            internal void Handle(object sender, DataAddedEventArgs e)
            {
                // InvokeFast applies both curried arguments in one call instead of building an
                // intermediate function.
                FSharpFunc<object, DataAddedEventArgs>.InvokeFast<Unit>(callback, sender, e);
            }
        }

        [Serializable]
        internal sealed class OnOutputAdded : FSharpFunc<DataAddedEventArgs, Unit>
        {
            public ProtoColumn output;
            public ProtoColumn errors;
            public PSDataCollection<PSObject> outputCollection;

            [DebuggerNonUserCode]
            internal OnOutputAdded(ProtoColumn output, ProtoColumn errors, PSDataCollection<PSObject> outputCollection)
            {
                this.output = output;
                this.errors = errors;
                this.outputCollection = outputCollection;
            }

            public override Unit Invoke(DataAddedEventArgs e)
            {
                // e.Index is the position of the newly added item, so the value is read back from
                // the collection itself.
                PSObject item = outputCollection[e.Index];
                if (item != null)
                    output.AddObject(item.BaseObject, false);
                else
                    output.AddNothing();
                // Every output row gets an empty error cell, which keeps both columns aligned row
                // for row.
                errors.AddNothing();
                return null;
            }
        }

        [Serializable]
        internal sealed class AddErrorHandler : FSharpFunc<EventHandler<DataAddedEventArgs>, Unit>
        {
            public PSDataCollection<ErrorRecord> errorCollection;

            [DebuggerNonUserCode]
            internal AddErrorHandler(PSDataCollection<ErrorRecord> errorCollection)
            {
                this.errorCollection = errorCollection;
            }

            public override Unit Invoke(EventHandler<DataAddedEventArgs> handler)
            {
                // Subscribes the handler to the error collection. It mirrors AddOutputHandler and
                // returns unit as null.
                errorCollection.DataAdded += handler;
                return null;
            }
        }

        [Serializable]
        internal sealed class RemoveErrorHandler : FSharpFunc<EventHandler<DataAddedEventArgs>, Unit>
        {
            public PSDataCollection<ErrorRecord> errorCollection;

            [DebuggerNonUserCode]
            internal RemoveErrorHandler(PSDataCollection<ErrorRecord> errorCollection)
            {
                this.errorCollection = errorCollection;
            }

            public override Unit Invoke(EventHandler<DataAddedEventArgs> handler)
            {
                // Detaches the handler from the error collection. This must be the same delegate
                // that was attached.
                errorCollection.DataAdded -= handler;
                return null;
            }
        }

        [Serializable]
        internal sealed class ToErrorHandler : FSharpFunc<FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>>, EventHandler<DataAddedEventArgs>>
        {
            [DebuggerNonUserCode]
            internal ToErrorHandler()
            {
            }

            /// <summary>
            /// Holds no state, so one instance is shared.
            /// </summary>
            internal static readonly ToErrorHandler Instance = new ToErrorHandler();

            public override EventHandler<DataAddedEventArgs> Invoke(FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>> callback)
            {
                // Builds a fresh closure on each call, so each returned delegate is a distinct
                // instance.
                return new ErrorHandlerClosure(callback).Handle;
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class ErrorHandlerClosure
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>> callback;

            public ErrorHandlerClosure(FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>> callback)
            {
                this.callback = callback;
            }

            internal void Handle(object sender, DataAddedEventArgs e)
            {
                // Forwards sender and event arguments to the curried callback in a single call.
                FSharpFunc<object, DataAddedEventArgs>.InvokeFast<Unit>(callback, sender, e);
            }
        }

        [Serializable]
        internal sealed class OnErrorAdded : FSharpFunc<DataAddedEventArgs, Unit>
        {
            public ProtoColumn output;
            public ProtoColumn errors;
            public PSDataCollection<ErrorRecord> errorCollection;

            [DebuggerNonUserCode]
            internal OnErrorAdded(ProtoColumn output, ProtoColumn errors, PSDataCollection<ErrorRecord> errorCollection)
            {
                this.output = output;
                this.errors = errors;
                this.errorCollection = errorCollection;
            }

            public override Unit Invoke(DataAddedEventArgs e)
            {
                // The error record is stored as its string form, and the output cell for that row
                // is left empty. For example, two error records followed by one output item yield
                // three rows, with errors in the first two and the value in the third.
                string message = errorCollection[e.Index].ToString();
                output.AddNothing();
                errors.Add(message);
                return null;
            }
        }
    }
}
