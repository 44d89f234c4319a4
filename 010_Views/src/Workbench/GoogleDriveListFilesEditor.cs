/*
 * Edits a command that lists files in a remote folder: its folder path and its chosen file
 * columns. LoadFromCommand fills both controls from the command. CollectChanges compares them with
 * the command's current values, Validate checks the column choice, and Apply stores the control
 * values on the command. Path text is evaluated through ResolveText, which passes it to Evaluate
 * with both flags false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Workbench {
    
    
    /// <summary>
    /// GoogleDriveListFilesEditor
    /// </summary>
    internal sealed partial class GoogleDriveListFilesEditor : CommandEditorBase {
        
        public GoogleDriveListFilesEditor(Morph.CSContracts.Commands.GoogleDriveCommandListFiles p) : 
                base(p) {
            this.InitializeComponent();
            this.FolderPathBox.Setup();
            // The folder box is set up before it is configured, and it gets ResolveText as its
            // evaluator for path text.
            this.FolderPathBox.Configure(AppContext.GetString(Strings.Get(155880060)), Strings.Get(155852397), new System.Func<string, string>(this.ResolveText));
        }
        
        public Morph.CSContracts.Commands.GoogleDriveCommandListFiles GetCommand() {
            return ((Morph.CSContracts.Commands.GoogleDriveCommandListFiles)(this.GetEditedCommand()));
        }
        
        public override void LoadFromCommand() {
            this.SetFolderPath(this.GetCommand().RemoteFolderPath.Clone());
            this.ColumnsPicker.SetColumns<Morph.CSContracts.FileColumn, Morph.CSContracts.Actions.FileColumnCollection>(this.GetCommand().Columns, new Morph.CSContracts.FileColumn[] { Morph.CSContracts.FileColumn.Type });
            // RefreshFolderPath runs last, so the box's context is set after its path has been
            // loaded.
            this.RefreshFolderPath();
        }
        
        public override void CollectChanges(ChangeRecord e) {
            // The path is compared with its own Equals, while columns use SequenceEqual, so the
            // same columns in a different order count as a change.
            if ((this.GetFolderPath().Equals(this.GetCommand().RemoteFolderPath) == false)) {
                e.AddChange(this.GetCommand(), Strings.Get(155852344), this.GetCommand().RemoteFolderPath, this.GetFolderPath());
            }
            if ((this.GetCommand().Columns.SequenceEqual(this.GetSelectedColumns()) == false)) {
                e.AddChange(this.GetCommand(), Strings.Get(155882384), this.GetCommand().Columns, this.GetSelectedColumns());
            }
        }
        
        public override void Apply() {
            this.GetCommand().RemoteFolderPath = this.GetFolderPath();
            this.GetCommand().Columns = this.GetSelectedColumns();
        }
        
        public override bool Validate() {
            // Only the column choice can fail validation; this method places no condition on the
            // folder path.
            if (!this.ColumnsPicker.ValidateColumns(Strings.Get(155885090))) {
                return false;
            }
            return true;
        }
        
        public override void RefreshFolderPath() {
            this.FolderPathBox.SetContext(this.GetContext());
        }
        
        private string ResolveText(string value) {
            return this.Evaluate(value, false, false);
        }
        
        private Morph.CSContracts.TypifiedText GetFolderPath() {
            return this.FolderPathBox.TypifiedText;
        }
        
        private void SetFolderPath(Morph.CSContracts.TypifiedText value) {
            this.FolderPathBox.TypifiedText = value;
        }
        
        private Morph.CSContracts.Actions.FileColumnCollection GetSelectedColumns() {
            return this.ColumnsPicker.GetColumns<Morph.CSContracts.FileColumn, Morph.CSContracts.Actions.FileColumnCollection>();
        }
    }
}
