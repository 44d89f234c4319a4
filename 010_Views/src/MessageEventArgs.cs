/// <summary>
/// Asks the handlers about a command by its name: a handler that knows the command sets whether it is on
/// (checked); nobody answering leaves it off.
/// </summary>
public sealed class MessageEventArgs : EventArgs
{
	private readonly string message;
	private bool isHandled;

	public MessageEventArgs(string message)
	{
		this.message = message;
	}

	/// <summary>
	/// The command name.
	/// </summary>
	public string GetMessage()
	{
		return message;
	}

	public bool IsHandled()
	{
		return isHandled;
	}

	public void SetHandled(bool value)
	{
		isHandled = value;
	}
}
