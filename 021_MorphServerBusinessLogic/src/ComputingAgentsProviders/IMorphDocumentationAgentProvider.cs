/*
 * Generates documentation asynchronously from a request DTO, returning a response DTO.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

public interface IMorphDocumentationAgentProvider
{
    Task<MorphGenerateDocumentationResponse> GenerateDocumentation(MorphGenerateDocumentationRequest request);
}
