using System;

public sealed class ExceptionEventArgs2 : EventArgs
{
    private Exception _controlledException;
    private string _currentActionOutput = string.Empty;
    /// <summary>
    /// When no details are passed, the details become null rather than keeping the empty-string
    /// default.
    /// </summary>
    public ExceptionEventArgs2(Exception controlledException, string currentActionOutput = null)
    {
        SetException(controlledException);
        SetDetails(currentActionOutput);
    }
    public Exception GetException()
    {
        return _controlledException;
    }
    public void SetException(Exception value)
    {
        _controlledException = value;
    }
    public string GetDetails()
    {
        return _currentActionOutput;
    }
    public void SetDetails(string value)
    {
        _currentActionOutput = value;
    }
}
