/*
 * Dictionary from composite keys to states, tagged with a read-only connector id fixed at
 * construction; the tag is not checked against the keys added.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.MutableStates;

namespace Morph.CSContracts.MutableStateProvider
{
    public class MutableStateSnapshot : Dictionary<MutableStateCompositeKey, MutableState>
    {
        private readonly Guid _connectorId;

        public MutableStateSnapshot(Guid connectorId)
        {
            this._connectorId = connectorId;
        }

        public Guid ConnectorId => this._connectorId;
    }
}
