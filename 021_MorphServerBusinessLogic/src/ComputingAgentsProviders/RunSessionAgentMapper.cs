namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
    using Morph.Server.FSLogic.Models;
    using Morph.Engine.RunSession;
    using Morph.CSContracts;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Locations;
    using Morph.Server.FSLogic.Services;
    using System;
    using System.Linq;

    internal static class RunSessionAgentMapper
    {
        /// <summary>
        /// State flags are tested first, then Success and Failure by type. A table success throws
        /// because it has no direct model form and has to go through a publisher that builds or
        /// uploads the dataset first.
        /// </summary>
        public static RunSessionStateModel MapState(RunSessionState runSessionState)
        {
            switch (runSessionState)
            {
                case RunSessionState s when s.IsCanceled:
                    return new RunSessionStateModel.Canceled();
                case RunSessionState s when s.IsCancelling:
                    return new RunSessionStateModel.Cancelling();
                case RunSessionState s when s.IsAborted:
                    return new RunSessionStateModel.Aborted();
                case RunSessionState s when s.IsNeverStarted:
                    return new RunSessionStateModel.NeverStarted();
                case RunSessionState s when s.IsRunning:
                    return new RunSessionStateModel.Running();

                case RunSessionState.Success success:
                    switch (success.Item)
                    {
                        // A void success maps to a Success carrying the Nothing payload.
                        case RunSessionSuccessResult vS when vS.IsVoidResult:
                            return new RunSessionStateModel.Success(ComputationResultSuccessPayload.Nothing);
                        case RunSessionSuccessResult.ScalarResult sR:
                            return new RunSessionStateModel.Success(
                                    ComputationResultSuccessPayload.NewScalar(sR.Item.Content)
                                );
                        case RunSessionSuccessResult.TableResult _:
                            // Callers must route table results through a publisher such as
                            // RecordPublisher or the dataset publisher instead of this mapper.
                            throw new NotSupportedException("Direct mapping of TableResult is not supported. Need to upload dataset first.");
                        default:
                            throw new NotSupportedException("This sub type of RunSessionSuccessResult is not supported");
                    }

                case RunSessionState.Failure failure:
                    return new RunSessionStateModel.Failure(
                        failure.Item.Select(x => ObfuscateError(x)).ToArray()
                    );
            }

            // Reached only when the state matches none of the flag tests and is neither Success
            // nor Failure.
            throw new NotSupportedException("not supported run session state to translate into model");
        }

        /// <summary>
        /// Builds one text from the error's message, the exception's message when it differs, and
        /// each inner exception's message followed by a blank line. For example, message "A",
        /// exception "B" and inner exception "C" give "A", "B", "C" and an empty line. The location
        /// is reduced to a TextLocation.
        /// </summary>
        public static MorphError ObfuscateError(Error error)
        {
            if (error is null)
            {
                return null;
            }

            var messageContent = new System.Text.StringBuilder();
            messageContent.AppendLine(error.Message);
            if(error.Exception != null)
            {
                // Skipping an identical exception message keeps the same text from appearing
                // twice.
                if(error.Message != error.Exception.Message)
                {
                    messageContent.AppendLine(error.Exception.Message);
                }

                Exception innerException = error.Exception.InnerException;
                // Walks the inner-exception chain to its end, adding one message per level.
                while(innerException != null)
                {
                    messageContent.AppendLine(innerException.Message);
                    messageContent.AppendLine();

                    innerException = innerException.InnerException;
                }
            }

            // A ParameterError keeps its own Message together with ParameterName and ErrorSource;
            // the combined text built above is used only for the plain MorphError.
            if (error is ParameterError p)
            {
                return new MorphParameterError(
                    p.Message,
                    p.Exception,
                    ObfuscateLocation(error.Location),
                    error.InnerMessages,
                    p.ParameterName, p.ErrorSource);
            }

            return new MorphError(
                messageContent.ToString(),
                error.Exception,
                ObfuscateLocation(error.Location),
                error.InnerMessages);
        }

        /// <summary>
        /// Returns null for null and keeps a TextLocation as it is. Any other kind of location is
        /// replaced by a TextLocation that holds only its Description, so details beyond that text
        /// are dropped.
        /// </summary>
        public static Location ObfuscateLocation(Location location)
        {
            if(location is null)
            {
                return null;
            }

            if (location is TextLocation tl)
            {
                return tl;
            }

            return new TextLocation(location.Description);
        }

        public static Warning ObfuscateWarning(Warning warning)
        {
            if (warning is null)
            {
                return null;
            }

            return new Warning(warning.Message, ObfuscateLocation(warning.Location));
        }
    }

    static class RunSessionAgentProviderLogHelper
    {
        /// <summary>
        /// Writes nothing unless the logger reports itself configured; otherwise it logs the
        /// module's display name, the project file path and one name=value line per altered
        /// parameter.
        /// </summary>
        public static void log_parameters(DiagnosticLogger logger, RunSession session)
        {
            if (logger.IsConfigured())
            {
                logger.WriteString("EnqueueTaskStart: report about RunSessionEvent::Started");
                logger.WriteString(
                    @$"Running {session.Model.Module.DisplayName} in project {session.Model.Module.Project.FilePath}");
                foreach (var item in session.AlteredParameters)
                {
                    logger.WriteString($"Parameter {item.Name}={item.Value}");
                }
            }
        }

        public static void dlog_runsession_finished(DiagnosticLogger logger, RunSessionState runSessionState)
        {
            // The entry line and the state line are written only inside the MatchSome callback. A
            // state that matches none of the cases logs the entry line alone.
            logger.MatchSome(x =>
            {
                x.WriteString("Enter RunSessionEvent::Stopped handler");
                switch (runSessionState)
                {
                    case RunSessionState s when s.IsSuccess:
                        x.WriteString("runsession state Success");
                        break;
                    case RunSessionState s when s.IsAborted:
                        x.WriteString("runsession state Aborted");
                        break;
                    case RunSessionState s when s.IsCanceled:
                        x.WriteString("runsession state Canceled");
                        break;
                    case RunSessionState s when s.IsCancelling:
                        x.WriteString("runsession state Cancelling");
                        break;
                    case RunSessionState s when s.IsRunning:
                        x.WriteString("runsession state Running");
                        break;
                    case RunSessionState s when s.IsNeverStarted:
                        x.WriteString("runsession state NeverStarted");
                        break;
                    // A failure is the only case written as an error, and it is followed by the
                    // full error list.
                    case RunSessionState.Failure failure:
                        x.WriteError("runsession state Failure with errors");
                        x.WriteErrors(failure.Item);
                        break;
                }
            });
        }
    }
}
