/*
 * Outcome of marking a message: positive values are ack or nack successes, and negative values are
 * failure reasons.
 */
namespace Morph.WebHook.ApiModels
{
    public enum MarkResultEnum
    {
        None = 0,
        SuccessAck = 1,
        SuccessNack = 2,
        MessageNotFound = -1,
        InvalidPopDateIsNull = -2,
        InvalidWebhook = -3,
        InvalidStatusRequested = -4,
        InternalServerError = -500,
    }
}
