/*
 * Copies the public parts of a host key (fingerprint, public key bytes and generation date) and
 * leaves out the full private key, so they can be passed to the settings page.
 */
namespace Morph.Server.BusinessLogic.Model.SftpServer
{
	using System;

	/// <summary>
	/// Domain model for SFTP Server host key metadata.
	/// </summary>
	public class SftpServerHostKeyMetadata
	{
		public string PublicKeyHash { get; set; }
		public byte[] PublicKey { get; set; }
		public DateTime GenerationDate { get; set; }

		public SftpServerHostKeyMetadata(SftpServerHostKey sftpServerHostKey)
		{
			if (sftpServerHostKey == null)
				throw new ArgumentNullException("sftpServerHostKey");

			PublicKeyHash = sftpServerHostKey.PublicKeyHash;
			PublicKey = sftpServerHostKey.PublicKey;
			GenerationDate = sftpServerHostKey.GenerationDate;
		}
	}
}
