using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// One name and value pair for a URL query string; no encoding happens here.
  /// </summary>
  [DataContract]
  public class UrlQueryParameterDto
  {
        private string qdz;

        private string qea;

    public UrlQueryParameterDto()
    {
    }

    [DataMember(Name = "name")]
    public string Name
    {
            get { return this.qdz; }

            set { this.qdz = value; }
        }

    [DataMember(Name = "value")]
    public string Value
    {
            get { return this.qea; }

            set { this.qea = value; }
        }
    }
}
