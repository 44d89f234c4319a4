/*
 * Lets a properties panel edit a zip-folder command's source folder, include-folder-itself flag
 * and archive path. ShowProperties loads the command's values into the controls,
 * GetPropertyChanges adds an entry for each control value that differs from the command's, and
 * Apply copies all three back. The private properties read and write the widgets directly, so the
 * public methods share no state besides the controls.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Controls;

namespace Morph.Commands
{
    internal partial class FileCommandZipFolderControl : PropertiesPanelBase
    {
        public FileCommandZipFolderControl(FileCommandZipFolder command) : base(command)
        {
            InitializeComponent();
        }

        public FileCommandZipFolder CastedCommand => (FileCommandZipFolder) GetCommand();

        public override void ShowProperties()
        {
            FolderPath = CastedCommand.FolderPath.Clone();
            IncludeFolderItself = CastedCommand.IncludeFolderItself;
            ArchivePath = CastedCommand.ArchivePath.Clone();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Each entry holds the command, a resolved label, the old value, then the new one. The
            // folder label comes from the same resource id as the unzip panel's folder entry.
            if (!FolderPath.Equals(CastedCommand.FolderPath)) propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548607414), CastedCommand.FolderPath, FolderPath);
            if (IncludeFolderItself != CastedCommand.IncludeFolderItself) propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548562176), CastedCommand.IncludeFolderItself, IncludeFolderItself);
            if (!ArchivePath.Equals(CastedCommand.ArchivePath)) propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548562257), CastedCommand.ArchivePath, ArchivePath);
        }

        public override void Apply()
        {
            CastedCommand.FolderPath = FolderPath;
            CastedCommand.IncludeFolderItself = IncludeFolderItself;
            CastedCommand.ArchivePath = ArchivePath;
        }

        private TypifiedPath FolderPath
        {
            get => ctlFolderPath.TypifiedPath;
            set => ctlFolderPath.SetTypifiedPathWithColumnNames(value, GetFirstInput());
        }

        private bool IncludeFolderItself
        {
            // .Value throws when the check box is indeterminate, so it must hold true or false
            // here.
            get => chkIncludeFolderItself.IsChecked.Value;
            set => chkIncludeFolderItself.IsChecked = value;
        }

        private TypifiedPath ArchivePath
        {
            get => ctlArchivePath.TypifiedPath;
            set => ctlArchivePath.SetTypifiedPathWithColumnNames(value, GetFirstInput());
        }
    }
}
