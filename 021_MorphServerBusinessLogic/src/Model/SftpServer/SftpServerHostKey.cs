/*
 * Holds an SFTP server host key as the full private key bytes together with its public key,
 * fingerprint string, algorithm name and generation date. Instances are created only through the
 * two static factories: NewFromSshKey takes a Rebex SshPrivateKey, and NewFromXml reads the
 * attributes that ToXml writes, so a key can be stored as XML and restored. ToSshKey rebuilds the
 * Rebex key from the stored full key with no password, and GetMetadata hands out only the public
 * parts.
 */
namespace Morph.Server.BusinessLogic.Model.SftpServer
{
	using System;
	using System.Xml.Linq;
	using Morph.CSContracts.Util;
	using Rebex.Net;

	/// <summary>
	/// Domain model - SFTP Server Host Key.
	/// </summary>
	public class SftpServerHostKey
	{
		/// <summary>
		/// Full private key bytes are not exposed by any property; they leave the object only
		/// through ToXml and ToSshKey.
		/// </summary>
		private readonly byte[] _FullKey;
		public byte[] PublicKey { get; }
		public string PublicKeyHash { get; }
		public string KeyAlgorithm { get; }
		public DateTime GenerationDate { get; }

		private SftpServerHostKey(
			byte[] fullKey,
			byte[] publicKey,
			string publicKeyHash,
			string keyAlgorithm,
			DateTime generationDate)
		{
			this._FullKey = fullKey;
			PublicKey = publicKey;
			PublicKeyHash = publicKeyHash;
			KeyAlgorithm = keyAlgorithm;
			GenerationDate = generationDate;
		}

		public SftpServerHostKeyMetadata GetMetadata()
		{
			return new SftpServerHostKeyMetadata(this);
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		public XElement ToXml(string name)
		{
			// Both byte arrays are stored as base64 and the date in ISO 8601 form; the Version
			// attribute is written here but NewFromXml does not read it.
			return new XElement(name,
				new XAttribute("Version", 1),
				new XAttribute("FullKey", Convert.ToBase64String(this._FullKey)),
				new XAttribute("PublicKey", Convert.ToBase64String(PublicKey)),
				new XAttribute("PublicKeyHash", PublicKeyHash),
				new XAttribute("KeyAlgorithm", KeyAlgorithm),
				new XAttribute("GenerationDate", DateTimeUtil.ToISO8601Date(GenerationDate))
			);
		}

		public static SftpServerHostKey NewFromXml(XElement data)
		{
			return new SftpServerHostKey(
				fullKey: Convert.FromBase64String(XmlUtil.GetXAttributeValue(data, "FullKey", true)),
                publicKey: Convert.FromBase64String(XmlUtil.GetXAttributeValue(data, "PublicKey", true)),
				publicKeyHash: XmlUtil.GetXAttributeValue(data, "PublicKeyHash", true),
				keyAlgorithm: XmlUtil.GetXAttributeValue(data, "KeyAlgorithm", true),
				generationDate: DateTimeUtil.ParseISO8601Date(XmlUtil.GetXAttributeValue(data, "GenerationDate", true))
			);
		}

		public static SftpServerHostKey NewFromSshKey(
			SshPrivateKey sshPrivateKey,
			DateTime generationDate)
		{
			return new SftpServerHostKey(
				fullKey: sshPrivateKey.GetPrivateKey(),
				publicKey: sshPrivateKey.GetPublicKey(),
				publicKeyHash: sshPrivateKey.Fingerprint.ToString(),
				keyAlgorithm: sshPrivateKey.KeyAlgorithm.ToString(),
				generationDate: generationDate);
		}

		public SshPrivateKey ToSshKey()
		{
			return new SshPrivateKey(this._FullKey, password: null);
		}
	}
}
