/*
 * One result page of a user directory search: an array of matching items plus a HasMore flag.
 * Values has no initializer, so it can be null when the JSON omits it.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  public class UsersDirectorySearchResponseDto
  {
        private UsersDirectorySearchResultItemDto[] values;

        private bool hasMore;

    public UsersDirectorySearchResponseDto()
    {
    }

    [DataMember(Name = "values")]
    public UsersDirectorySearchResultItemDto[] Values
    {
            get { return this.values; }

            set { this.values = value; }
        }

    [DataMember(Name = "hasMore")]
    public bool HasMore
    {
            get { return this.hasMore; }

            set { this.hasMore = value; }
        }
    }
}
