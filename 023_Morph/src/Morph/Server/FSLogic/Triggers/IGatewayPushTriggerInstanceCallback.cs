using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers
{
    /// <summary>
    /// Trigger instances use this to report task starts, failures and model changes.
    /// </summary>
    public interface IGatewayPushTriggerInstanceCallback
    {
        /// <summary>
        /// This raises the task-bound event for the given trigger model.
        /// </summary>
        ValueTask RaiseBoundTask(TriggerDataModel obj);

        /// <summary>
        /// Constructs and asynchronously emits a <see cref="TriggerTaskFailedEvent"/>.
        /// </summary>
        ValueTask RaiseTaskBoundTriggerFailedEvent(TriggerSourceConfiguration configuration, TriggerDataModel model,
            string error);

        /// <summary>
        /// Notifies the feature that the trigger's data model has changed.
        /// </summary>
        /// <param name="model"></param>
        ValueTask NotifyModelChanged(TriggerDataModel model);

    }
}
