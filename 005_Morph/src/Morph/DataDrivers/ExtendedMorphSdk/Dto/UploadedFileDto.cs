/*
 * Data contract for an uploaded file: its id, original file name and extension, content type and
 * an optional estimated size. Each property maps one private field to a lower-camel JSON member,
 * with no checks or conversion.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  public class UploadedFileDto
  {
        private string id;

        private string originalFileName;

        private string originalExtension;

        private string contentType;

        /// <summary>
        /// Nullable, so an unknown size stays distinct from zero. When null, it is written as JSON
        /// null instead of 0.
        /// </summary>
        private long? estimatedSize;

    public UploadedFileDto()
    {
    }

    [DataMember(Name = "id")]
    public string Id
    {
            get { return this.id; }

            set { this.id = value; }
        }

    [DataMember(Name = "originalFileName")]
    public string OriginalFileName
    {
            get { return this.originalFileName; }

            set { this.originalFileName = value; }
        }

    [DataMember(Name = "originalExtension")]
    public string OriginalExtension
    {
            get { return this.originalExtension; }

            set { this.originalExtension = value; }
        }

    [DataMember(Name = "contentType")]
    public string ContentType
    {
            get { return this.contentType; }

            set { this.contentType = value; }
        }

    [DataMember(Name = "estimatedSize")]
    public long? EstimatedSize
    {
            get { return this.estimatedSize; }

            set { this.estimatedSize = value; }
        }
    }
}
