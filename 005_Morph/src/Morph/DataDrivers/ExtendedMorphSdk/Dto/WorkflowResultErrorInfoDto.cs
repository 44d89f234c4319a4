/*
 * Sealed data contract for a workflow error: a description and a location. Both are strings and
 * stay null when the JSON leaves them out.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  public sealed class WorkflowResultErrorInfoDto
  {
        private string description;

        private string location;

    public WorkflowResultErrorInfoDto()
    {
    }

    [DataMember(Name = "description")]
    public string Description
    {
            get { return this.description; }

            set { this.description = value; }
        }

    [DataMember(Name = "location")]
    public string Location
    {
            get { return this.location; }

            set { this.location = value; }
        }
    }
}
