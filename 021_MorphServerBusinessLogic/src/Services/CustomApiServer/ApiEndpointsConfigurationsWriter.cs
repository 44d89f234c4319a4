/*
 * Writes one API endpoint configuration as a ".endpoint" XML file, using the shared endpoint
 * writer base class. This class supplies the base class with endpoint names, XML serialization and
 * file paths. The public write method checks its arguments and lets the base class do the write.
 * It then wraps the outcome in the same content shape the reader returns: one OK envelope on
 * success, or a read error on failure. Finally it turns anything other than an OK envelope into a
 * thrown exception, so the method returns normally only when the write went through.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public class ApiEndpointsConfigurationsWriter :

        EndpointConfigurationsWriterBase<ApiServerEndpointDefinition, ApiServerEndpointConfiguration>,
        IApiEndpointsConfigurationsWriter
    {
        public ApiEndpointsConfigurationsWriter(IComputingAgentResolvingService agentResolvingService) : base(agentResolvingService)
        {
        }

        /// <summary>
        /// Takes the name from the definition inside the configuration. The same name builds the
        /// reported file path after the write.
        /// </summary>
        protected override string GetEndpointName(ApiServerEndpointConfiguration configuration)
        {
            return configuration.Definition.EndpointName;
        }

        /// <summary>
        /// Gives the name of a bare definition, such as the optional previousDefinition, which has
        /// no surrounding configuration.
        /// </summary>
        protected override string GetDefinitionEndpointName(ApiServerEndpointDefinition definition)
        {
            return definition.EndpointName;
        }

        protected override XDocument SerializeToDocument(ApiServerEndpointConfiguration configuration)
        {
            return configuration.ToDocument();
        }

        protected override string GetFilePath(string locationPath, string endpointName)
        {
            return ApiEndpointFileHelper.GetEndpointFilePath(locationPath, endpointName);
        }

        protected override string GetTmpFilePath(string locationPath, string endpointName)
        {
            return ApiEndpointFileHelper.GetTmpEndpointFilePath(locationPath, endpointName);
        }

        /// <summary>
        /// Uses the same extension as ApiEndpointsConfigurationsReader in this namespace.
        /// </summary>
        protected override string FileExtension => ".endpoint";

        public override async Task WriteConfigurationAsync(
            IServerSpace space,
            ApiServerEnvironment environment,
            ApiServerEndpointConfiguration configuration,
            FSharpOption<ApiServerEndpointDefinition> previousDefinition)
        {
            // These checks sit outside the try block, so a null argument reaches the caller as an
            // ArgumentNullException and is not wrapped by the catch below.
            if (space == null)
            {
                throw new ArgumentNullException(nameof(space));
            }

            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }
            
            ApiEndpointConfigurationsContent writeResult;
            try
            {
                // Any exception from the base write or from building the path lands in the catch
                // and is recorded as a read error rather than thrown from here.
                await base.WriteConfigurationAsync(space, environment, configuration, previousDefinition);
                var locationPath = environment.EndpointsLocationPath.AsString();
                var endpointName = GetEndpointName(configuration);
                // Uses the same helper as GetFilePath, so the envelope names the file that was
                // just written.
                var filePath = GetFilePath(locationPath, endpointName);

                writeResult = new ApiEndpointConfigurationsContent(
                    FSharpOption<Exception>.None,
                    [],
                    [new ApiEndpointConfigurationEnvelope(filePath, ApiEndpointConfigurationDataResult.NewOK(configuration))]);
            }    
            catch (Exception ex)
            {
                // On failure the content holds no envelopes and exactly one error, and the
                // fatal-error option stays None.
                writeResult = new ApiEndpointConfigurationsContent(FSharpOption<Exception>.None, [ex], []);
            }            

            // On success there is exactly one envelope, so only index 0 is checked.
            if ( writeResult.endpointConfigurations.Length > 0 )
            {
                var written = writeResult.endpointConfigurations[0];
                switch (written.dataResult)
                {
                    case ApiEndpointConfigurationDataResult.OK:
                        break;
                    case ApiEndpointConfigurationDataResult.FileAccessError fileAccessError:
                        throw new Exception(fileAccessError.ex.Message);
                    case ApiEndpointConfigurationDataResult.DuplicatedId:
                        throw new Exception("DuplicatedId");
                    default:
                        throw new NotImplementedException();
                }
            }
            else
            {
                // Rethrows the caught write error with a readable prefix, keeping the original as
                // the inner exception.
                if (writeResult.readErrors.Length > 0)
                {
                    throw new Exception("Unable to write endpoint configuration: " + writeResult.readErrors[0].Message, writeResult.readErrors[0]);
                }

                // Reached only when the content has neither envelopes nor errors.
                throw new Exception("Something went wrong when trying to write endpoint configuration");
            }
        }
    }
}
