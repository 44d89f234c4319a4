/*
 * Acknowledgement outcome, Ack or Nack, with None as the zero default.
 */
namespace Morph.WebHook.ApiModels
{
    public enum AcknowledgedResult
    {
        None = 0,
        Ack,
        Nack
    }
}
