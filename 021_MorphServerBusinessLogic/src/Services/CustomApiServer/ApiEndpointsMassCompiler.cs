/*
 * Compiles each envelope of a read result into endpoint models and collects per-file problems
 * instead of stopping at the first one. Only OK envelopes reach the model compiler. Duplicate-id
 * entries, file-access errors, unknown result kinds and compiler exceptions each add one entry to
 * the error list. The result pairs the compiled endpoints with all collected errors.
 */
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public class ApiEndpointsMassCompiler : IApiEndpointsMassCompiler
    {
        private readonly IApiEndpointModelCompiler _apiEndpointModelCompiler;

        public ApiEndpointsMassCompiler(IApiEndpointModelCompiler apiEndpointModelCompiler)
        {
            _apiEndpointModelCompiler = apiEndpointModelCompiler;
        }

        public async Task<MassEndpointCompilationResult> MassCompileAsync(IServerSpace serverSpace, ApiServerEnvironment apiServerEnvironment, ApiEndpointConfigurationsContent configurationsContent)
        {
            var processed = new List<EndpointCompilationResult>();
            var globalErrors = new List<Exception>();

            // Compiled results keep the order of the envelopes. An envelope that fails adds an
            // error and no result.
            foreach (var envelope in configurationsContent.endpointConfigurations)
            {
                try
                {
                    switch (envelope.dataResult)
                    {
                        case ApiEndpointConfigurationDataResult.OK okDataResult:                            
                            // Envelopes are compiled one after another, each awaited before the
                            // next one starts.
                            var result = await _apiEndpointModelCompiler.CompileEndpointModelAsync(serverSpace, apiServerEnvironment, okDataResult.configuration).ConfigureAwait(false);
                            processed.Add(result);
                            break;
                        case ApiEndpointConfigurationDataResult.DuplicatedId duplicatedIdResult:
                            // The reader in this namespace marks every file that shares a
                            // duplicated id, so each of those files gets its own error here and
                            // none is compiled.
                            globalErrors.Add(new Exception($"Duplicated {duplicatedIdResult.endpointId} (file '{envelope.filePath}')."));
                            break;
                        case ApiEndpointConfigurationDataResult.FileAccessError fileAccessErrorResult:
                            globalErrors.Add(new Exception($"File access error '{envelope.filePath}'.", fileAccessErrorResult.ex));
                            break;
                        default:
                            // This exception is thrown inside the try, so it ends up as an
                            // "Endpoint parse error" like a compiler failure.
                            throw new NotSupportedException();
                    }
                }
                catch (Exception ex)
                {
                    globalErrors.Add(new Exception($"Endpoint parse error", ex));
                    continue;
                }
            }
            return new MassEndpointCompilationResult(processed.ToArray(), globalErrors.ToArray());
        }             
    }
}
