namespace Morph.DataDrivers.GoogleApi.Gmail;

/// <summary>
/// Maps Gmail API error responses. Gmail answers errors in the shared Google error form, so the message is
/// read as <see cref="GoogleSharedErrorService"/> reads it.
/// </summary>
public class GmailErrorService : GoogleSharedErrorService
{
}
