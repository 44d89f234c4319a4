/*
 * Wraps a single Guid under the JSON key "value" so that a task log reference travels as an
 * object.
 */
using Newtonsoft.Json;
using System;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    public class TaskLogReference
    {
        private Guid value;

        public TaskLogReference()
        {
        }

        [JsonProperty("value")]
        public Guid Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // The this. prefix is required because the field shares its name with the setter's
                // implicit value parameter.
                this.value = value;
            }
        }
    }
}
