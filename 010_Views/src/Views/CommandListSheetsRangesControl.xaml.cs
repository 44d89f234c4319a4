/*
 * Edits an ExcelCommandListSheetsRanges command through a mode combo box and an add-column toggle.
 * ShowPropertiesOverride copies the command's values into the controls, GetPropertyChanges reports
 * each value that differs from the command, and Apply writes the selections back. Throughout,
 * EnableAddColumnWithSheetPosition for the selected mode decides whether the toggle is enabled and
 * whether its value is reported or saved. When it returns false, the toggle is disabled and
 * unchecked.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;
using ComboBox = Morph.Controls.EnumComboBox;

namespace Views;

internal sealed class ExcelListSheetsRangesEditor : ExcelCommandEditor, System.Windows.Markup.IComponentConnector
{
	internal ComboBox modeComboBox;

	internal ToggleSwitch addColumnToggle;

	private bool contentLoaded;

	public ExcelListSheetsRangesEditor(ExcelCommandListSheetsRanges b) : base(b)
	{
		InitializeComponent();
	}
    
    /// <summary>
    /// Hides the base GetCommand with a typed version. The cast expects the base to hold the
    /// ExcelCommandListSheetsRanges given to the constructor.
    /// </summary>
    public new ExcelCommandListSheetsRanges GetCommand() { return (ExcelCommandListSheetsRanges)base.GetCommand(); }
	    
    public override void ShowPropertiesOverride()
    {
        this.SetMode(this.GetCommand().Mode);
        this.SetAddColumn(this.GetCommand().AddColumnWithSheetPosition);
        // Runs after both values are loaded. For a mode that disallows the column, the toggle then
        // ends disabled and unchecked, whatever the command stored.
        this.UpdateAddColumnToggle();
    }
    public override void GetPropertyChanges(NamedItemCollection b)
    {
        if (this.GetSelectedMode() != this.GetCommand().Mode)
        {
            b.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548611425), this.GetCommand().Mode, this.GetSelectedMode());
        }
        
        // The add-column change is reported only when the selected mode allows it, so a toggle
        // forced off by the mode never shows up as a change.
        if (ExcelCommandListSheetsRanges.EnableAddColumnWithSheetPosition(this.GetSelectedMode()) && this.GetAddColumn() != this.GetCommand().AddColumnWithSheetPosition)
        {
            b.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548561626), this.GetCommand().AddColumnWithSheetPosition, this.GetAddColumn());
        }
    }

    public override void Apply()
    {
        this.GetCommand().Mode = this.GetSelectedMode();
        // When the mode disallows the column, the command's stored AddColumnWithSheetPosition is
        // left as it was rather than set from the unchecked toggle.
        if (ExcelCommandListSheetsRanges.EnableAddColumnWithSheetPosition(this.GetSelectedMode()))
        {
            this.GetCommand().AddColumnWithSheetPosition = this.GetAddColumn();
        }
    }
    private void OnModeSelectionChanged(object b, global::System.Windows.Controls.SelectionChangedEventArgs d)
    {
        // Skips the update while the inherited isLoadingProperties flag is set;
        // ShowPropertiesOverride updates the toggle itself once both values are in place.
        if (!this.isLoadingProperties)
        {
            this.UpdateAddColumnToggle();
        }
    }
    
    private void UpdateAddColumnToggle()
    {
        WpfUtil.EnableControls(ExcelCommandListSheetsRanges.EnableAddColumnWithSheetPosition(this.GetSelectedMode()), new UIElement[] { this.addColumnToggle });
        if (!ExcelCommandListSheetsRanges.EnableAddColumnWithSheetPosition(this.GetSelectedMode()))
        {
            this.SetAddColumn(false);
        }
    }
    private ExcelCommandListSheetsRangesMode GetSelectedMode()
    {
        return this.modeComboBox.SelectedEnumValue<ExcelCommandListSheetsRangesMode>();
    }
    
    private void SetMode(ExcelCommandListSheetsRangesMode b)
    {
        this.modeComboBox.Initialize<ExcelCommandListSheetsRangesMode>(b, null);
    }
    private bool GetAddColumn()
    {
        // IsChecked.Value throws if the toggle is ever indeterminate; SetAddColumn only ever
        // stores true or false.
        return this.addColumnToggle.IsChecked.Value;
    }
    private void SetAddColumn(bool b)
    {
        this.addColumnToggle.IsChecked = new bool?(b);
    }

    /// <summary>
    /// Loads the XAML once; contentLoaded makes any later call return at once.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode, global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    public void InitializeComponent()
    {
        if (this.contentLoaded)
        {
            return;
        }

        this.contentLoaded = true;
        Uri b = new Uri(ResourceStrings.ResolveString(548561657), UriKind.Relative);
        Application.LoadComponent(this, b);
    }

    [global::System.Diagnostics.DebuggerNonUserCode, global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    internal Delegate CreateEventDelegate(Type b, string d)
    {
        return Delegate.CreateDelegate(b, this, d);
    }

    [global::System.Diagnostics.DebuggerNonUserCode, global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    void global::System.Windows.Markup.IComponentConnector.Connect(int b, object d)
    {
        // Connection ids 1 and 2 attach the mode combo box and the toggle; any other id only marks
        // the content as loaded.
        switch (b)
        {
            case 1:
                this.modeComboBox = (Morph.Controls.EnumComboBox) d;
                break;
            case 2:
                this.addColumnToggle = (ToggleSwitch) d;
                break;
            default:
                this.contentLoaded = true;
                break;
        }
    }
}
