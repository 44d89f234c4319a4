/*
 * Turns spreadsheet-style cells into PowerShell objects and turns the result of a PowerShell run
 * into either result columns or a thrown exception. It also supplies F# function objects that
 * attach and detach handlers on the DataAdded events of output and error collections. The
 * appenders add exactly one entry to each of their two columns per event, so paired columns grow
 * row by row in step. The factories wrap a curried F# function in an EventHandler delegate. That
 * delegate is what the subscriber and unsubscriber classes add to and remove from the same
 * collection.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;
using PowerShellAction = Morph.CSContracts.Actions.PowerShellAction;

internal static partial class PowerShellInterop
{
  /// <summary>
  /// Chooses by tag. Booleans and text pass through as they are. A number becomes an int when
  /// Helper.DecimalToInt yields a value and otherwise stays a decimal. Any other tag becomes an
  /// empty string.
  /// </summary>
  internal static PSObject ConvertCellToPSObject(Cell ColObject)
  {
    switch (ColObject.Tag)
    {
      case Cell.Tags.Boolean:
        bool flag = ((Cell.Boolean) ColObject).Item;
        return new PSObject(flag);
      case Cell.Tags.Text:
        string str = ((Cell.Text) ColObject).Item;
        return new PSObject(str);
      case Cell.Tags.Number:
        Cell.Number number = (Cell.Number) ColObject;
        FSharpOption<int> fsharpOption = Morph.FSContracts.Helper.DecimalToInt(number.Item);
        // F# represents None as null, so a non-null option means the conversion succeeded.
        return fsharpOption != null ? new PSObject((object) fsharpOption.Value) : new PSObject(number.Item);
      default:
        return new PSObject(string.Empty);
    }
  }

  /// <summary>
  /// When CaptureOutput is set, a failure becomes one extra row (nothing in Col1, the message in
  /// Col2), and the two columns are returned instead of Fields. Otherwise a failure is thrown as an
  /// exception, and Fields comes back unchanged on success.
  /// </summary>
  internal static Field[] ProcessActionOutput(
    PowerShellAction SubjectCommand,
    Field[] Fields,
    ProtoColumn Col1,
    ProtoColumn Col2,
    System.Management.Automation.PowerShell RunStrip,
    PSDataCollection<ErrorRecord> OperationalErrors,
    Unit Param6)
  {
    // Reason is the exception that ended the invocation, or null; both branches below test it.
    Exception reason = RunStrip.InvocationStateInfo.Reason;
    if (SubjectCommand.CaptureOutput)
    {
      // HadErrors is checked first, so a PSSnapInException on a run that had errors is reported by
      // its message, not by the fixed "not recognized" text.
      if (RunStrip.HadErrors)
      {
        if (reason == null)
        {
          Col1.AddNothing();
          Col2.Add("<<Error, no details>>");
        }
        else
        {
          // Collapses doubled newlines, then turns the remaining line breaks into spaces so the
          // message fits one cell. For example, "a\n\nb\r\n" becomes "a\nb\r\n" and then "a b  ".
          string str = reason.Message.Replace("\n\n", "\n").Replace('\n', ' ').Replace('\r', ' ');
          Col1.AddNothing();
          Col2.Add(str);
        }
      }
      else if (reason is PSSnapInException)
      {
        Col1.AddNothing();
        Col2.Add("<<Cmdlet(s) not recognized>>");
      }
      else if (!(reason == null))
      {
        string str = reason.Message;
        Col1.AddNothing();
        Col2.Add(str);
      }
      // When nothing failed, no row is added here, and the columns hold only the rows they had
      // before this call.
      Field field1 = Col1.ToField();
      Field field2 = Col2.ToField();
      return new Field[2]
      {
        field1,
        field2
      };
    }
    if (RunStrip.HadErrors)
    {
      if (reason == null)
      {
        // With no reason, the first error record's exception message is used. An empty collection
        // or a null exception falls through to the generic text.
        if (OperationalErrors.Count != 0)
        {
          Exception exception = OperationalErrors[0].Exception;
          if (!(exception == null))
            throw new Exception(OperationalErrors[0].Exception.Message);
        }
        throw new Exception("<<Error, no details>>");
      }
      string str = reason.Message.Replace("\n\n", "\n").Replace('\n', ' ').Replace('\r', ' ');
      throw new Exception(str);
    }
    if (reason is PSSnapInException)
      throw new Exception("<<Cmdlet(s) not recognized>>");
    if (!(reason == null))
    {
      string message = reason.Message;
      throw new Exception(message);
    }
    return Fields;
  }

  /// <summary>
  /// Handles DataAdded on the output collection. It reads the object at the event's index and
  /// stores its BaseObject, or nothing if the slot is null. It then adds nothing to markerColumn,
  /// so both columns gain one row.
  /// </summary>
  [Serializable]
  internal sealed class ObjectRowAppender : FSharpFunc<DataAddedEventArgs, Unit>
  {
    public ProtoColumn valueColumn;
    public ProtoColumn markerColumn;
    public PSDataCollection<PSObject> source;

    internal ObjectRowAppender(ProtoColumn valueColumn, ProtoColumn markerColumn, PSDataCollection<PSObject> source)
    {
      this.valueColumn = valueColumn;
      this.markerColumn = markerColumn;
      this.source = source;
    }

    public override Unit Invoke(DataAddedEventArgs v)
    {
      PSObject obj = this.source[v.Index];
      if (obj == null)
      {
        this.valueColumn.AddNothing();
      }
      else
      {
        this.valueColumn.AddObject(obj.BaseObject, false);
      }
      this.markerColumn.AddNothing();
      // F# represents unit as null, so returning null ends the function normally.
      return null;
    }
  }

  /// <summary>
  /// Detaches a handler from the output collection. Removing works only with the same delegate
  /// instance that was added.
  /// </summary>
  [Serializable]
  internal sealed class DataAddedUnsubscriber : FSharpFunc<EventHandler<DataAddedEventArgs>, Unit>
  {
    public PSDataCollection<PSObject> collection;

    internal DataAddedUnsubscriber(PSDataCollection<PSObject> collection)
    {
      this.collection = collection;
    }

    public override Unit Invoke(EventHandler<DataAddedEventArgs> v)
    {
      this.collection.DataAdded -= v;
      return null;
    }
  }

  /// <summary>
  /// Adapts a curried F# function (sender, then event args) to the EventHandler signature;
  /// InvokeFast applies both arguments in one call.
  /// </summary>
  [Serializable]
  internal sealed class HandlerInvoker
  {
    public FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>> handlerFunc;

    public HandlerInvoker(FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>> handlerFunc)
    {
      this.handlerFunc = handlerFunc;
    }

    internal void InvokeHandler(object sender, DataAddedEventArgs e)
    {
      FSharpFunc<object, DataAddedEventArgs>.InvokeFast<Unit>(this.handlerFunc, sender, e);
    }
  }

  /// <summary>
  /// Attaches a handler to the output collection's DataAdded event.
  /// </summary>
  [Serializable]
  internal sealed class DataAddedSubscriber : FSharpFunc<EventHandler<DataAddedEventArgs>, Unit>
  {
    public PSDataCollection<PSObject> collection;

    internal DataAddedSubscriber(PSDataCollection<PSObject> collection)
    {
      this.collection = collection;
    }

    public override Unit Invoke(EventHandler<DataAddedEventArgs> v)
    {
      this.collection.DataAdded += v;
      return null;
    }
  }

  /// <summary>
  /// Each call creates a new delegate, so the caller must keep the returned instance in order to
  /// unsubscribe it later.
  /// </summary>
  [Serializable]
  internal sealed class HandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>>, EventHandler<DataAddedEventArgs>>
  {
    internal static readonly HandlerFactory Instance = new HandlerFactory();

    internal HandlerFactory()
    {
    }

    public override EventHandler<DataAddedEventArgs> Invoke(FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>> v)
    {
      return new EventHandler<DataAddedEventArgs>(new HandlerInvoker(v).InvokeHandler);
    }
  }

  /// <summary>
  /// Like HandlerFactory, but binds the delegate to HandlerFuncHolder.InvokeHandler instead of
  /// HandlerInvoker.
  /// </summary>
  [Serializable]
  internal sealed class ErrorHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>>, EventHandler<DataAddedEventArgs>>
  {
    internal static readonly ErrorHandlerFactory Instance = new ErrorHandlerFactory();

    internal ErrorHandlerFactory()
    {
    }

    public override EventHandler<DataAddedEventArgs> Invoke(FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>> v)
    {
      return new EventHandler<DataAddedEventArgs>(new HandlerFuncHolder(v).InvokeHandler);
    }
  }

  /// <summary>
  /// For each added error record, adds nothing to markerColumn and the record's ToString text to
  /// textColumn. This keeps the marker column first and the message second, the same order
  /// ProcessActionOutput uses for Col1 and Col2.
  /// </summary>
  [Serializable]
  internal sealed class ErrorRecordAppender : FSharpFunc<DataAddedEventArgs, Unit>
  {
    public ProtoColumn markerColumn;
    public ProtoColumn textColumn;
    public PSDataCollection<ErrorRecord> errorRecords;

    internal ErrorRecordAppender(ProtoColumn markerColumn, ProtoColumn textColumn, PSDataCollection<ErrorRecord> errorRecords)
    {
      this.markerColumn = markerColumn;
      this.textColumn = textColumn;
      this.errorRecords = errorRecords;
    }

    public override Unit Invoke(DataAddedEventArgs v)
    {
      string obj = this.errorRecords[v.Index].ToString();
      this.markerColumn.AddNothing();
      this.textColumn.Add(obj);
      return null;
    }
  }

  [Serializable]
  internal sealed partial class HandlerFuncHolder
  {
    /// <summary>
    /// The curried handler function that the delegate built by ErrorHandlerFactory forwards to.
    /// </summary>
    public FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>> handlerFunc;

    public HandlerFuncHolder(FSharpFunc<object, FSharpFunc<DataAddedEventArgs, Unit>> handlerFunc)
    {
      this.handlerFunc = handlerFunc;
    }
  }

  /// <summary>
  /// Attaches a handler to the error collection's DataAdded event.
  /// </summary>
  [Serializable]
  internal sealed class ErrorDataAddedSubscriber : FSharpFunc<EventHandler<DataAddedEventArgs>, Unit>
  {
    public PSDataCollection<ErrorRecord> errorRecords;

    internal ErrorDataAddedSubscriber(PSDataCollection<ErrorRecord> errorRecords)
    {
      this.errorRecords = errorRecords;
    }

    public override Unit Invoke(EventHandler<DataAddedEventArgs> v)
    {
      this.errorRecords.DataAdded += v;
      return null;
    }
  }

  /// <summary>
  /// Detaches a handler from the error collection. It must get the delegate instance that
  /// ErrorDataAddedSubscriber attached.
  /// </summary>
  [Serializable]
  internal sealed class ErrorDataAddedUnsubscriber : FSharpFunc<EventHandler<DataAddedEventArgs>, Unit>
  {
    public PSDataCollection<ErrorRecord> errorRecords;

    internal ErrorDataAddedUnsubscriber(PSDataCollection<ErrorRecord> errorRecords)
    {
      this.errorRecords = errorRecords;
    }

    public override Unit Invoke(EventHandler<DataAddedEventArgs> v)
    {
      this.errorRecords.DataAdded -= v;
      return null;
    }
  }
}
