/*
 * Holds the requirement set for viewing journal entities: a single operation check for
 * JournalEntityView.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using System;

namespace Morph.Server.FSLogic.Authorization.Operations {
    [Serializable]
    public abstract partial class JournalOperations {
        /// <summary>
        /// Built once when the type initializes, so every read returns the same shared array.
        /// </summary>
        public static IAuthorizationRequirement[] JournalEntityView { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.JournalEntityView)
        ];
    }
}
