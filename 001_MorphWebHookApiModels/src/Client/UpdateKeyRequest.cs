/*
 * Carries a replacement encryption key together with a test message and its signature.
 */
using Morph.WebHook.ApiModels.WebTask;
using System.ComponentModel.DataAnnotations;

namespace Morph.WebHook.ApiModels.Client
{
	public class UpdateKeyRequest
	{
		public EncryptionKey Key { get; set; }

		public string TestMessage { get; set; }
		public string TestSignature { get; set; }
	}
}
