using System;

/// <summary>
/// Event data carrying a message and a proceed flag; the flag starts as true, so handlers have to
/// clear it to stop.
/// </summary>
public sealed class MessageEventArgs2 : EventArgs
{
    private string _parameterName = string.Empty;
    private bool _parameterScrambleContent = true;
    public MessageEventArgs2()
    {
    }
    public MessageEventArgs2(string parameterName)
    {
        SetMessage(parameterName);
    }
    public string GetMessage()
    {
        return _parameterName;
    }
    public void SetMessage(string value)
    {
        _parameterName = value;
    }
    public bool GetProceed()
    {
        return _parameterScrambleContent;
    }
    public void SetProceed(bool value)
    {
        _parameterScrambleContent = value;
    }
}
