/*
 * A module parameter assignment: its name, its string value and the binding source of that value.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class AssignedModuleParameterDto
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }

        [DataMember(Name = "bindingSource")]
        public ModuleParameterBindingSourceDto BindingSource { get; set; }
    }
}
