/*
 * Declares a handler with separate calls to initialise it with a feature, space and execution
 * identifier, to attach a feedback channel, to enqueue messages asynchronously and to dispose it,
 * plus the abstract serializable message base carrying that identifier.
 */
#pragma warning disable CS1591

namespace Morph.Server.FSLogic.WebHooks;

using System;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.Interfaces;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

    public interface IWebTaskExecutionHandler
    {

        Task EnqueueMessageAsync(WebTaskExecutionHandlerMessage request);

        void SetFeedbackChannel(IWebTaskExecutionFeedbackChannel webTaskExecutionFeedbackChannel);

        /// <summary>
        /// Declared directly rather than through IDisposable, so callers must call it explicitly.
        /// </summary>
        void Dispose();

        void Init(IWebAutomationFeature webAutomationFeature, IServerSpace space, GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn);
    }

    [Serializable]
    public abstract class WebTaskExecutionHandlerMessage
    {
        internal GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn;
    }
