/*
 * Edits a folder-copy command through a source path box, a destination path box and an option
 * list. The constructor sets up the boxes, and ShowProperties fills them from the command.
 * GetPropertyChanges then reports each value that differs from the command, and Apply writes all
 * three back. Both path boxes share one browse callback, and their input mode is refreshed through
 * OnContentReady once values are shown.
 */
namespace Views;

using System;
using Morph.CSContracts;
using Morph.CSContracts.Commands;


internal sealed partial class CopyFolderEditor : PropertyEditorBase2 {
    
    /// <summary>
    /// CopyFolderEditor Constructor
    /// </summary>
    public CopyFolderEditor(Morph.CSContracts.Commands.SharePointCommandCopyFolder command) : 
            base(command) {
        this.InitializeComponent();
        // Each path box drops its list option and gets a picker whose callback is BrowsePath,
        // which passes the box's text on to ShowFileBrowser.
        this.sourcePathBox.HideListOption();
        this.sourcePathBox.ShowInputPicker(Morph.Global.GetImageSource(StringTable.ResolveString(548614978)), StringTable.ResolveString(548614936), new System.Func<string, string>(this.BrowsePath));
        this.destinationPathBox.HideListOption();
        this.destinationPathBox.ShowInputPicker(Morph.Global.GetImageSource(StringTable.ResolveString(548614978)), StringTable.ResolveString(548614936), new System.Func<string, string>(this.BrowsePath));
        // The option list is filled from CopyFolderExistsOption, with null as the exception
        // argument. Its item order has to match the enum's underlying numbers, because the getter
        // and setter below convert directly between SelectedIndex and the enum.
        this.existsOptionBox.SetEnumOptionsExcept<Morph.CSContracts.CopyFolderExistsOption>(null);
    }
    
    public Morph.CSContracts.Commands.SharePointCommandCopyFolder GetCopyCommand() {
        return ((Morph.CSContracts.Commands.SharePointCommandCopyFolder)(this.GetCommand()));
    }
    
    /// <summary>
    /// The ShowProperties method populates the UI properties from the command data.
    /// </summary>
    public override void ShowProperties() {
        this.SetSourcePath(this.GetCopyCommand().FolderPath.Clone());
        this.SetDestinationPath(this.GetCopyCommand().DestinationPath.Clone());
        this.SetExistsOption(this.GetCopyCommand().CopyFolderExistsOption);
        // Called last, so both path boxes already hold their values when they switch input mode
        // according to HasBrowser.
        this.OnContentReady();
    }
    
    /// <summary>
    /// The GetPropertyChanges method gets the details of property changes by comparing the UI values against the original properties.
    /// </summary>
    public override void GetPropertyChanges(NamedItemCollection collector) {
        // Each difference is recorded against the command with a label, the command's value and
        // the box's value. Paths compare with Equals and the option compares as an enum, so
        // unchanged values add nothing.
        if (!this.GetSourcePath().Equals(this.GetCopyCommand().FolderPath)) {
            collector.AddItem(this.GetCopyCommand(), StringTable.ResolveString(548607414), this.GetCopyCommand().FolderPath, this.GetSourcePath());
        }
        if (!this.GetDestinationPath().Equals(this.GetCopyCommand().DestinationPath)) {
            collector.AddItem(this.GetCopyCommand(), StringTable.ResolveString(548542971), this.GetCopyCommand().DestinationPath, this.GetDestinationPath());
        }
        if (this.GetExistsOption() != this.GetCopyCommand().CopyFolderExistsOption) {
            collector.AddItem(this.GetCopyCommand(), StringTable.ResolveString(548542949), this.GetCopyCommand().CopyFolderExistsOption, this.GetExistsOption());
        }
    }
    
    /// <summary>
    /// The Apply method updates the command with the values shown in the UI.
    /// </summary>
    public override void Apply() {
        this.GetCopyCommand().FolderPath = this.GetSourcePath();
        this.GetCopyCommand().DestinationPath = this.GetDestinationPath();
        this.GetCopyCommand().CopyFolderExistsOption = this.GetExistsOption();
    }
    
    /// <summary>
    /// Both path boxes switch input mode depending on whether a browser is available.
    /// </summary>
    public override void OnContentReady() {
        this.sourcePathBox.SetInputDateMode(this.HasBrowser());
        this.destinationPathBox.SetInputDateMode(this.HasBrowser());
    }
    
    private string BrowsePath(string path) {
        return this.ShowFileBrowser(path, false, false);
    }
    
    private Morph.CSContracts.TypifiedText GetSourcePath() {
        return this.sourcePathBox.TypifiedText;
    }
    
    private void SetSourcePath(Morph.CSContracts.TypifiedText value) {
        // Both path boxes are bound with the same GetFirstInput argument.
        this.sourcePathBox.SetValueWithColumns(value, this.GetFirstInput());
    }
    
    private Morph.CSContracts.TypifiedText GetDestinationPath() {
        return this.destinationPathBox.TypifiedText;
    }
    
    private void SetDestinationPath(Morph.CSContracts.TypifiedText value) {
        this.destinationPathBox.SetValueWithColumns(value, this.GetFirstInput());
    }
    
    private Morph.CSContracts.CopyFolderExistsOption GetExistsOption() {
        // Casts the selected position directly: index 0 yields the enum value 0, and a list with
        // nothing selected (index -1) yields an unnamed value of -1.
        return ((Morph.CSContracts.CopyFolderExistsOption)(this.existsOptionBox.SelectedIndex));
    }
    
    private void SetExistsOption(Morph.CSContracts.CopyFolderExistsOption value) {
        this.existsOptionBox.SelectedIndex = ((int)(value));
    }
}
