/*
 * Declares asynchronous writes on a space's connectors and capsules: saving or creating a
 * connector, saving a capsule from a web form, and deleting a capsule. Each write takes the
 * initiator context and returns a CapsuleSaveResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Capsules;

public interface ICredentialCapsuleWriteService
{
    Task<CapsuleSaveResult> SaveConnectorAsync(IServerSpace space, CapsuleSaveRequest request, InitiatorContext initiatorContext, CancellationToken cancellationToken);

    Task<CapsuleSaveResult> CreateConnectorAsync(IServerSpace space, CapsuleCreateRequest request, InitiatorContext initiatorContext, CancellationToken cancellationToken);

    /// <summary>
    /// Here and in DeleteCapsuleAsync the cancellation token is optional, while SaveConnectorAsync
    /// and CreateConnectorAsync require it.
    /// </summary>
    Task<CapsuleSaveResult> SaveCapsuleByWebFormAsync(IServerSpace space, CapsuleByFormSaveRequest request, InitiatorContext initiatorContext, CancellationToken cancellationToken = default);

    Task<CapsuleSaveResult> DeleteCapsuleAsync(IServerSpace space, Guid connectorId, InitiatorContext initiatorContext, CancellationToken cancellationToken = default);
}
