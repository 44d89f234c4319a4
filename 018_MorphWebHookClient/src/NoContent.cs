namespace Morph.WebHook.Client
{
	/// <summary>
	/// Request type of a call that sends no body.
	/// </summary>
	public sealed class NoContentRequest
	{
	}

	/// <summary>
	/// Result type of a call whose response has no body.
	/// </summary>
	public sealed class NoContentResult
	{
	}
}
