using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Executors;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.Exceptions;

namespace App.Connectors;

/// <summary>
/// Helpers that trace gateway interactions and turn validation exceptions into gateway error DTOs.
/// </summary>
internal static class SyncErrorMapping
{
    /// <summary>
    /// Records traces of interaction with gateway server log.
    /// </summary>
    internal sealed class InteractionLogger : IInteractionLogger, IDisposable
    {
        /// <summary>
        /// Logging goes through the client's event pipe, so the logger must not outlive the client.
        /// </summary>
        private readonly SyncClientBase client;
        private readonly string preamble;
        private readonly Stopwatch sw;

        internal InteractionLogger(SyncClientBase client, string preamble)
        {
            this.client = client;
            this.preamble = preamble;
            // Timing starts at construction, so every trace reports time since the interaction
            // scope opened.
            sw = Stopwatch.StartNew();
        }

        /// <summary>
        /// Logs successful interaction milestone.
        /// </summary>
        /// <param name="msg">Trace message.</param>
        /// <remarks>
        /// Emits a debug trace with interaction scope prefix and elapsed time.
        /// </remarks>
        void IInteractionLogger.Success(string msg)
        {
            // The "g" format gives a culture-sensitive general TimeSpan, e.g. 0:00:01.5 for one
            // and a half seconds.
            client.eventPipe.LogDebug($"{preamble}: {msg}. Elapsed: {sw.Elapsed.ToString("g")}");
        }

        /// <summary>
        /// Logs neutral interaction milestone.
        /// </summary>
        /// <param name="msg">Trace message.</param>
        /// <remarks>
        /// Emits a debug trace with interaction scope prefix and elapsed time.
        /// </remarks>
        void IInteractionLogger.Message(string msg)
        {
            client.eventPipe.LogDebug($"{preamble}: {msg}. Elapsed: {sw.Elapsed.ToString("g")}");
        }

        /// <summary>
        /// Logs interaction failure.
        /// </summary>
        /// <param name="ex">Interaction failure.</param>
        /// <remarks>
        /// Emits an exception trace with interaction scope prefix and elapsed time.
        /// </remarks>
        void IInteractionLogger.Fail(Exception ex)
        {
            // The exception goes to the pipe together with the scoped message, keeping the stack
            // trace alongside the elapsed time.
            client.eventPipe.LogException(ex, $"{preamble}: {ex.Message}. Elapsed: {sw.Elapsed.ToString("g")}");
        }

        /// <summary>
        /// Finishes the interaction trace scope.
        /// </summary>
        /// <remarks>
        /// Stops the stopwatch used for elapsed time logging and emits the final debug trace.
        /// </remarks>
        void IDisposable.Dispose()
        {
            // Stops timing first, so the final trace reports the total duration and later calls on
            // this instance reuse that frozen value.
            sw.Stop();
            client.eventPipe.LogDebug($"{preamble}: Finished. Elapsed: {sw.Elapsed.ToString("g")}");
        }
    }

    /// <summary>
    /// Maps dynamic parameter-level validation errors to gateway web task API DTOs.
    /// </summary>
    internal sealed class ParameterErrorMapper : FSharpFunc<ParameterErrorDto, GatewaySyncValidationErrorBase>
    {
        /// <summary>
        /// Stateless, so a single shared instance can be passed wherever an F# mapping function is
        /// expected.
        /// </summary>
        internal static readonly ParameterErrorMapper Instance = new ParameterErrorMapper();

        /// <param name="dto">Parameter validation error DTO.</param>
        /// <returns>Mapped gateway web task parameter validation error.</returns>
        public override GatewaySyncValidationErrorBase Invoke(ParameterErrorDto dto)
        {
            // A parameter error without a name cannot be attached to a parameter, so mapping
            // rejects it instead of emitting an unnamed error.
            if (dto.ParameterName == null)
            {
                throw new ArgumentException("mapParameterError: ParameterName is empty string", nameof(dto));
            }

            // The messages are copied to an array, so later changes to the DTO's list do not
            // affect the mapped error.
            return new GatewayWebTaskParameterValidationError(dto.ErrorMessages.ToArray(), dto.ParameterName);
        }
    }

    /// <summary>
    /// Maps parameter and static validation errors of a validation exception.
    /// </summary>
    internal sealed class MappedValidationErrors : IEnumerable<GatewaySyncValidationErrorBase>
    {
        /// <summary>
        /// Model errors are mapped by a function the caller supplies; parameter errors use a
        /// separate mapper such as ParameterErrorMapper.
        /// </summary>
        private readonly FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase> validationErrorMapper;
        private readonly FSharpFunc<ParameterErrorDto, GatewaySyncValidationErrorBase> mapParameterError;
        private readonly ValidationException validationException;

        internal MappedValidationErrors(
            FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase> validationErrorMapper,
            FSharpFunc<ParameterErrorDto, GatewaySyncValidationErrorBase> mapParameterError,
            ValidationException validationException)
        {
            this.validationErrorMapper = validationErrorMapper;
            this.mapParameterError = mapParameterError;
            this.validationException = validationException;
        }

        /// <summary>
        /// Mapping is lazy and runs again on every enumeration, so a mapper that throws fails only
        /// when the sequence is read.
        /// </summary>
        public IEnumerator<GatewaySyncValidationErrorBase> GetEnumerator()
        {
            // Parameter errors come before model errors, the reverse of the order used in
            // extractValidationInfo; either state may be null and is then skipped.
            if (validationException.ParametersState is not null)
            {
                foreach (var entry in validationException.ParametersState)
                {
                    yield return mapParameterError.Invoke(entry.Value);
                }
            }

            if (validationException.ModelState is not null)
            {
                foreach (var entry in validationException.ModelState)
                {
                    yield return validationErrorMapper.Invoke(entry.Value);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
