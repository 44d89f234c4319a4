/*
 * Contract for editors that get, set and validate a parameter collection. Listeners subscribe
 * through the add and remove methods, and subclasses notify them through RaiseChanged.
 */
using System;
using Morph.CSContracts.Parameters;

internal abstract class ParameterEditorBase
{
    private event EventHandler? changed;

    public abstract ParameterCollection GetParameters();

    public abstract bool? ValidateParameters(ParameterCollection parameters);

    public abstract void SetParameters(ParameterCollection parameters);

    protected ParameterEditorBase()
    {
    }

    public void AddChangeHandler(EventHandler handler)
    {
        this.changed += handler;
    }

    public void RemoveChangeHandler(EventHandler handler)
    {
        this.changed -= handler;
    }

    /// <summary>
    /// Does nothing when no handler is attached; the caller's sender is passed on unchanged.
    /// </summary>
    protected void RaiseChanged(object sender, EventArgs e)
    {
        this.changed?.Invoke(sender, e);
    }
}
