/// <summary>
/// Connection status; Unknown, the zero default, precedes NotConfigured, Connecting, Connected,
/// Failed.
/// </summary>
enum ConnectionState
{
	Unknown, NotConfigured, Connecting, Connected, Failed
}
