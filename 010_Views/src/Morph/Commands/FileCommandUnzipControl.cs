/*
 * Lets a properties panel edit an unzip command's file path, target folder, create-folder flag and
 * file-exists choice. ShowProperties loads the command's values into the controls,
 * GetPropertyChanges records each control value that differs from the command's, and Apply writes
 * all four back. The private properties are the only link between those values and the widgets,
 * and no values are cached in fields, so every read goes to the controls.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.Commands;
using Morph.CSContracts.Commands;
using Morph.Controls;

namespace Morph.Commands
{
    internal partial class FileCommandUnzipControl : PropertiesPanelBase
    {
        public FileCommandUnzipControl(FileCommandUnzip command) : base(command)
        {
            InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            rsFileExistsOption.SetEnumOptionsExcept<FileExistsOptionWithRename>(null);
        }

        /// <summary>
        /// Casts the base panel's command again on every access instead of keeping a typed copy in
        /// a field.
        /// </summary>
        public FileCommandUnzip CastedCommand => (FileCommandUnzip) GetCommand();

        public override void ShowProperties()
        {
            FilePath = CastedCommand.FilePath.Clone();
            FolderPath = CastedCommand.FolderPath.Clone();
            CreateFolderIfDoesntExist = CastedCommand.CreateFolderIfDoesntExist;
            FileExistsOption = CastedCommand.FileExistsOption;
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Each differing value is added with the command, a resolved label, then the old value
            // before the new one; unchanged values add nothing, so an untouched panel adds no
            // entries. Paths are compared with Equals, the flag and enum with !=.
            if (!FilePath.Equals(CastedCommand.FilePath)) propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548603789), CastedCommand.FilePath, FilePath);
            if (!FolderPath.Equals(CastedCommand.FolderPath))
                propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548607414), CastedCommand.FolderPath, FolderPath);
            if (CreateFolderIfDoesntExist != CastedCommand.CreateFolderIfDoesntExist)
                propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548562414), CastedCommand.CreateFolderIfDoesntExist, CreateFolderIfDoesntExist);
            if (FileExistsOption != CastedCommand.FileExistsOption)
                propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548602873), CastedCommand.FileExistsOption, FileExistsOption);
        }

        /// <summary>
        /// Writes all four values back whether or not GetPropertyChanges found them changed.
        /// </summary>
        public override void Apply()
        {
            CastedCommand.FilePath = FilePath;
            CastedCommand.FolderPath = FolderPath;
            CastedCommand.CreateFolderIfDoesntExist = CreateFolderIfDoesntExist;
            CastedCommand.FileExistsOption = FileExistsOption;
        }

        private TypifiedPath FilePath
        {
            get => ctlFilePath.TypifiedPath;
            set => ctlFilePath.SetTypifiedPathWithColumnNames(value, GetFirstInput());
        }

        private TypifiedPath FolderPath
        {
            get => ctlFolderPath.TypifiedPath;
            set => ctlFolderPath.SetTypifiedPathWithColumnNames(value, GetFirstInput());
        }

        private bool CreateFolderIfDoesntExist
        {
            // Reading .Value needs the check box to hold true or false; a null (indeterminate)
            // state throws InvalidOperationException.
            get => chkCreateFolderIfDoesntExist.IsChecked.Value;
            set => chkCreateFolderIfDoesntExist.IsChecked = value;
        }

        private FileExistsOptionWithRename FileExistsOption
        {
            // With nothing selected, SelectedIndex is -1, which casts to a value outside the
            // enum's members.
            get => (FileExistsOptionWithRename) rsFileExistsOption.SelectedIndex;
            set => rsFileExistsOption.SelectedIndex = (int) value;
        }
    }
}
