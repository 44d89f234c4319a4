/*
 * Contract for actions that hold a settable Guid state id, can give a state data path, and can
 * reset the id.
 */
using System;

namespace Morph.CSContracts.Actions
{
    public interface IActionWithExternalState
    {
        Guid StateId { get; set; }
        string GetStateDataPath();
        void ResetStateId();
    }
}
