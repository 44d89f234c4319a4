using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// Tells the server which target an upload feeds; TargetType picks which of the id members apply.
  /// </summary>
  [DataContract]
  public class UploadConsumerDefinitionDto
  {
        private string qdo;

        private string qdp;

        private string qdq;

        private string qdr;

        private string qds;

        private string qdt;

    public UploadConsumerDefinitionDto()
    {
    }

    [DataMember(Name = "targetType")]
    public string TargetType
    {
            get { return this.qdo; }

            set { this.qdo = value; }
        }

    [DataMember(Name = "serverSpaceId")]
    public string ServerSpaceId
    {
            get { return this.qdp; }

            set { this.qdp = value; }
        }

    [DataMember(Name = "taskId")]
    public string TaskId
    {
            get { return this.qdq; }

            set { this.qdq = value; }
        }

    [DataMember(Name = "webSpaceId")]
    public string WebSpaceId
    {
            get { return this.qdr; }

            set { this.qdr = value; }
        }

    [DataMember(Name = "webTaskId")]
    public string WebTaskId
    {
            get { return this.qds; }

            set { this.qds = value; }
        }

    [DataMember(Name = "catalogEntityId")]
    public string CatalogEntityId
    {
            get { return this.qdt; }

            set { this.qdt = value; }
        }

    /// <summary>
    /// Values expected in TargetType; the member matching each type carries its id.
    /// </summary>
    public static class KnownTypes
    {
      public const string Task = "Task";

      public const string WebTask = "WebTask";

      public const string CatalogItem = "CatalogItem";
    }
    }
}
