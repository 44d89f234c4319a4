/*
 * Wraps a single Guid under the JSON key "value" so that a task session travels as an object.
 */
using Newtonsoft.Json;
using System;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    public class TaskSession
    {
        private Guid value;

        public TaskSession()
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
                // The this. prefix tells the field apart from the setter's implicit value
                // parameter of the same name.
                this.value = value;
            }
        }
    }
}
