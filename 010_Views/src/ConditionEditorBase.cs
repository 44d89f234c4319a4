using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;

/// <summary>
/// Base for condition editors; the condition, its token and the item names are all reached through
/// the owning item control and are null when that is null.
/// </summary>
internal abstract class ConditionEditorBase : UserControl
{
    private ConditionItemControl context;
    private EventHandler conditionChanged;
    private EventHandler validated;
    private EventHandler reset;
    private EventHandler refreshed;
    private ErrorEventHandler errorRaised;

    public ConditionEditorBase(ConditionItemControl context)
    {
        SetContext(context);
    }

    public ConditionItemControl GetContext()
    {
        return context;
    }

    private void SetContext(ConditionItemControl value)
    {
        context = value;
    }

    public IEnumerable<string> GetContextItems()
    {
        return GetContext()?.GetColumnNames();
    }

    public virtual void ShowProperties()
    {
    }

    public ConditionToken GetConditionToken()
    {
        // Null context yields a null token, and a null token yields a null condition, so every
        // accessor below tolerates a missing context.
        if (GetContext() == null)
        {
            return null;
        }
        return GetContext().GetToken();
    }

    public ConditionBase GetCondition()
    {
        if (GetConditionToken() == null)
        {
            return null;
        }
        return GetConditionToken().Condition;
    }

    public bool HasWarning()
    {
        // A warning counts only when the text is non-empty; a null or empty warning string is
        // treated as no warning.
        return GetCondition() != null && !string.IsNullOrEmpty(GetCondition().Warning);
    }

    /// <summary>
    /// Always returns a list, empty when the override adds nothing, never null.
    /// </summary>
    public StringListEx CollectValidation()
    {
        StringListEx errors = new StringListEx();
        ValidateOverride(errors);
        return errors;
    }

    public virtual void MakeReadOnly(bool readOnly)
    {
    }

    public virtual void ValidateOverride(StringListEx errors)
    {
    }

    /// <summary>
    /// Null here means the editor has no values of its own.
    /// </summary>
    public virtual ConditionValue[] GetValues()
    {
        return null;
    }

    public virtual void SetValues(ConditionValue[] values)
    {
    }

    public virtual void ReloadValues()
    {
    }

    /// <summary>
    /// Events are held in private delegates and exposed through add and remove methods; raising
    /// with no subscribers is a no-op.
    /// </summary>
    public void AddConditionChanged(EventHandler handler)
    {
        conditionChanged += handler;
    }

    public void RemoveConditionChanged(EventHandler handler)
    {
        conditionChanged -= handler;
    }

    public void AddValidated(EventHandler handler)
    {
        validated += handler;
    }

    public void RemoveValidated(EventHandler handler)
    {
        validated -= handler;
    }

    public void AddReset(EventHandler handler)
    {
        reset += handler;
    }

    public void RemoveReset(EventHandler handler)
    {
        reset -= handler;
    }

    public void AddRefreshed(EventHandler handler)
    {
        refreshed += handler;
    }

    public void RemoveRefreshed(EventHandler handler)
    {
        refreshed -= handler;
    }

    public void AddErrorRaised(ErrorEventHandler handler)
    {
        errorRaised += handler;
    }

    public void RemoveErrorRaised(ErrorEventHandler handler)
    {
        errorRaised -= handler;
    }

    protected virtual void OnConditionChanged(EventArgs e)
    {
        conditionChanged?.Invoke(this, e);
    }

    protected virtual void OnValidated(EventArgs e)
    {
        validated?.Invoke(this, e);
    }

    protected virtual void OnReset(EventArgs e)
    {
        reset?.Invoke(this, e);
    }

    protected virtual void OnRefreshed(EventArgs e)
    {
        refreshed?.Invoke(this, e);
    }

    protected virtual void OnErrorRaised(ExceptionEventArgs2 e)
    {
        errorRaised?.Invoke(this, e);
    }

    protected virtual void OnErrorRaised(Exception exception, string message)
    {
        OnErrorRaised(new ExceptionEventArgs2(exception, message));
    }
}
