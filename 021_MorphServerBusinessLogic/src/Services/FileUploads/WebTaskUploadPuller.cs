/*
 * Decides whether a flow task's upload is fed by a WebTask and, if so, copies that WebTask's
 * submitted files into the upload context. PullUploadsAsync first looks up the upload context and
 * builds a WebTask API client. It then reuses cached encryption data or fetches the execution, and
 * decrypts the form. Next it dry-run validates every slot against the form's file parameter,
 * reporting any failure back to the API and throwing. Otherwise it downloads and decrypts each
 * file and hands it to the upload service under the slot's id. ShouldPullUploads acts as a gate,
 * but PullUploadsAsync rechecks the context and consumer itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.WebHook.ApiModels.WebTask;
using Morph.WebHook.Client.Encryption;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public class WebTaskUploadPuller : IWebTaskUploadPuller
{
    private readonly IFileUploadsService _fileUploadsService;
    private readonly IWebHookApiClientFactory _webHookApiClientFactory;

    public WebTaskUploadPuller(
        IFileUploadsService fileUploadsService,
        IWebHookApiClientFactory webHookApiClientFactory)
    {
        _fileUploadsService = fileUploadsService;
        _webHookApiClientFactory = webHookApiClientFactory;
    }

    /// <summary>
    /// Returns false instead of throwing when the id is empty or no context exists, so a bad upload
    /// reference only means nothing is pulled; the computing agent is not used here.
    /// </summary>
    public Task<bool> ShouldPullUploads(UploadFlowTask flowTask, IComputingAgent computingAgent)
    {
        if (string.IsNullOrEmpty(flowTask.UploadId))
        {
            Loggers.WebConsole.Warning(
                "Upload ID is empty for computation {computationId}, not supposed to happen",
                flowTask.Computation.ComputationId);
            return Task.FromResult(false);
        }

        var uploadContext = _fileUploadsService.GetUploadContext(flowTask.UploadId);

        if (uploadContext is null)
        {
            Loggers.WebConsole.Warning(
                "Upload context {id} is missing for computation {computationId}",
                flowTask.UploadId, flowTask.Computation.ComputationId);
            return Task.FromResult(false);
        }

        return Task.FromResult(uploadContext.Consumer is UploadConsumerDefinition.WebTask);
    }

    public async Task PullUploadsAsync(UploadFlowTask flowTask, IComputingAgent computingAgent)
    {
        var context = _fileUploadsService.GetUploadContext(flowTask.UploadId);

        if (context is null)
        {
            Loggers.WebConsole.Warning(
                "Upload context {id} is missing for computation {computationId}",
                flowTask.UploadId, flowTask.Computation.ComputationId);
            return;
        }

        var consumer = context.Consumer;

        // The pattern both rejects other consumer kinds and binds the WebTask whose execution
        // identifiers every later API call uses.
        if (consumer is not UploadConsumerDefinition.WebTask targetWebTask)
        {
            Loggers.WebConsole.Warning(
                "Upload context {id} is not a WebTask upload for computation {computationId}",
                flowTask.UploadId, flowTask.Computation.ComputationId);
            return;
        }

        // The tenant id is used only in log messages.
        var (apiClient, tenantId) = _webHookApiClientFactory.BuildWebTaskExecutionClient();

        if (apiClient is null)
        {
            Loggers.WebConsole.Warning(
                "Failed to build WebTask API client for computation {computationId}",
                flowTask.Computation.ComputationId);
            return;
        }

        var executionEncryptionData = targetWebTask.CachedExecution;

        // Cached encryption data is used only when it carries encrypted parameters; otherwise the
        // execution is fetched by its space, task and execution ids, and a missing execution
        // throws.
        if (executionEncryptionData is null || executionEncryptionData.EncryptedParameters == null)
        {
            var execution = await apiClient.GetById(
                targetWebTask.ExecutionFqn.GatewayWebSpaceId,
                targetWebTask.ExecutionFqn.GatewayWebTaskId,
                targetWebTask.ExecutionFqn.GatewayWebTaskExecutionId,
                flowTask.Cancellation);
            if (execution is null)
            {
                Loggers.WebConsole.Warning(
                    "WebTask execution {executionId} (tenant {tenantId}) not found for computation {computationId}",
                    targetWebTask.ExecutionFqn.GatewayWebTaskExecutionId, tenantId, flowTask.Computation.ComputationId);
                throw new System.Exception("WebTask not found");
            }

            executionEncryptionData = new UploadConsumerDefinition.WebTask.Execution
            {
                EncryptedParameters = execution.EncryptedParameters,
                PayloadEncryptionKey = execution.PayloadEncryptionKey,
                PublicKeyHash = execution.PublicKeyHash

            };
        }
        
        // Covers both paths, since a freshly fetched execution can also lack encrypted parameters;
        // this case throws the same "WebTask not found" message.
        if (executionEncryptionData?.EncryptedParameters is null)
        {
            Loggers.WebConsole.Warning(
                "Malformed WebTask execution {executionId} (tenant {tenantId}) for computation {computationId}",
                targetWebTask.ExecutionFqn.GatewayWebTaskExecutionId, tenantId, flowTask.Computation.ComputationId);
            throw new System.Exception("WebTask not found");
        }

        var form = apiClient.DecryptForm(
            targetWebTask.ExecutionFqn.GatewayWebSpaceId,
            targetWebTask.ExecutionFqn.GatewayWebTaskId,
            targetWebTask.ExecutionFqn.GatewayWebTaskExecutionId,
            executionEncryptionData!.PublicKeyHash,
            executionEncryptionData.EncryptedParameters!,
            executionEncryptionData.PayloadEncryptionKey);

        // Maps each slot's parameter name to its validation message; a null or empty message means
        // that parameter passed.
        var validationErrors = new Dictionary<string, string>();

        foreach (var slot in context.Slots)
        {
            var parameter = form.GetParameter<FileParameterDto>(slot.Value.ParameterName);

            if (parameter is null)
            {
                throw new System.Exception($"File parameter {slot.Value.ParameterName} not found in WebTask form");
            }

            // The dry run checks the slot against file entries built only from the form's metadata
            // (name, extension derived from the name, size as an estimate), so nothing is
            // downloaded before validation.
            var validationErrorsForFile = slot.Value.ValidateAddDryRun(
                parameter.DefaultValue.Select(
                    f => new UploadedFile
                    {
                        OriginalFileName = f.FileName,
                        OriginalExtension = NixBasedPathUtil.GetFileExtensionWithoutDot(f.FileName),
                        EstimatedSize = f.Size
                    }).ToList());

            if (validationErrorsForFile.Any())
            {
                // Replaces any message already on the parameter; the form carrying these messages
                // is what ValidationFailed sends back.
                parameter.ValidationMessage = "There is a problem with the file(s) you've uploaded: " + string.Join(", ", validationErrorsForFile);
            }
            
            // The parameter's message is recorded even when this dry run found nothing, so a
            // message already present on the decrypted form also counts as a failure.
            validationErrors[slot.Value.ParameterName] = parameter.ValidationMessage;
        }
        
        // Validation is all-or-nothing: if any slot failed, the errors go back to the WebTask API
        // and the exception stops the method before any file of any slot is downloaded.
        if (validationErrors.Any(t => !string.IsNullOrEmpty(t.Value)))
        {
            await apiClient.ValidationFailed(
                targetWebTask.ExecutionFqn.GatewayWebSpaceId,
                targetWebTask.ExecutionFqn.GatewayWebTaskId,
                targetWebTask.ExecutionFqn.GatewayWebTaskExecutionId,
                executionEncryptionData.PublicKeyHash,
                executionEncryptionData.PayloadEncryptionKey,
                form,
                flowTask.Cancellation);
            
            // Only non-empty messages are kept. For example, with messages "x" for parameter a and
            // "" for b, the text ends in "x" and a single user-sourced parameter error is built,
            // keyed by a.
            throw new UploadValidationFailedException(
                "There is a problem with the file(s) you've uploaded: " + string.Join(", ", validationErrors.Values.Where(v => !string.IsNullOrEmpty(v))),
                validationErrors.Where(kv => !string.IsNullOrEmpty(kv.Value)).Select(kv => new MorphParameterError(
                    kv.Value,
                    new System.Exception(kv.Value),
                    global::Morph.CSContracts.Locations.Location.Of("WebTask Upload Validator"),
                    System.Array.Empty<string>(),
                    kv.Key,
                    global::Morph.CSContracts.Errors.ParameterError.Source.User
                )).ToArray());
        }

        // Second pass over the same slots and form; the first pass already threw for any missing
        // parameter, so each lookup here finds one. Files are processed one at a time.
        foreach (var slot in context.Slots)
        {
            var parameter = form.GetParameter<FileParameterDto>(slot.Value.ParameterName);

            foreach (var uploadedFile in parameter.DefaultValue)
            {
                if (uploadedFile is null)
                {
                    throw new System.Exception("Unexpected null in file parameter " + slot.Value.ParameterName);
                }

                // The response is disposed at the end of each iteration, so UploadFileAsync must
                // finish reading its decrypted stream before the next file starts.
                using var encryptedStreamResponse = await apiClient.DownloadAndDecryptFile(
                    targetWebTask.ExecutionFqn.GatewayWebSpaceId,
                    targetWebTask.ExecutionFqn.GatewayWebTaskId,
                    targetWebTask.ExecutionFqn.GatewayWebTaskExecutionId,
                    executionEncryptionData.PublicKeyHash,
                    executionEncryptionData.PayloadEncryptionKey,
                    uploadedFile,
                    flowTask.Cancellation);

                // Each file is stored in the upload context under the slot's id as a string, using
                // the form's file name and size; the flow task's cancellation token covers both
                // the download and the store.
                await _fileUploadsService.UploadFileAsync(
                    context.Id,
                    slot.Value.Id.ToString(),
                    encryptedStreamResponse.OutputStream,
                    uploadedFile.FileName,
                    null,
                    uploadedFile.Size,
                    flowTask.Cancellation);
            }
        }        
    }
}
