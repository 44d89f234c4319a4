using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// One warning entry; Timestamp stays a string exactly as the server sent it.
  /// </summary>
  [DataContract]
  public sealed class WarningsCollectionItemDto
  {
        private string qeh;

        private string qei;

        private string qej;

    public WarningsCollectionItemDto()
    {
    }

    [DataMember(Name = "message")]
    public string Message
    {
            get { return this.qeh; }

            set { this.qeh = value; }
        }

    [DataMember(Name = "location")]
    public string Location
    {
            get { return this.qei; }

            set { this.qei = value; }
        }

    [DataMember(Name = "timestamp")]
    public string Timestamp
    {
            get { return this.qej; }

            set { this.qej = value; }
        }
    }
}
