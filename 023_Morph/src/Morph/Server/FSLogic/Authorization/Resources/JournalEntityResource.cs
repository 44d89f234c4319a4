using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;

namespace Morph.Server.FSLogic.Authorization.Resources;

/// <summary>
/// Carries the authorization service alongside the record, so the check can consult it.
/// </summary>
[Serializable]
public sealed class JournalEntityResource
{
    internal JournalEventFullRecord journalEventRecord;

    internal IAuthorizationService authorizationService;

    public JournalEntityResource(JournalEventFullRecord journalEventRecord, IAuthorizationService authorizationService)
    {
        this.journalEventRecord = journalEventRecord;
        this.authorizationService = authorizationService;
    }
}
