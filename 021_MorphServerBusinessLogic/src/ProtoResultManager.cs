/*
 * Holds the results of finished workflow runs for a short time under a random token, so a caller
 * can fetch them later with TryGet or TryRemove. Process creates the token and the record, and
 * stores them in a TTL dictionary that takes care of expiry.
 */
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using System;
using System.Text;
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic
{
    public class ProtoResultManager : IProtoResultManager
    {
        private readonly ITTLConcurrentDictionary<string, WorkflowExecutionResult> _workflowExecutionResult;

        /// <summary>
        /// Records expire two minutes after the computation's finish time, not after registration.
        /// For example, a run that finished at 10:00:00 and was processed at 10:00:30 is kept until
        /// 10:02:00.
        /// </summary>
        private TimeSpan _recordTTL = TimeSpan.FromMinutes(2);

        public ProtoResultManager(ITTLConcurrentDictionary<string, WorkflowExecutionResult> workflowExecutionResult)
        {
            _workflowExecutionResult =
                workflowExecutionResult ?? throw new ArgumentNullException(nameof(workflowExecutionResult));
        }

        public bool TryGet(string resultObtainingToken, out WorkflowExecutionResult executionResult)
        {
            if (resultObtainingToken == null)
            {
                throw new ArgumentNullException(nameof(resultObtainingToken));
            }

            // Looks up the result without removing it, so it can be read again until TryRemove is
            // called or it expires.
            return _workflowExecutionResult.TryGetValue(resultObtainingToken, out executionResult);
        }

        public bool TryRemove(string resultObtainingToken, out WorkflowExecutionResult executionResult)
        {
            if (resultObtainingToken == null)
            {
                throw new ArgumentNullException(nameof(resultObtainingToken));
            }

            return _workflowExecutionResult.TryRemoveItem(resultObtainingToken, out executionResult);
        }

        private WorkflowExecutionResult BuildFrom(string resultObtainingToken, ComputationFinishedEvent computationFinishedEvent)
        {
            if (resultObtainingToken is null)
            {
                throw new ArgumentNullException(nameof(resultObtainingToken));
            }

            return new WorkflowExecutionResult(
                resultObtainingToken: resultObtainingToken,
                eventId: computationFinishedEvent.EventId,
                finishedTime: computationFinishedEvent.Timestamp,
                spaceName: computationFinishedEvent.SpaceName, 
                runResult: computationFinishedEvent.Result);
        }

        public WorkflowExecutionResult Process(ComputationFinishedEvent computationFinishedEvent)
        {
            if (computationFinishedEvent is null)
            {
                throw new ArgumentNullException(nameof(computationFinishedEvent));
            }

            // The 36-character text form of a fresh GUID is UTF-8 encoded and turned into URL-safe
            // Base64, giving a token that can go in a URL. Each call yields a new token.
            string resultObtainingToken 
                = ConvertHelper.ToBase64StringUrlSafe(Encoding.UTF8.GetBytes(Guid.NewGuid().ToString()));

            // The event's Timestamp becomes FinishedTime, which also anchors the expiry set below.
            var workflowExecutionResult = BuildFrom(resultObtainingToken, computationFinishedEvent);

            // register result
            _workflowExecutionResult.AddOrUpdate(
                resultObtainingToken,
                workflowExecutionResult,
                workflowExecutionResult.FinishedTime + _recordTTL);

            return workflowExecutionResult;
        }
    }
}
