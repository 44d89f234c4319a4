using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.Engine.Licensing.Types;

namespace Morph.Engine.RunSession
{
    /// <summary>
    /// The constructor RunSessionFactory.BuildRunSession calls: the session in state NeverStarted,
    /// the assigned parameter values set on the model's parameters, the upload slots matched to
    /// their parameters (which take the uploaded files), and the run state of the model (RunSession2) bound to the progress
    /// providers, the licensed features and the session's cancellation.
    /// </summary>
    public partial class RunSession
    {
        internal RunSession(LicenseFeatures features, Model model, RunSessionConfig config, RunSessionMode mode, RunSessionExpectedResult expectedOutcome, AssignedParameter[] parameters, ProgressProviders progress, CancellationTokenSource cancellation)
        {
            CancelSource = cancellation ?? new CancellationTokenSource();
            RunModel = model;
            ModelValue = model;
            Mode = mode;
            ExpectedOutcome = expectedOutcome;
            ConfigStore = config;
            SyncRoot = new object();
            PropertyChangedEvent = new FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs>();
            StateValue = RunSessionState.NeverStarted;
            StartedAt = null;
            FinishedAt = null;
            LastCustomStatusValue = null;
            SessionIdentifier = Guid.NewGuid();
            IdentifierValue = SessionIdentifier;
            AlteredParameterStore = AssignParameters(model, parameters);
            UploadFiles = MatchUploads(model, config.Upload);
            SelfRef = new FSharpRef<RunSession>(this);

            ProgressProviders providers = progress ?? ProgressProviders.CreateDefault();
            // The status sink always records the last custom status; a caller's status listener
            // gets the event too, as a progress of this session.
            IProgress<RunProjectStatusEventArgs> status = providers.OnStatusUpdated != null
                ? new MappedProgress<RunProjectStatusEventArgs, RunSessionProgress<RunProjectStatusEventArgs>>(providers.OnStatusUpdated.Value, new RunSessionSteps.StatusProgressMapper(this))
                : new StatusRecorder(new RunSessionSteps.LastStatusUpdater(this));
            AuxiliaryData = new RunSession2(model, features, config, status,
                CreateProgress(providers.OnBreakpointReached),
                CreateProgress(providers.OnActionStarted),
                CreateProgress(providers.OnActionFailed),
                CreateProgress(providers.OnActionCompleted),
                new FSharpRef<int>(0), CancelSource.Token, SessionIdentifier.ToString());
        }

        /// <summary>
        /// With no status listener the status events only go to LastStatusUpdater, on the calling
        /// thread.
        /// </summary>
        sealed class StatusRecorder : IProgress<RunProjectStatusEventArgs>
        {
            readonly FSharpFunc<RunProjectStatusEventArgs, Unit> record;

            internal StatusRecorder(FSharpFunc<RunProjectStatusEventArgs, Unit> record)
            {
                this.record = record;
            }

            public void Report(RunProjectStatusEventArgs value)
            {
                record.Invoke(value);
            }
        }

        /// <summary>
        /// Sets each assigned value on the model's parameter of that name (a parameter that can be
        /// written); the parameters so changed are the session's altered parameters. A value the
        /// parameter refuses stops the creation with the parameter's error.
        /// </summary>
        static ParameterCollection AssignParameters(Model model, AssignedParameter[] parameters)
        {
            ParameterCollection altered = new ParameterCollection();
            if (parameters == null)
            {
                return altered;
            }
            foreach (AssignedParameter assigned in parameters)
            {
                foreach (ParameterBase parameter in model.Module.Parameters)
                {
                    if (string.Equals(parameter.Name, assigned.Name) && parameter is IWriteableParameter writeable)
                    {
                        FSharpOption<Morph.CSContracts.Errors.Error> error = writeable.AssignText(assigned.Value);
                        if (error != null)
                        {
                            throw new Exception(error.Value.Message);
                        }
                        altered.Add(parameter);
                        break;
                    }
                }
            }
            return altered;
        }

        /// <summary>
        /// The file-uploads parameters the upload slots name (ParameterNameMatcher), each given its slot's files.
        /// </summary>
        static FileUploadsParameter[] MatchUploads(Model model, Morph.Engine.UploadRunSessionContext upload)
        {
            List<FileUploadsParameter> found = new List<FileUploadsParameter>();
            if (upload == null || upload.Slots == null)
            {
                return found.ToArray();
            }
            foreach (Morph.Engine.UploadFilesDescriptor slot in upload.Slots)
            {
                RunSessionSteps.ParameterNameMatcher matcher = new RunSessionSteps.ParameterNameMatcher(slot);
                foreach (ParameterBase parameter in model.Module.Parameters)
                {
                    if (matcher.Invoke(parameter) && parameter is FileUploadsParameter uploads)
                    {
                        uploads.Files = slot.FileInfos;
                        found.Add(uploads);
                    }
                }
            }
            return found.ToArray();
        }
    }
}
