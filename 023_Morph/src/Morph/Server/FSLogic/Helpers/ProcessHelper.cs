using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FSharp.Control.Tasks;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.Operators;

namespace Morph.Server.FSLogic.Helpers
{
  /// <summary>
  /// Defines a set of functions to facilitate working with processes
  /// </summary>
  public static class ProcessHelper
  {

    /// <summary>
    /// Executes a process while hiding the window and capturing all Standard Output and Errors
    /// </summary>
    /// <param name="cmd">The command to execute (it can be an exe or a shell/batch file)</param>
    /// <param name="arguments">The arguments to send to the executable</param>
    /// <param name="workingDir">The directory where the application will be executed. If set to null, the current directory will be used.</param>
    /// <param name="maxExecution">The maximum amount of time to wait for the process to finish. If set to null, 30 seconds will be the default value</param>
    /// <param name="cancellationToken">A communication channel used to indicate to <i>Morph</i> that a task or a set of tasks should be aborted</param>
    /// <returns>The result of the process' execution</returns>
    /// <exception cref="OperationCanceledException">One or several operations have been cancelled by the outside world</exception>
    /// <exception cref="Exception">Thrown if anything went wrong</exception>
    public static Task<ProcessExecutionResult> ExecuteProcessHiddenAsync
      ( string cmd
      , [OptionalArgument] FSharpOption<string> arguments
      , [OptionalArgument] FSharpOption<string> workingDir
      , [OptionalArgument] FSharpOption<TimeSpan> maxExecution
      , [OptionalArgument] FSharpOption<CancellationToken> cancellationToken
      )
    {
      if (cmd == null)
        throw new ArgumentNullException( nameof(cmd) );

      var maxExec = DefaultArg( maxExecution, TimeSpan.FromSeconds( 30 ) );
      var token = DefaultArg( cancellationToken, CancellationToken.None );
      var args = DefaultArg( arguments, String.Empty );
      // Redirection needs UseShellExecute off. Both streams are decoded with the current culture's
      // OEM code page, which console programs use.
      var procInfo = new ProcessStartInfo
                       { FileName = cmd
                       , Arguments = args
                       , RedirectStandardOutput = true
                       , CreateNoWindow = true
                       , RedirectStandardError = true
                       , StandardOutputEncoding = Encoding
                                                  .GetEncoding( CultureInfo.CurrentCulture.TextInfo
                                                                           .OEMCodePage )
                       , StandardErrorEncoding = Encoding
                                                 .GetEncoding( CultureInfo.CurrentCulture.TextInfo
                                                                          .OEMCodePage )
                       , UseShellExecute = false
                       };
      // A blank or whitespace-only directory keeps the current directory.
      if ( workingDir is { } wd )
        if ( !String.IsNullOrWhiteSpace( wd.Value ) )
          procInfo.WorkingDirectory = wd.Value;
      // Output and error lines share one list in the order they arrive, so the two streams are
      // interleaved.
      var outputCache = new LinkedList< String >();
      void outputHandler( Object _, DataReceivedEventArgs d ) { lock ( outputCache ) outputCache.AddLast( d.Data ); }
      void errHandler( Object _, DataReceivedEventArgs d ) { lock ( outputCache ) outputCache.AddLast( d.Data ); }

      // Cancels before any work is queued. The pool thread checks again in case cancellation comes
      // while the task waits to start.
      token.ThrowIfCancellationRequested();
      return Task.Run( () =>
                             {
                               try
                               {
                                 token.ThrowIfCancellationRequested();
                                 using ( var proc =
                                         Process.Start( procInfo ) )
                                 {
                                   // Process.Start can return null instead of throwing.
                                   if ( proc is null )
                                     throw new
                                       Exception
                                         ( $"Could not create a process and execute '{cmd}'" );

                                   // Handlers are attached before reading begins so that no early
                                   // line is missed.
                                   proc.OutputDataReceived += outputHandler;
                                   proc.ErrorDataReceived += errHandler;
                                   proc.BeginOutputReadLine();
                                   proc.BeginErrorReadLine();
                                   // The timeout is cut to whole milliseconds, e.g. 30 s gives
                                   // 30000.
                                   if ( proc.WaitForExit( (Int32)maxExec.TotalMilliseconds ) )
                                   {
                                     // Waits for the asynchronous readers to reach the end of
                                     // both streams.
                                     proc.WaitForExit();
                                     return new
                                       ProcessExecutionResult( proc.ExitCode
                                                             , outputCache
                                                             , proc.StartTime
                                                             , proc.ExitTime
                                                             );
                                   }
                                   // Kills the whole process tree, so children started by a script
                                   // stop with it. Its exit code is then whatever the killed
                                   // process reports.
                                   proc.Kill( true );
                                   // Waits for the killed process to end so that ExitCode and
                                   // ExitTime can be read.
                                   proc.WaitForExit();
                                   return new
                                     ProcessExecutionResult( proc.ExitCode
                                                           , outputCache
                                                           , proc.StartTime
                                                           , proc.ExitTime
                                                           );
                                 }
                               }
                               finally
                               {
                                 // If cancellation was requested by the time the work ends, this
                                 // throws even after a result was built, so the caller sees
                                 // cancellation instead of that result.
                                 token.ThrowIfCancellationRequested();
                               }
                             }
                           );
    }

  }
}
