/*
 * Holds the email address for a mailing-list subscription, empty by default.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
    public sealed class MaillistSubscribeRequest
    {
        public string Email { get; set; } = string.Empty;
    }
}
