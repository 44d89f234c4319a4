/*
 * Carries the warnings from a dataset append; Warnings starts as an empty array rather than null.
 */
using System;
using Morph.Server.BusinessLogic.ComputingAgents.Models.DatasetOps;
using Morph.DataDrivers.Hibc;

namespace Morph.Server.BusinessLogic.Services.DatasetOperations
{
    public class DatasetAppendResult
    {
        public string[] Warnings { get; set; } = Array.Empty<string>();
    }
}
