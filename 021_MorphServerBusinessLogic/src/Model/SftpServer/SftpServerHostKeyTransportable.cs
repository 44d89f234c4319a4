namespace Morph.Server.BusinessLogic.Model.SftpServer
{
	/// <summary>
	/// Represent instance of host key prepared for transport between google protocol buffer based services.
	/// </summary>
	public class SftpServerHostKeyTransportable
	{
		/// <summary>
		/// Raw key file bytes, together with the MIME type and file name used when the key is
		/// handed out as a download.
		/// </summary>
		public byte[] Content { get; set; }
		public string MimeType { get; set; }
		public string FileName { get; set; }
	}
}
