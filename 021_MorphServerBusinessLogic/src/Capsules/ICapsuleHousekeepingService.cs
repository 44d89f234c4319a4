/*
 * Capsule housekeeping: each reconcile method takes a space and a set of current connector or user
 * account ids and returns an int. DeleteAllCapsulesForUser takes only a user account id.
 */
using System;
using System.Collections.Generic;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Capsules;

public interface ICapsuleHousekeepingService
{
    int ReconcileConnectorOrphans(IServerSpace space, ISet<Guid> currentConnectorIds);

    int ReconcileUserOrphans(IServerSpace space, ISet<string> currentUserAccountIds);

    void DeleteAllCapsulesForUser(string userAccountId);
}
