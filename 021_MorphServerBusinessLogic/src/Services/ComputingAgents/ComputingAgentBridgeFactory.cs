/*
 * Creates a computing agent from a context by asking each injected builder in turn whether it
 * handles that context. The first builder whose CanBuild returns true builds the agent; when none
 * does, creation fails with NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents
{
    public class ComputingAgentBridgeFactory : IComputingAgentBridgeFactory
    {
        private readonly IEnumerable<IComputingAgentBridgeBuilder>
            computingAgentProxyBuilder;

        public ComputingAgentBridgeFactory(IEnumerable<IComputingAgentBridgeBuilder> computingAgentProxyBuilder)
        {
            this.computingAgentProxyBuilder = computingAgentProxyBuilder;
        }

        public IComputingAgent CreateAgent(ComputingAgentContext configuration)
        {
            // Enumeration order decides precedence: if two builders both accept a context, only
            // the earlier one is used, and the sequence is enumerated again on every call.
            foreach (var b in computingAgentProxyBuilder)
            {
                if (b.CanBuild(configuration))
                {
                    return b.Build(configuration);
                }
            }

            throw new NotSupportedException("Unable to create agent proxy, agent account type is not supported");
        }
    }
}
