using System;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// A gateway key pair exported as a file to download: its bytes, MIME type and file name (an F# record).
    /// </summary>
    [Serializable]
    public sealed class GatewayKeyPairTransportable
    {
        public GatewayKeyPairTransportable(byte[] bytes, string mimeType, string fileName)
        {
            this.Bytes = bytes;
            this.MimeType = mimeType;
            this.FileName = fileName;
        }

        public byte[] Bytes { get; }

        /// <summary>The exported file's content, the name the console's export actions read it by.</summary>
        public byte[] Content => this.Bytes;

        public string MimeType { get; }

        public string FileName { get; }
    }
}
