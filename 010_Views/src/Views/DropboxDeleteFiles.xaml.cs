/*
 * Edits a Dropbox delete-files command. The constructor fills the not-found options box.
 * ShowProperties copies the command's file-list column and not-found option into the two combo
 * boxes. GetPropertyChanges records each value that differs from the command as an old/new pair,
 * and Apply writes both values back. Between these calls, the combo selections are the editor's
 * only state.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Views
{
  internal sealed partial class DeleteFilesEditor2 : DropboxCommandControlBase
  {

    public DeleteFilesEditor2(DropboxCommandDeleteFiles command) : base(command)
    {
      InitializeComponent();
      // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
      comboFileNotFoundOptions.SetEnumOptionsExcept<FileNotFoundOption>(null);
    }

    public DropboxCommandDeleteFiles GetDeleteCommand() => (DropboxCommandDeleteFiles)GetCommand();

    public override void ShowProperties()
    {
      WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, uiElementNagAboutMissingData);

      // The current column name is passed twice: once to the known-name lookup and once as the
      // value to select.
      comboInputColumn.LoadItemsFromStrings( MetaDataset.GetKnownColumnNames(Action.FirstInput, GetDeleteCommand().FileListColumnName) , GetDeleteCommand().FileListColumnName, false);
      SelectWhatToDoIfNotFound(GetDeleteCommand().FileNotFoundOption);

      OnFileBrowserSet();
    }

    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
      // A value is added only when it differs, so an unchanged editor adds nothing to
      // propertyChanges.
      if (ComboFileColumnNameSelectedValue() != GetDeleteCommand().FileListColumnName)
        propertyChanges.AddItem(GetDeleteCommand(), ResourceStrings.ResolveString(548541275), GetDeleteCommand().FileListColumnName, ComboFileColumnNameSelectedValue());

      if (WhatToDoIfFileNotFound() != GetDeleteCommand().FileNotFoundOption)
        propertyChanges.AddItem(GetDeleteCommand(), ResourceStrings.ResolveString(548542621), GetDeleteCommand().FileNotFoundOption, WhatToDoIfFileNotFound());
    }

    public override void Apply()
    {
      GetDeleteCommand().FileListColumnName = ComboFileColumnNameSelectedValue();
      GetDeleteCommand().FileNotFoundOption = WhatToDoIfFileNotFound();
    }

    private string ComboFileColumnNameSelectedValue() => comboInputColumn.SelectedValue;

    /// <summary>
    /// The two helpers below convert between combo position and enum value by a plain cast in both
    /// directions, so the box order must match the enum order.
    /// </summary>
    private FileNotFoundOption WhatToDoIfFileNotFound() => (FileNotFoundOption)comboFileNotFoundOptions.SelectedIndex;
    private void SelectWhatToDoIfNotFound( FileNotFoundOption whatToDoIfFileNotFound ) => comboFileNotFoundOptions.SelectedIndex = (int)whatToDoIfFileNotFound;

  }
}
