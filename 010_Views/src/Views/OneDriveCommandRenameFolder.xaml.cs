/*
 * Property page for a command that renames a OneDrive folder. It loads the command's folder path,
 * new name and two conflict options into input boxes and enum combos. Differences are reported as
 * notes, and Apply writes them back. Combo indices are cast directly to the option enums. The
 * folder box's input mode follows whether a file browser is available.
 */
namespace Views
{
   using System;
   using Morph;
   using Morph.CSContracts;
   using Morph.CSContracts.Commands;

   internal sealed partial class OneDriveRenameFolderPage
      : OneDriveControlBase
   {
      public OneDriveRenameFolderPage(OneDriveCommandRenameFolder morphCommand) : base(morphCommand)
      {
         InitializeComponent();

         FolderPathBox.HideListOption();
         // The picker hands the chosen path to BrowseForPath with both flags false.
         FolderPathBox.ShowInputPicker(Global.GetImageSource(ImageType.SmallFolder), "Path to folder on OneDrive", path => BrowseForPath(path, false, false));
         NewNameBox.HideListOption();
         NotFoundComboBox.SetEnumOptionsExcept<FolderNotFoundOption>(null);
         ExistsComboBox.SetEnumOptionsExcept<FolderConflictOption>(null);
      }

      /// <summary>
      /// Hides the base GetCommand with a typed cast; throws if the page was given another command
      /// type.
      /// </summary>
      public new OneDriveCommandRenameFolder GetCommand() => (OneDriveCommandRenameFolder)base.GetCommand();

      public override void ShowProperties()
      {
         // Clones are edited, so the command is untouched until Apply; the first input supplies
         // the columns offered.
         FolderPathBox.SetValueWithColumns(GetCommand().FolderPath.Clone(), GetFirstInput());
         NewNameBox.SetValueWithColumns(GetCommand().NewName.Clone(), GetFirstInput());
         NotFoundComboBox.SelectedIndex = (int)GetCommand().FolderNotFoundOption;
         ExistsComboBox.SelectedIndex = (int)GetCommand().FolderExistsOption;

         // Run last so the path box's input mode matches current browser availability.
         OnFileBrowserSet();
      }

      public override void GetPropertyChanges(NamedItemCollection notes)
      {
         if (!FolderPathBox.TypifiedText.Equals(GetCommand().FolderPath)) notes.AddItem(GetCommand(), "FolderPath", GetCommand().FolderPath, FolderPathBox.TypifiedText);
			if (!NewNameBox.TypifiedText.Equals(GetCommand().NewName)) notes.AddItem(GetCommand(), "NewName", GetCommand().NewName, NewNameBox.TypifiedText);
         // The option comparisons cast combo indices the same way Apply does, so item order must
         // match the enum values.
         if ((FolderNotFoundOption)NotFoundComboBox.SelectedIndex != GetCommand().FolderNotFoundOption) notes.AddItem(GetCommand(), "FolderNotFoundOption", GetCommand().FolderNotFoundOption, (FolderNotFoundOption)NotFoundComboBox.SelectedIndex);
			if ((FolderConflictOption)ExistsComboBox.SelectedIndex != GetCommand().FolderExistsOption) notes.AddItem(GetCommand(), "FolderExistsOption", GetCommand().FolderExistsOption, (FolderConflictOption)ExistsComboBox.SelectedIndex);
      }

      public override void Apply()
      {
	      GetCommand().FolderPath = FolderPathBox.TypifiedText;
  	      GetCommand().NewName = NewNameBox.TypifiedText;
         GetCommand().FolderNotFoundOption = (FolderNotFoundOption)NotFoundComboBox.SelectedIndex;
	      GetCommand().FolderExistsOption = (FolderConflictOption)ExistsComboBox.SelectedIndex;
      }
      /// <summary>
      /// Also called from ShowProperties; toggles the path box's input mode by HasFileBrowser.
      /// </summary>
      public override void OnFileBrowserSet()
      {
	      FolderPathBox.SetInputDateMode(HasFileBrowser());
      }
   }
}
