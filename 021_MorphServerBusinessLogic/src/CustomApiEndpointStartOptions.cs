/*
 * Bundles everything needed to start one custom API endpoint run into a read-only object whose
 * properties are set once in the constructor. The endpoint definition, HTTP method, project path,
 * startup module and input records set are required. The input stream, diagnostic log and streamed
 * column may be absent.
 */
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using Morph.Server.FSLogic.Models.CustomApiServer;
using static Morph.Server.FSLogic.Models.CustomApiServer.ApiServerEndpointDefinition;

namespace Morph.Server.BusinessLogic
{
    public class CustomApiEndpointStartOptions
    {
        public ApiServerEndpointDefinition EndpointDefinition { get; }

        public string RealHttpMethod { get; }
        
        public string ProjectFullPath { get; }

        public StartupModule StartupModule { get; }

        public FSharpOption<InputDataStreamLink> InputDataStream { get; }

        public List<JobParameter> AlteredParameters {  get; }

        public Morph.FSContracts.RunSessionInputDataRecordsSet InputDataRecordsSet { get; }

        public DiagnosticLog DiagnosticLog { get; }

        public FSharpOption<StreamedResponseColumn> StreamedColumn { get; }

        public CustomApiEndpointStartOptions(
            ApiServerEndpointDefinition endpointDefinition,
            string realHttpMethod,
            string projectFullPath,
            StartupModule startupModule,
            List<JobParameter> jobAlteredParameters,
            FSharpOption<InputDataStreamLink> inputDataStream,
            Morph.FSContracts.RunSessionInputDataRecordsSet inputDataRecordsSet,
            DiagnosticLog diagnosticLog,
            FSharpOption<StreamedResponseColumn> streamedColumn)
        {
            EndpointDefinition = endpointDefinition ?? throw new ArgumentNullException(nameof(endpointDefinition));
            RealHttpMethod = realHttpMethod ?? throw new ArgumentNullException(nameof(realHttpMethod));
            ProjectFullPath = projectFullPath ?? throw new ArgumentNullException(nameof(projectFullPath));
            StartupModule = startupModule ?? throw new ArgumentNullException(nameof(startupModule));
            // Not null-checked, because an F# None option is a null reference and the absent case
            // has to pass through.
            InputDataStream = inputDataStream;
            InputDataRecordsSet = inputDataRecordsSet ?? throw new ArgumentNullException(nameof(inputDataRecordsSet));
            // May be null, since nothing here requires a log.
            DiagnosticLog = diagnosticLog;
            StreamedColumn = streamedColumn;
            // A null list becomes a new empty one, so readers never see null. A non-null list is
            // kept by reference, so later changes by the caller show through.
            AlteredParameters = jobAlteredParameters ?? new List<JobParameter>();
        }
    }
}
