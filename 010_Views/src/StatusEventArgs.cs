/// <summary>
/// Status event argument
/// </summary>
public sealed class StatusEventArgs : EventArgs
{
	private bool   isHandled;
	/// <summary>
	/// Starts empty rather than null, so GetMessage returns a string even after the parameterless
	/// constructor.
	/// </summary>
	private string message = string.Empty;

	public StatusEventArgs() { }

	public StatusEventArgs(string message)
	{
		SetMessage(message);
	}

	/// <summary>
	/// Status message value
	/// </summary>
	public string GetMessage()
	{
		return message;
	}

	public void SetMessage(string value)
	{
		message = value;
	}

	/// <summary>
	/// IsHandled value
	/// </summary>
	public bool GetIsHandled()
	{
		// Defaults to false until SetIsHandled is called.
		return isHandled;
	}

	public void SetIsHandled(bool value)
	{
		isHandled = value;
	}
}
