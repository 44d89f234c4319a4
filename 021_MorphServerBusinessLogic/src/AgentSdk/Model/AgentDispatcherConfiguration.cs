/*
 * Holds a dispatcher id, a new random Guid for each instance.
 */
using System;


namespace Morph.Server.BusinessLogic.AgentSdk.Model
{
    public class AgentDispatcherConfiguration
    {
        public Guid AgentDispathcherId { get; private set; } = Guid.NewGuid();
    }

   
}
