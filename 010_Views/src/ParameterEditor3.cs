/*
 * Base for parameter editors. LoadParameter stores a parameter and asks the subclass to show it,
 * while applying, validating and change checks are left to subclasses.
 */
using System;
using System.Windows.Controls;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;

/// <summary>
/// Base class for editors that show and apply the properties of a parameter.
/// </summary>
internal abstract class ParameterEditor3 : UserControl {
    private ParameterBase _parameter;

    public abstract void ShowProperties();

    public abstract void Apply();

    protected ParameterEditor3() {
    }

    public void LoadParameter(ParameterBase parameter) {
        _parameter = parameter;
        // A null parameter still replaces the stored one, but ShowProperties is not called for it.
        if (GetParameter() != null) {
            ShowProperties();
        }
    }

    /// <summary>
    /// By default every input is accepted and onInvalid is never called.
    /// </summary>
    public virtual bool Validate(Action onInvalid) {
        return true;
    }

    public virtual void OnPropertyChanged(string propertyName) {
    }

    public ParameterBase GetParameter() {
        return _parameter;
    }

    public virtual string Title => Localizer.Localize(ResourceStrings.ResolveString(548536192));

    public virtual bool HasChanges(ParameterBase parameter) {
        return false;
    }
}
