/*
 * Sealed data contract for a single user in a directory search result, holding the user id, user
 * name, full name and email as strings. It only maps fields to JSON members. Any member missing
 * from the JSON stays null after reading, so callers should check each value before use.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  public sealed class UsersDirectorySearchResultItemDto
  {
        private string userId;

        private string userName;

        private string fullName;

        private string email;

    public UsersDirectorySearchResultItemDto()
    {
    }

    [DataMember(Name = "userId")]
    public string UserId
    {
            get { return this.userId; }

            set { this.userId = value; }
        }

    [DataMember(Name = "userName")]
    public string UserName
    {
            get { return this.userName; }

            set { this.userName = value; }
        }

    [DataMember(Name = "fullName")]
    public string FullName
    {
            get { return this.fullName; }

            set { this.fullName = value; }
        }

    [DataMember(Name = "email")]
    public string Email
    {
            get { return this.email; }

            set { this.email = value; }
        }
    }
}
