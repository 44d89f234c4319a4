/*
 * Builds HTML table rows for error reports and wraps drive and task operations as F# function
 * values that C# code can hold and pass around. Most classes wrap a curried F# function and take
 * one argument per Invoke, returning the next wrapper until a plain string -> string forwarder
 * produces the result. MorphErrorRowWriter is the main path. It gets a MorphError, appends the
 * error row and an optional "Details:" row to a StringBuilder, then maps each inner message
 * through TableRowRenderer and passes the resulting row text to its render function. A
 * StringBuilderAppender can act as that render function when it is given a StringBuilder.
 */
using System;
using System.Diagnostics;
using System.IO.Abstractions;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.DbAccess.ConfigurationsDb;
using Morph.Server.FSLogic.DriveMapping;
using Morph.Server.FSLogic.Models;

namespace Reporting
{
  /// <summary>
  /// Holds function objects that format HTML table rows. Most of them forward a partially applied
  /// function, so a call with several arguments passes through a chain of these wrappers, one
  /// argument at a time.
  /// </summary>
  internal static class HtmlReportFormatters
  {
    [Serializable]
    internal sealed class StringFuncForwarder : FSharpFunc<string, string>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> WrappedFunc;
      [DebuggerNonUserCode]
      internal StringFuncForwarder(FSharpFunc<string, string> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      /// <summary>
      /// Adds no behaviour of its own: the argument goes straight to WrappedFunc, and the result is
      /// returned as is, including null.
      /// </summary>
      public override string Invoke(string arg)
      {
        return WrappedFunc.Invoke(arg);
      }
    }

    [Serializable]
    internal sealed class StringFuncFactory : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> WrappedFunc;
      [DebuggerNonUserCode]
      internal StringFuncFactory(FSharpFunc<string, FSharpFunc<string, string>> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      /// <summary>
      /// Applies only the first string here. The second string reaches WrappedFunc's result only
      /// when the returned StringFuncForwarder is invoked.
      /// </summary>
      public override FSharpFunc<string, string> Invoke(string arg)
      {
        var clo = WrappedFunc.Invoke(arg);
        return new StringFuncForwarder(clo);
      }
    }

    /// <summary>
    /// Turns a StringBuilder into a string -&gt; unit function, so code that expects a render
    /// callback can write straight into a builder in call order.
    /// </summary>
    [Serializable]
    internal sealed class StringBuilderAppender : FSharpFunc<string, Unit>
    {
      /// <summary>
      /// Shared with whoever created the appender. Text accumulates there across calls and is never
      /// cleared by this class.
      /// </summary>
      public StringBuilder Builder;
      [DebuggerNonUserCode]
      internal StringBuilderAppender(StringBuilder builder)
      {
        this.Builder = builder;
      }

      public override Unit Invoke(string text)
      {
        Builder.Append(text);
        // F# represents the unit value as null at runtime, so null is the normal unit result here
        // and not a failure.
        return null;
      }
    }

    [Serializable]
    internal sealed class ConcatStringForwarder : FSharpFunc<string, string>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> WrappedFunc;
      [DebuggerNonUserCode]
      internal ConcatStringForwarder(FSharpFunc<string, string> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override string Invoke(string arg)
      {
        return WrappedFunc.Invoke(arg);
      }
    }

    /// <summary>
    /// End of the longest argument chain: it applies the int and returns a ConcatStringForwarder
    /// that waits for the final string.
    /// </summary>
    [Serializable]
    internal sealed class IntFuncFactory : FSharpFunc<int, FSharpFunc<string, string>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpFunc<string, string>> WrappedFunc;
      [DebuggerNonUserCode]
      internal IntFuncFactory(FSharpFunc<int, FSharpFunc<string, string>> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override FSharpFunc<string, string> Invoke(int arg)
      {
        var clo = WrappedFunc.Invoke(arg);
        return new ConcatStringForwarder(clo);
      }
    }

    /// <summary>
    /// Applies one string and returns an IntFuncFactory, which expects the int next.
    /// </summary>
    [Serializable]
    internal sealed class StringIntFuncFactory : FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>> WrappedFunc;
      [DebuggerNonUserCode]
      internal StringIntFuncFactory(FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override FSharpFunc<int, FSharpFunc<string, string>> Invoke(string arg)
      {
        var clo = WrappedFunc.Invoke(arg);
        return new IntFuncFactory(clo);
      }
    }

    /// <summary>
    /// Applies one string and returns a StringIntFuncFactory, which leaves a string, an int and a
    /// string still to apply.
    /// </summary>
    [Serializable]
    internal sealed class StringStringIntFuncFactory : FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>> WrappedFunc;
      [DebuggerNonUserCode]
      internal StringStringIntFuncFactory(FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>> Invoke(string arg)
      {
        var clo = WrappedFunc.Invoke(arg);
        return new StringIntFuncFactory(clo);
      }
    }

    /// <summary>
    /// Applies one string and returns a StringStringIntFuncFactory, one level closer to the int
    /// argument.
    /// </summary>
    [Serializable]
    internal sealed class StringStringStringIntFuncFactory : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>> WrappedFunc;
      [DebuggerNonUserCode]
      internal StringStringStringIntFuncFactory(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>> Invoke(string arg)
      {
        var clo = WrappedFunc.Invoke(arg);
        return new StringStringIntFuncFactory(clo);
      }
    }

    /// <summary>
    /// Applies one string and returns a StringStringStringIntFuncFactory, with three strings, an
    /// int and a final string still to come.
    /// </summary>
    [Serializable]
    internal sealed class FiveArgFuncFactory : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>> WrappedFunc;
      [DebuggerNonUserCode]
      internal FiveArgFuncFactory(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>> Invoke(string arg)
      {
        var clo = WrappedFunc.Invoke(arg);
        return new StringStringStringIntFuncFactory(clo);
      }
    }

    /// <summary>
    /// Head of the chain: five strings, then an int, then a final string give the string result.
    /// Each Invoke applies one argument and returns the next wrapper: SixArgFuncFactory,
    /// FiveArgFuncFactory, StringStringStringIntFuncFactory, StringStringIntFuncFactory,
    /// StringIntFuncFactory, IntFuncFactory, ConcatStringForwarder.
    /// </summary>
    [Serializable]
    internal sealed class SixArgFuncFactory : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>>> WrappedFunc;
      [DebuggerNonUserCode]
      internal SixArgFuncFactory(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>>> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<int, FSharpFunc<string, string>>>>>> Invoke(string arg)
      {
        var clo = WrappedFunc.Invoke(arg);
        return new FiveArgFuncFactory(clo);
      }
    }

    [Serializable]
    internal sealed class StringPairForwarder : FSharpFunc<string, string>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> WrappedFunc;
      [DebuggerNonUserCode]
      internal StringPairForwarder(FSharpFunc<string, string> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override string Invoke(string arg)
      {
        return WrappedFunc.Invoke(arg);
      }
    }

    /// <summary>
    /// The two-string wrapper that MorphErrorRowWriter uses to fill the bold message cell and the
    /// description cell of an error row.
    /// </summary>
    [Serializable]
    internal sealed class StringPairFactory : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> WrappedFunc;
      [DebuggerNonUserCode]
      internal StringPairFactory(FSharpFunc<string, FSharpFunc<string, string>> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override FSharpFunc<string, string> Invoke(string arg)
      {
        var clo = WrappedFunc.Invoke(arg);
        return new StringPairForwarder(clo);
      }
    }

    [Serializable]
    internal sealed class TrimStringForwarder : FSharpFunc<string, string>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> WrappedFunc;
      [DebuggerNonUserCode]
      internal TrimStringForwarder(FSharpFunc<string, string> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override string Invoke(string arg)
      {
        return WrappedFunc.Invoke(arg);
      }
    }

    /// <summary>
    /// The two-string wrapper that TableRowRenderer uses. It forwards each argument unchanged, and
    /// no string is altered here.
    /// </summary>
    [Serializable]
    internal sealed class TrimStringFactory : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> WrappedFunc;
      [DebuggerNonUserCode]
      internal TrimStringFactory(FSharpFunc<string, FSharpFunc<string, string>> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override FSharpFunc<string, string> Invoke(string arg)
      {
        var clo = WrappedFunc.Invoke(arg);
        return new TrimStringForwarder(clo);
      }
    }

    /// <summary>
    /// Renders one detail row. The location is fixed at construction, so one instance can be mapped
    /// over every inner message of the same error.
    /// </summary>
    [Serializable]
    internal sealed class TableRowRenderer : FSharpFunc<string, string>
    {
      /// <summary>
      /// Receives the description text chosen by MorphErrorRowWriter, which is an empty string when
      /// the error has no location.
      /// </summary>
      public string location;
      [DebuggerNonUserCode]
      internal TableRowRenderer(string location)
      {
        this.location = location;
      }

      public override string Invoke(string innerMessage)
      {
        // The format has two %s slots, left cell then right cell. Tuple<string, string> records
        // the types of the two arguments it expects.
        var format_ = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("<tr>\n\r\n                                        <td>%s</td>\n\r\n                                        <td>%s</td>\n\r\n                                        </tr>\n"));
        // The inner message fills the left cell and the location fills the right cell. For
        // example, innerMessage "disk full" with location "Task A" gives a tr element whose cells
        // hold "disk full" and "Task A", keeping the format's line breaks and indentation.
        return FSharpFunc<string, string>.InvokeFast(new TrimStringFactory(format_), innerMessage, location);
      }
    }

    /// <summary>
    /// Writes one MorphError as table rows. Its own row and the "Details:" row go straight into
    /// Builder, while the detail rows go only through render. Detail rows follow the "Details:" row
    /// in Builder only if render writes into that same builder.
    /// </summary>
    [Serializable]
    internal sealed class MorphErrorRowWriter : FSharpFunc<MorphError, Unit>
    {
      public StringBuilder Builder;
      /// <summary>
      /// Receives each finished detail row string. Where that text ends up depends entirely on the
      /// function supplied at construction.
      /// </summary>
      public FSharpFunc<string, Unit> render;
      [DebuggerNonUserCode]
      internal MorphErrorRowWriter(StringBuilder builder, FSharpFunc<string, Unit> render)
      {
        this.Builder = builder;
        this.render = render;
      }

      public override Unit Invoke(MorphError e)
      {
        string text;
        // A missing location gives an empty description cell rather than failing. The same empty text
        // is then used in every detail row.
        if (ReferenceEquals(e.location, null))
          text = string.Empty;
        else
          text = e.location.Description;
        // The chosen description is reused twice: for the main row's second cell and, through
        // TableRowRenderer, for the right cell of every detail row.
        var text_ = text;
        // The first %s takes e.message in bold, and the second takes the description.
        var format_ = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("<tr>\n\r\n                            <td><b>%s</b></td>\n\r\n                            <td>%s</td>\n\r\n                            </tr>\n"));
        // StringPairFactory is not an optimized two-argument closure, so InvokeFast calls its
        // Invoke with e.message and then invokes the returned forwarder with text_. For example,
        // message "Load failed" with no location gives a bold "Load failed" cell next to an empty
        // cell.
        var row = FSharpFunc<string, string>.InvokeFast(new StringPairFactory(format_), e.message, text_);
        Builder.Append(row);
        var strings = e.innerMessages;
        // A null or empty innerMessages writes no "Details:" row and no detail rows, so an error without
        // details takes exactly one table row.
        if (strings != null && strings.Length != 0)
        {
          // This format has no % slots, so it yields the row text directly, with both cells fixed.
          var format = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Unit>("<tr>\n\r\n                                <td>Details:</td>\n\r\n                                <td></td>\n\r\n                                </tr>\n"));
          var detailsRow = format;
          Builder.Append(detailsRow);
          // One renderer carries text_, so every detail row of this error repeats the same
          // description in its right cell.
          var fun = new TableRowRenderer(text_);
          // Map is lazy; Iterate is what produces the rows and hands each one to render in the
          // same order as innerMessages. Detail rows reach the output only through render, not through
          // Builder directly.
          SeqModule.Iterate(render, SeqModule.Map(fun, strings));
        }
        return null;
      }
    }

    /// <summary>
    /// Forwards its argument unchanged to WrappedFunc. Nothing in this class or in
    /// EscapeStringFactory alters the string.
    /// </summary>
    [Serializable]
    internal sealed class EscapeStringForwarder : FSharpFunc<string, string>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> WrappedFunc;
      [DebuggerNonUserCode]
      internal EscapeStringForwarder(FSharpFunc<string, string> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override string Invoke(string arg)
      {
        return WrappedFunc.Invoke(arg);
      }
    }

    /// <summary>
    /// Applies the first string and wraps the partial result in an EscapeStringForwarder, which
    /// takes the second string.
    /// </summary>
    [Serializable]
    internal sealed class EscapeStringFactory : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> WrappedFunc;
      [DebuggerNonUserCode]
      internal EscapeStringFactory(FSharpFunc<string, FSharpFunc<string, string>> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override FSharpFunc<string, string> Invoke(string arg)
      {
        var clo = WrappedFunc.Invoke(arg);
        return new EscapeStringForwarder(clo);
      }
    }
  }

  /// <summary>
  /// Holds function objects used around drive mapping: a chain that takes a char and then a string,
  /// a two-string chain, a bound normalizeDriveLetter call, and selectors over DriveInfoBase.
  /// </summary>
  internal static class DriveFunctions
  {
    [Serializable]
    internal sealed class TrimStringForwarder : FSharpFunc<string, string>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> WrappedFunc;
      [DebuggerNonUserCode]
      internal TrimStringForwarder(FSharpFunc<string, string> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override string Invoke(string arg)
      {
        return WrappedFunc.Invoke(arg);
      }
    }

    [Serializable]
    internal sealed class DriveLetterFactory : FSharpFunc<char, FSharpFunc<string, string>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<char, FSharpFunc<string, string>> WrappedFunc;
      [DebuggerNonUserCode]
      internal DriveLetterFactory(FSharpFunc<char, FSharpFunc<string, string>> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      /// <summary>
      /// Applies the char argument first and returns a forwarder for the string that follows, so
      /// the full call is char, then string, then the string result.
      /// </summary>
      public override FSharpFunc<string, string> Invoke(char arg)
      {
        var clo = WrappedFunc.Invoke(arg);
        return new TrimStringForwarder(clo);
      }
    }

    [Serializable]
    internal sealed class StringForwarder : FSharpFunc<string, string>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> WrappedFunc;
      [DebuggerNonUserCode]
      internal StringForwarder(FSharpFunc<string, string> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override string Invoke(string arg)
      {
        return WrappedFunc.Invoke(arg);
      }
    }

    /// <summary>
    /// Same pattern as in HtmlReportFormatters: the first string is applied here, and the returned
    /// StringForwarder takes the second.
    /// </summary>
    [Serializable]
    internal sealed class StringPairFactory : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> WrappedFunc;
      [DebuggerNonUserCode]
      internal StringPairFactory(FSharpFunc<string, FSharpFunc<string, string>> wrappedFunc)
      {
        this.WrappedFunc = wrappedFunc;
      }

      public override FSharpFunc<string, string> Invoke(string arg)
      {
        var clo = WrappedFunc.Invoke(arg);
        return new StringForwarder(clo);
      }
    }

    /// <summary>
    /// Binds NetworkDriveMapperProvider.normalizeDriveLetter into a function value, so it can be
    /// passed where an F# string -&gt; string function is expected.
    /// </summary>
    [Serializable]
    internal sealed class DriveLetterNormalizer : FSharpFunc<string, string>
    {
      /// <summary>
      /// There is no constructor, so this must be assigned after creation and before the first
      /// Invoke, which reads it on every call.
      /// </summary>
      public NetworkDriveMapperProvider @this;

      public override string Invoke(string x)
      {
        return this.@this.normalizeDriveLetter(x);
      }
    }

    [Serializable]
    internal sealed class DriveNameSelector : FSharpFunc<DriveInfoBase, string>
    {
      [DebuggerNonUserCode]
      internal DriveNameSelector()
      {
      }

      /// <summary>
      /// Returns the Name reported by the drive abstraction unchanged. Fitting it to any other
      /// drive-name form is left to the caller.
      /// </summary>
      public override string Invoke(DriveInfoBase x)
      {
        return x.Name;
      }
    }

    [Serializable]
    internal sealed class DriveReadySelector : FSharpFunc<DriveInfoBase, bool>
    {
      [DebuggerNonUserCode]
      internal DriveReadySelector()
      {
      }

      /// <summary>
      /// Holds no state and reads IsReady on each call, so used as a filter it reflects each
      /// drive's readiness at the moment it is evaluated.
      /// </summary>
      public override bool Invoke(DriveInfoBase x)
      {
        return x.IsReady;
      }
    }
  }

  /// <summary>
  /// Holds continuation steps for task code built on Ply, each returning a finished unit Ply once
  /// its work is done.
  /// </summary>
  internal static class AsyncTasks
  {
    [Serializable]
    internal sealed class TaskAwaitContinuation : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
      [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
      public TaskAwaiter<Unit> Awaiter;
      [DebuggerNonUserCode]
      internal TaskAwaitContinuation(TaskAwaiter<Unit> awaiter)
      {
        this.Awaiter = awaiter;
      }

      /// <summary>
      /// Resumes once the awaited task is done: its failure is rethrown, its unit result ends the step.
      /// </summary>
      public override Ply.Ply<Unit> Invoke(Unit unitVar)
      {
        Awaiter.GetResult();
        return new Ply.Ply<Unit>(null);
      }
    }

    [Serializable]
    internal sealed class TaskScopeContinuation : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
      /// <summary>
      /// Like DriveLetterNormalizer, this has no constructor and must be assigned before Invoke. If
      /// Commit throws, the exception leaves Invoke and no Ply is returned.
      /// </summary>
      public ConfigurationsDbScope @this;

      /// <summary>
      /// The step of the scope's task: its pending changes are saved (Commit).
      /// </summary>
      public override Ply.Ply<Unit> Invoke(Unit unitVar)
      {
        this.@this.Commit();
        return new Ply.Ply<Unit>(null);
      }
    }
  }
}
