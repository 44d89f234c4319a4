/*
 * Name and value pair for a URL query parameter. Both are plain strings with no encoding, so any
 * escaping must happen where the URL is built.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  public class UrlQueryParameterDto
  {
        private string name;

        private string value;

    public UrlQueryParameterDto()
    {
    }

    [DataMember(Name = "name")]
    public string Name
    {
            get { return this.name; }

            set { this.name = value; }
        }

    [DataMember(Name = "value")]
    public string Value
    {
            get { return this.value; }

            set { this.value = value; }
        }
    }
}
