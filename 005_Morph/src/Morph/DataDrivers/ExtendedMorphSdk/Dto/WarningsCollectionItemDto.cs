/*
 * Sealed data contract for one warning entry, with message, location and timestamp text. The
 * timestamp stays a string, so its format is whatever the JSON carried. Nothing here parses it or
 * orders entries by it.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  public sealed class WarningsCollectionItemDto
  {
        private string message;

        private string location;

        private string timestamp;

    public WarningsCollectionItemDto()
    {
    }

    [DataMember(Name = "message")]
    public string Message
    {
            get { return this.message; }

            set { this.message = value; }
        }

    [DataMember(Name = "location")]
    public string Location
    {
            get { return this.location; }

            set { this.location = value; }
        }

    [DataMember(Name = "timestamp")]
    public string Timestamp
    {
            get { return this.timestamp; }

            set { this.timestamp = value; }
        }
    }
}
