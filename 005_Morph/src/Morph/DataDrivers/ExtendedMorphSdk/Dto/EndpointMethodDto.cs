/*
 * Describes one method of a custom endpoint: a module name, an HTTP method string and the bindings
 * for that module's parameters.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{   
    [DataContract]
    public sealed class EndpointMethodDto
    {
        [DataMember(Name = "moduleName")]
        public string ModuleName { get; set; }

        [DataMember(Name = "httpMethod")]
        public string HttpMethod { get; set; }

        /// <summary>
        /// This array stays null when the JSON omits parameterBindings.
        /// </summary>
        [DataMember(Name = "parameterBindings")]
        public ModuleParameterBindingDto[] ParameterBindings { get; set; }
    }
}
