using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// Error text and location from a failed workflow run.
  /// </summary>
  [DataContract]
  public sealed class WorkflowResultErrorInfoDto
  {
        private string qfu;

        private string qfv;

    public WorkflowResultErrorInfoDto()
    {
    }

    [DataMember(Name = "description")]
    public string Description
    {
            get { return this.qfu; }

            set { this.qfu = value; }
        }

    [DataMember(Name = "location")]
    public string Location
    {
            get { return this.qfv; }

            set { this.qfv = value; }
        }
    }
}
