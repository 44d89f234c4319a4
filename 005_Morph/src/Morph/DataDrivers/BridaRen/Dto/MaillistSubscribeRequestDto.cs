/*
 * Carries one email for a mail list subscription; it defaults to empty rather than null.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
	public sealed class MaillistSubscribeRequestDto
	{
		private string email = string.Empty;

		public MaillistSubscribeRequestDto()
		{

		}

		public string Email { get => email; set => email = value; }
	}
}
