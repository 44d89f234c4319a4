/*
 * Request body that names a target type plus several id strings for spaces, tasks, web tasks and a
 * catalog entity. Every member is a plain string, and nothing here checks that the ids filled in
 * match the chosen target type.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  public class UploadConsumerDefinitionDto
  {
        /// <summary>
        /// Null until set. Like the other id fields, an unset value is written to JSON as null
        /// rather than left out.
        /// </summary>
        private string targetType;

        private string serverSpaceId;

        private string taskId;

        private string webSpaceId;

        private string webTaskId;

        private string catalogEntityId;

    public UploadConsumerDefinitionDto()
    {
    }

    [DataMember(Name = "targetType")]
    public string TargetType
    {
            get { return this.targetType; }

            set { this.targetType = value; }
        }

    [DataMember(Name = "serverSpaceId")]
    public string ServerSpaceId
    {
            get { return this.serverSpaceId; }

            set { this.serverSpaceId = value; }
        }

    [DataMember(Name = "taskId")]
    public string TaskId
    {
            get { return this.taskId; }

            set { this.taskId = value; }
        }

    [DataMember(Name = "webSpaceId")]
    public string WebSpaceId
    {
            get { return this.webSpaceId; }

            set { this.webSpaceId = value; }
        }

    [DataMember(Name = "webTaskId")]
    public string WebTaskId
    {
            get { return this.webTaskId; }

            set { this.webTaskId = value; }
        }

    [DataMember(Name = "catalogEntityId")]
    public string CatalogEntityId
    {
            get { return this.catalogEntityId; }

            set { this.catalogEntityId = value; }
        }

    /// <summary>
    /// String constants for TargetType. The nested class has no DataMember attribute, so it adds
    /// nothing to the JSON, and TargetType itself still accepts any string.
    /// </summary>
    public static class KnownTypes
    {
      public const string Task = "Task";

      public const string WebTask = "WebTask";

      public const string CatalogItem = "CatalogItem";
    }
    }
}
