using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// Describes a file already uploaded to the server.
  /// </summary>
  [DataContract]
  public class UploadedFileDto
  {
        private string qdu;

        private string qdv;

        private string qdw;

        private string qdx;

        private long? qdy;

    public UploadedFileDto()
    {
    }

    [DataMember(Name = "id")]
    public string Id
    {
            get { return this.qdu; }

            set { this.qdu = value; }
        }

    [DataMember(Name = "originalFileName")]
    public string OriginalFileName
    {
            get { return this.qdv; }

            set { this.qdv = value; }
        }

    [DataMember(Name = "originalExtension")]
    public string OriginalExtension
    {
            get { return this.qdw; }

            set { this.qdw = value; }
        }

    [DataMember(Name = "contentType")]
    public string ContentType
    {
            get { return this.qdx; }

            set { this.qdx = value; }
        }

    /// <summary>
    /// Nullable because the size is only an estimate and may be absent; null and zero mean
    /// different things.
    /// </summary>
    [DataMember(Name = "estimatedSize")]
    public long? EstimatedSize
    {
            get { return this.qdy; }

            set { this.qdy = value; }
        }
    }
}
