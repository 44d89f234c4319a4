using System;
using Morph.CSContracts.Parameters;

internal abstract class ParameterEditorBase
{
    /// <summary>
    /// Private, so subscribers can only come and go through AddChangeHandler and
    /// RemoveChangeHandler.
    /// </summary>
    private event EventHandler? changed;

    public abstract ParameterCollection GetParameters();

    public abstract bool? ValidateParameters(ParameterCollection parameters);

    public abstract void SetParameters(ParameterCollection parameters);

    protected ParameterEditorBase()
    {
    }

    public void AddChangeHandler(EventHandler b)
    {
        this.changed += b;
    }

    public void RemoveChangeHandler(EventHandler b)
    {
        this.changed -= b;
    }

    protected void RaiseChanged(object b, EventArgs d)
    {
        // Does nothing when no handler is subscribed.
        this.changed?.Invoke(b, d);
    }
}
