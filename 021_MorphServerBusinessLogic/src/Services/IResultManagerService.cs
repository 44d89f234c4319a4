using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Dashboards.Workers;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Stored computation results: their metadata and source, and reading them back.
    /// </summary>
    public interface IResultManagerService
    {
        void Initialize();

        bool SetResultMetadata(string resultId, string spaceNameNormalized, string catalogItemPath, string catalogItemType);

        bool SetResultSource(string resultId, string spaceNameNormalized, EventSourceType resultSource);

        Task<CatalogResultContainer> GetResult(InitiatorContext initiatorContext, string resultId, string spaceNameNormalized, CancellationToken token);

        ResultMetadata GetMetadata(string resultId, string spaceNameNormalized);
    }
}

