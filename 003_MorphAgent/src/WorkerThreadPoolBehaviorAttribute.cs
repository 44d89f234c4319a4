/*
 * A WCF contract behavior, applied as an attribute on a service class, that routes every operation
 * dispatch through a single process-wide WorkerThreadPoolSynchronizer. WCF picks up service-class
 * attributes that implement IContractBehavior for each contract the class implements.
 * ApplyDispatchBehavior then sets that contract's DispatchRuntime.SynchronizationContext, so
 * invocations are posted to the synchronizer while UseSynchronizationContext stays at its default
 * of true.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

namespace Morph.Agent
{
    [AttributeUsage(AttributeTargets.Class)]
    public class WorkerThreadPoolBehaviorAttribute : Attribute, IContractBehavior
    {
        /// <summary>
        /// Static, so every contract and service carrying this attribute shares one synchronizer
        /// instance.
        /// </summary>
        private static WorkerThreadPoolSynchronizer synchronizer = new WorkerThreadPoolSynchronizer();

        void IContractBehavior.AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint,
            BindingParameterCollection bindingParameters)
        {
            // Nicht verwendet. Der Vollständigkeit halber implementiert.
        }

        /// <summary>
        /// Left empty: on the client side the behavior changes nothing.
        /// </summary>
        void IContractBehavior.ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint,
            ClientRuntime clientRuntime)
        {
        }

        /// <summary>
        /// Sets the dispatch runtime's SynchronizationContext to the shared worker thread pool
        /// synchronizer.
        /// </summary>
        void IContractBehavior.ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint,
            DispatchRuntime dispatchRuntime)
        {
            dispatchRuntime.SynchronizationContext = synchronizer;
        }

        void IContractBehavior.Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
            // Not needed.
        }
        
    }
}
