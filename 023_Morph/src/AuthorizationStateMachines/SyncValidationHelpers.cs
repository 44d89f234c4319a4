/*
 * Gathers helpers for syncing with the gateway: a logger that prefixes each message and stamps it
 * with a stopwatch's elapsed time, a mapper from parameter-error DTOs to validation errors, and a
 * lazy sequence that flattens a ValidationException into validation errors. The sequence yields
 * one mapped error per ParametersState entry first, then one per ModelState entry, and skips a
 * dictionary that is null. A mapper's ArgumentException on a null name or field propagates out of
 * the enumeration.
 */
#pragma warning disable 1591

namespace AuthorizationStateMachines
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Core.CompilerServices;
  using Morph.Server.FSLogic.Models.WebTasks;
  using Morph.Server.FSLogic.WebHooks.Executors;
  using Morph.WebHook.ApiModels;
  using Morph.WebHook.ApiModels.Exceptions;

  internal static class SyncValidationHelpers
  {
    /// <summary>
    /// Every line goes to the owner's eventPipe at debug level, stamped with sw's elapsed time in
    /// "g" format; for preamble "Sync", msg "done" and 1.5 seconds elapsed the line is "Sync: done.
    /// Elapsed: 0:00:01.5".
    /// </summary>
    [Serializable]
    internal sealed class StopwatchInteractionLogger : IInteractionLogger
    {
      public SyncClientBase @this;
      public string preamble;
      public Stopwatch sw;

      void IInteractionLogger.Success(string msg)
      {
        this.@this.eventPipe.LogDebug($"{this.preamble}: {msg}. Elapsed: {this.sw.Elapsed.ToString("g")}");
      }

      void IInteractionLogger.Message(string msg)
      {
        this.@this.eventPipe.LogDebug($"{this.preamble}: {msg}. Elapsed: {this.sw.Elapsed.ToString("g")}");
      }

      void IInteractionLogger.Fail(Exception ex)
      {
        // Failures are logged with the exception attached, and its Message takes the place of msg.
        this.@this.eventPipe.LogException(ex, $"{this.preamble}: {ex.Message}. Elapsed: {this.sw.Elapsed.ToString("g")}");
      }

      void IDisposable.Dispose()
      {
        // Stopping first makes the Finished line report the final total; a second Dispose would
        // log Finished again.
        this.sw.Stop();
        this.@this.eventPipe.LogDebug($"{this.preamble}: Finished. Elapsed: {this.sw.Elapsed.ToString("g")}");
      }
    }

    [Serializable]
    internal sealed class ParameterErrorMapper : FSharpFunc<ParameterErrorDto, GatewaySyncValidationErrorBase>
    {
      internal static readonly ParameterErrorMapper Instance = new ParameterErrorMapper();

      [DebuggerNonUserCode]
      internal ParameterErrorMapper()
      {
      }

      public override GatewaySyncValidationErrorBase Invoke(ParameterErrorDto dto)
      {
        // A null ParameterName is rejected with ArgumentException, which surfaces from whichever
        // enumeration calls this mapper.
        if (dto.ParameterName == null)
        {
          throw new ArgumentException("mapParameterError: ParameterName is empty string", nameof (dto));
        }
        return new GatewayWebTaskParameterValidationError(dto.ErrorMessages.ToArray(), dto.ParameterName);
      }
    }

    /// <summary>
    /// programCounter holds the resume point: 0 not started, 1 or 2 while a ParametersState
    /// enumerator is open, 3 or 4 while a ModelState enumerator is open, and 5 finished.
    /// </summary>
    [Serializable]
    internal sealed class ValidationErrorSequence : GeneratedSequenceBase<GatewaySyncValidationErrorBase>
    {
      public FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase> validationErrorMapper;
      public FSharpFunc<ParameterErrorDto, GatewaySyncValidationErrorBase> mapParameterError;
      public ValidationException validationException;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<KeyValuePair<string, ParameterErrorDto>> parametersEnumerator;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<KeyValuePair<string, ValidationErrorDto>> modelStateEnumerator;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int programCounter;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public GatewaySyncValidationErrorBase current;

      public ValidationErrorSequence(FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase> validationErrorMapper, FSharpFunc<ParameterErrorDto, GatewaySyncValidationErrorBase> mapParameterError, ValidationException validationException, IEnumerator<KeyValuePair<string, ParameterErrorDto>> parametersEnumerator, IEnumerator<KeyValuePair<string, ValidationErrorDto>> modelStateEnumerator, int programCounter, GatewaySyncValidationErrorBase current)
      {
        this.validationErrorMapper = validationErrorMapper;
        this.mapParameterError = mapParameterError;
        this.validationException = validationException;
        this.parametersEnumerator = parametersEnumerator;
        this.modelStateEnumerator = modelStateEnumerator;
        this.programCounter = programCounter;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<GatewaySyncValidationErrorBase> next)
      {
        // Each call resumes from the saved state, puts at most one error in current and returns 1,
        // or returns 0 once both dictionaries are exhausted.
        int step = this.programCounter;
        if (step == 5)
        {
          this.current = null;
          return 0;
        }
        // A null ParametersState leaves step at 0, so control drops straight to the ModelState
        // branch below.
        if (step == 0 && this.validationException.ParametersState != null)
        {
          this.parametersEnumerator = this.validationException.ParametersState.GetEnumerator();
          this.programCounter = 1;
          step = 2;
        }
        if (step == 2)
        {
          if (this.parametersEnumerator.MoveNext())
          {
            KeyValuePair<string, ParameterErrorDto> entry = this.parametersEnumerator.Current;
            // Saving 2 before mapping means the next call resumes at MoveNext, and Close still
            // disposes this enumerator if the mapper throws.
            this.programCounter = 2;
            this.current = this.mapParameterError.Invoke(entry.Value);
            return 1;
          }
          step = 1;
        }
        if (step == 1)
        {
          // Marking the state finished before Dispose keeps Close from disposing the enumerator
          // again if Dispose throws.
          this.programCounter = 5;
          this.parametersEnumerator?.Dispose();
          this.parametersEnumerator = null;
          // Resetting step to 0 moves on to the ModelState phase within the same call.
          step = 0;
        }
        if (step == 0)
        {
          // For example, two ParametersState entries and a null ModelState yield two errors; the
          // third call ends here.
          if (this.validationException.ModelState == null)
          {
            this.programCounter = 5;
            this.current = null;
            return 0;
          }
          this.modelStateEnumerator = this.validationException.ModelState.GetEnumerator();
          this.programCounter = 3;
          step = 4;
        }
        if (step == 4)
        {
          if (this.modelStateEnumerator.MoveNext())
          {
            KeyValuePair<string, ValidationErrorDto> entry = this.modelStateEnumerator.Current;
            this.programCounter = 4;
            this.current = this.validationErrorMapper.Invoke(entry.Value);
            return 1;
          }
          step = 3;
        }
        if (step == 3)
        {
          this.programCounter = 5;
          this.modelStateEnumerator?.Dispose();
          this.modelStateEnumerator = null;
        }
        this.programCounter = 5;
        this.current = null;
        return 0;
      }

      public override void Close()
      {
        Exception exception = null;
        // The loop ends once state 5 is reached. An exception from Dispose is kept, unwrapped from
        // RuntimeWrappedException if needed, and rethrown after cleanup; state 0 has nothing open.
        while (this.programCounter != 5)
        {
          try
          {
            switch (this.programCounter)
            {
              case 0:
                break;
              case 1:
              case 2:
                this.programCounter = 5;
                this.parametersEnumerator?.Dispose();
                break;
              default:
                this.programCounter = 5;
                this.modelStateEnumerator?.Dispose();
                break;
            }
            this.programCounter = 5;
            this.current = null;
          }
          catch (Exception ex)
          {
            exception = ex is RuntimeWrappedException wrapped ? (Exception) wrapped.WrappedException : ex;
          }
        }
        if (exception != null)
          throw exception;
      }

      public override bool CheckClose
      {
        get
        {
          // Only states 1 to 4 hold an open enumerator, so only they report cleanup work.
          switch (this.programCounter)
          {
            case 0:
            case 5:
              return false;
            default:
              return true;
          }
        }
      }

      [DebuggerNonUserCode]
      public override GatewaySyncValidationErrorBase LastGenerated
      {
        get
        {
          return this.current;
        }
      }

      [DebuggerNonUserCode]
      public override IEnumerator<GatewaySyncValidationErrorBase> GetFreshEnumerator()
      {
        // Each fresh enumerator restarts at state 0 with no open enumerators, sharing only the
        // mappers and the exception, so the sequence can be walked repeatedly.
        return new ValidationErrorSequence(this.validationErrorMapper, this.mapParameterError, this.validationException, null, null, 0, null);
      }
    }
  }
}
