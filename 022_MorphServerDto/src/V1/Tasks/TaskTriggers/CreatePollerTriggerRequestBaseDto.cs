/*
 * Abstract request for creating a polling trigger; subclasses choose the filter type, and the
 * shared trigger fields come from the base class.
 */
using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto.V1.Tasks.RunTimeLimit;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers
{
    public abstract class CreatePollerTriggerRequestBaseDto<TFilter> : CreateTriggerRequestBaseDto
        where TFilter : PollerFilterBaseDto
    {
        public TFilter Filter { get; set; }

        /// <summary>
        /// Data-annotation validation rejects names over 1000 characters.
        /// </summary>
        [MaxLength(1000)]
        public string ConnectorName { get; set; }

        public TaskTimeSpanDto PollingInterval { get; set; }
    }
}
