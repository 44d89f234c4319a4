using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// A single user match; any member may be null if the server omits it.
  /// </summary>
  [DataContract]
  public sealed class UsersDirectorySearchResultItemDto
  {
        private string qed;

        private string qee;

        private string qef;

        private string qeg;

    public UsersDirectorySearchResultItemDto()
    {
    }

    [DataMember(Name = "userId")]
    public string UserId
    {
            get { return this.qed; }

            set { this.qed = value; }
        }

    [DataMember(Name = "userName")]
    public string UserName
    {
            get { return this.qee; }

            set { this.qee = value; }
        }

    [DataMember(Name = "fullName")]
    public string FullName
    {
            get { return this.qef; }

            set { this.qef = value; }
        }

    [DataMember(Name = "email")]
    public string Email
    {
            get { return this.qeg; }

            set { this.qeg = value; }
        }
    }
}
