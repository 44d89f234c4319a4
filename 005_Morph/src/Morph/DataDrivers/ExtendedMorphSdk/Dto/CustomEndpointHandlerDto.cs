/*
 * Binds a project path to an array of EndpointMethodDto entries, each naming a module, an HTTP
 * method and parameter bindings.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public sealed class CustomEndpointHandlerDto
    {
        [DataMember(Name = "projectPath")]
        public string ProjectPath { get; set; }

        [DataMember(Name = "methods")]
        public EndpointMethodDto[] Methods { get; set; }
    }
}
