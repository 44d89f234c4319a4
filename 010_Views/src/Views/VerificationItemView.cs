using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions.Verify;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Interaction logic for VerificationItemView.xaml.
/// </summary>
internal sealed class VerificationItemView : ActionEditorBase2, System.Windows.Markup.IComponentConnector
{
    private bool contentLoaded;
    internal Border border;
    internal ConditionTextBox conditionText;
    internal RadioButtonGroup usageSelector;
    internal ImageButton editButton;

    /// <summary>
    /// Initializes a new instance of the <see cref="VerificationItemView"/> class.
    /// </summary>
    public VerificationItemView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Gets the verification condition.
    /// </summary>
    /// <returns>A <see cref="VerificationCondition"/> object.</returns>
    public new VerificationCondition GetCondition() => base.GetCondition();

    protected override void LoadState()
    {
        base.LoadState();

        conditionText.Text = GetCondition().DisplayText;
        usageSelector.ItemsText = GetCondition().IsUsedText + ResourceStrings.ResolveString(548617661) + GetCondition().IsUnusedText;
        SetUsed(GetCondition().IsUsed);

        UpdateEditButton();
    }

    /// <inheritdoc />
    public override void LogChanges(NamedItemCollection changes)
    {
        if (IsUsedSelected() != GetCondition().IsUsed)
            changes.AddItem(GetCondition(), ResourceStrings.ResolveString(548660214), GetCondition().IsUsed, IsUsedSelected());
        if (IsUsedSelected())
            base.LogChanges(changes);
    }

    public override void SaveState()
    {
        GetCondition().IsUsed = IsUsedSelected();
        if (IsUsedSelected())
            base.SaveState();
    }

    private void UpdateEditButton()
        => WpfUtil.EnableControls(IsUsedSelected(), editButton);

    private void OnUsageSelectionChanged(object sender, StringEventArgs e)
        => UpdateEditButton();

    private void OnEditClick(object sender, RoutedEventArgs e)
        => EditVerdict();        

    /// <summary>
    /// Determines the verification condition used.
    /// </summary>
    /// <returns><see langword="true"/> if the verification condition is used, otherwise <see langword="false"/>.</returns>
    public bool IsUsedSelected()
        => usageSelector.SelectedIndex == 0;

    /// <summary>
    /// Sets the verification condition used.
    /// </summary>
    public void SetUsed(bool used)
        => usageSelector.SelectedIndex = used ? 0 : 1;

    /// <summary>
    /// Determines whether the item is shown as selected.
    /// </summary>
    public bool IsSelected
    {
        get => ActionEditorBase2.HasBottomBorder(border);
        set => ActionEditorBase2.SetBottomBorder(border, value);
    }

    /// <summary>
    /// InitializeComponent
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.Runtime.CompilerServices.CompilerGenerated()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    public void InitializeComponent()
    {
        if (contentLoaded)
            return;

        contentLoaded = true;
        var resourceLocater = new System.Uri(ResourceStrings.ResolveString(548659435), System.UriKind.Relative);

        System.Windows.Application.LoadComponent(this, resourceLocater);
    }

    [System.Diagnostics.DebuggerNonUserCode()]
    [System.Runtime.CompilerServices.CompilerGenerated()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    internal System.Delegate CreateEventHandler(System.Type delegateType, string handler)
    {
        return System.Delegate.CreateDelegate(delegateType, this, handler);
    }

    /// <summary>
    /// Connect
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.Runtime.CompilerServices.CompilerGenerated()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
            case 1:
                this.border = ((System.Windows.Controls.Border)(target));
                return;

            case 2:
                this.conditionText = ((ConditionTextBox)(target));
                return;

            case 3:
                this.usageSelector = ((RadioButtonGroup)(target));
                this.usageSelector.SelectionChanged += this.OnUsageSelectionChanged;
                return;

            case 4:
                this.editButton = ((ImageButton)(target));
                this.editButton.Click += new System.Windows.RoutedEventHandler(this.OnEditClick);
                return;
        }
        this.contentLoaded = true;
    }
}
