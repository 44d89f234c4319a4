/*
 * Property panel for a FileCommandZipListOfFiles command. ShowProperties fills a column selector,
 * an archive path control and a collision resolution option group from the command.
 * GetPropertyChanges adds an old/new entry for each of those three properties whose control value
 * differs from the command. Apply writes all three control values back onto the command without
 * comparing them first.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Actions;

namespace Views
{
    internal sealed partial class ZipFileListEditor : PropertiesPanelBase
    {
        public ZipFileListEditor(Morph.CSContracts.Commands.FileCommandZipListOfFiles command) : base (command)
        {
            this.InitializeComponent();
            // Fills the option group from the ZipFileCollisionResolution enum. The index-based
            // getter and setter below depend on the option order matching the enum's numeric
            // values.
            this.CollisionResolutionGroup.SetEnumOptionsExcept<Morph.CSContracts.ZipFileCollisionResolution>(null);
        }

        public new Morph.CSContracts.Commands.FileCommandZipListOfFiles GetCommand()
        {
            return ((Morph.CSContracts.Commands.FileCommandZipListOfFiles)( base.GetCommand()));
        }

        public override void ShowProperties()
        {
            // Column choices are the known column names of the action's first input, looked up
            // with the current column name, which is also the preselected value. The path control
            // gets a Clone of the command's path together with the first input.
            this.ColumnNameSelector.LoadItemsFromStrings(Morph.CSContracts.MetaDataset.GetKnownColumnNames(this.Action.FirstInput, this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName, false);
            this.SetArchivePath(this.GetCommand().ArchivePath.Clone());
            this.SetCollisionResolution(this.GetCommand().CollisionResolution);
        }

        /// <summary>
        /// Uses != for the column name and Equals for the path and resolution, and adds nothing for
        /// a property that is unchanged.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            if ((this.GetSelectedColumnName() != this.GetCommand().FileListColumnName))
            {
                changes.AddItem(this.GetCommand(), "FileListColumnName", this.GetCommand().FileListColumnName, this.GetSelectedColumnName());
            }
            if ((this.GetArchivePath().Equals(this.GetCommand().ArchivePath) == false))
            {
                changes.AddItem(this.GetCommand(), "ArchivePath", this.GetCommand().ArchivePath, this.GetArchivePath());
            }
            if ((this.GetCollisionResolution().Equals(this.GetCommand().CollisionResolution) == false))
            {
                changes.AddItem(this.GetCommand(), "CollisionResolution", this.GetCommand().CollisionResolution, this.GetCollisionResolution());
            }
        }

        public override void Apply()
        {
            this.GetCommand().FileListColumnName = this.GetSelectedColumnName();
            this.GetCommand().ArchivePath = this.GetArchivePath();
            this.GetCommand().CollisionResolution = this.GetCollisionResolution();
        }

        private string GetSelectedColumnName()
        {
            return this.ColumnNameSelector.SelectedValue;
        }

        private Morph.CSContracts.TypifiedPath GetArchivePath()
        {
            return this.ArchivePathControl.TypifiedPath;
        }

        private void SetArchivePath(Morph.CSContracts.TypifiedPath path)
        {
            this.ArchivePathControl.SetTypifiedPathWithColumnNames(path, this.GetFirstInput());
        }

        /// <summary>
        /// Casts the selected index straight to the enum, so index 2 becomes the member whose value
        /// is 2.
        /// </summary>
        public Morph.CSContracts.ZipFileCollisionResolution GetCollisionResolution()
        {
            return ((Morph.CSContracts.ZipFileCollisionResolution)(this.CollisionResolutionGroup.SelectedIndex));
        }

        public void SetCollisionResolution(Morph.CSContracts.ZipFileCollisionResolution resolution)
        {
            this.CollisionResolutionGroup.SelectedIndex = ((int)(resolution));
        }
    }
}
