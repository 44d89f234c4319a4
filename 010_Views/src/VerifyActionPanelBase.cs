/*
 * Base for UserControl panels that edit a verification. The verification is fixed at construction,
 * and subclasses implement initialization, change application and reset. The base wires a change
 * watcher over Content and passes Content to an ActionContainer for property initialization.
 */
using System;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Actions.Verify;
using Morph.CSContracts.Localization;

/// <summary>
/// Base class for property panels of verification actions.
/// </summary>
internal abstract class VerifyActionPanelBase : UserControl
{
    private VerificationBase verification;
    private AppControlWatcher watcher;
    private ActionContainer actionContainer;

    public abstract void Initialize();

    public abstract void ApplyPropertyChanges(NamedItemCollection changes);

    public abstract void Reset();

    protected VerifyActionPanelBase(VerificationBase verification)
    {
        SetVerification(verification);
    }

    public VerificationBase GetVerification()
    {
        return verification;
    }

    private void SetVerification(VerificationBase value)
    {
        verification = value;
    }

    public MetaDataset GetFirstInput()
    {
        return GetVerification()?.Action?.FirstInput;
    }

    public VerifyAction Action
    {
        // Unlike GetFirstInput, this reads the verification directly, so it throws when no
        // verification was given.
        get { return GetVerification().Action; }
    }

    public virtual void OnShown()
    {
    }

    public void StartContentHost(Action<EventArgs> onChanged)
    {
        // Detaching first means repeated calls leave only the newest watcher attached to Content.
        StopContentHost();
        watcher = new AppControlWatcher(new object[] { Content }, onChanged, Array.Empty<string>());
        watcher.Attach();
    }

    public void StopContentHost()
    {
        watcher?.Detach();
    }

    public virtual ActionContainer GetActionContainer()
    {
        return actionContainer;
    }

    public virtual void SetActionContainer(ActionContainer value)
    {
        actionContainer = value;
        // Initialization runs only for a non-null container.
        actionContainer?.AutoInitializeProperties(Content);
    }

    protected string Localize(string text)
    {
        return Localizer.Localize(this, text);
    }
}
