using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.RunEnvironments
{
    /// <summary>The user who started a run on the server (name and id) and the context it was started in.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public sealed class InvocatorDetails
    {
        public InvocatorDetails(string invocatorName, string invocatorId, InitiatorContextDescriptor initiatorContextDescriptor)
        {
            UserName = invocatorName;
            UserId = invocatorId;
            InitiatorContextDescriptor = initiatorContextDescriptor;
        }

        public string UserName { get; }

        public string UserId { get; }

        public InitiatorContextDescriptor InitiatorContextDescriptor { get; }
    }
}
