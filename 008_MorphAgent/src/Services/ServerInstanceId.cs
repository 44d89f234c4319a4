/*
 * Holds a fixed Guid given at construction and exposes it unchanged as InstanceRunId.
 */
using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Agent.Services
{
    internal class ServerInstanceId : IServerInstanceId
    {
        private readonly Guid guid;

        public ServerInstanceId(Guid guid)
        {
            this.guid = guid;
        }

        public Guid InstanceRunId => guid;
    }
}
