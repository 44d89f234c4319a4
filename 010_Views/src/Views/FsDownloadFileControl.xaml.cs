/*
 * Provides the property editor for a server download-file command, with a server file path, a
 * local folder and a choice of what to do when the file already exists. ShowProperties fills the
 * three inputs from the command. GetPropertyChanges records each value that differs from the
 * command. Apply writes all three values back. SetServerSession decides whether the server path
 * picker can open a server file browser.
 */
namespace Views
{
   using System;
   using System.Windows;
   using System.Windows.Controls;
   using Morph;
   using Morph.CSContracts;
   using Morph.CSContracts.Analysis;
   using Morph.CSContracts.Commands;
   using Morph.CSContracts.FileBrowser;
   using Morph.CSContracts.Localization;
   using Morph.DataDrivers.MorphServer;
   using Morph.Wpf.Common;
   using Morph.FileBrowser;

   /// <summary>
   /// Interaction logic for FsDownloadFileControl.xaml
   /// </summary>
   internal sealed partial class DownloadFileEditor2 : PropertyEditorBase
   {
      /// <summary>
      /// Holds a browser only while a live connection has been given to SetServerSession; otherwise
      /// it is null.
      /// </summary>
      private ServerFileBrowser fileBrowser;

      public DownloadFileEditor2()
      {
         InitializeComponent();

         this.serverFilePathBox.HideListOption();
         // The picker's callback gets the filter and returns the path chosen in the browser
         // dialog, or an empty string when there is no browser.
         this.serverFilePathBox.ShowInputPicker(Global.GetImageSource(Images.Find), "Open file...", (filter) =>
         {
            if (this.fileBrowser != null)
            {
               return FileBrowserDialog.ShowDialog(this.fileBrowser, filter, null, null, null, false, true, false, string.Empty, Window.GetWindow(this));
            }

            return string.Empty;
         });

         // The FileExistsOption property casts SelectedIndex straight to the enum, so this list
         // must hold the enum's values in their numeric order starting at zero.
         this.existsOptionBox.SetEnumOptionsExcept<FileExistsOption>(null);
      }

      /// <summary>
      /// The cast throws if the editor was given a command of another type.
      /// </summary>
      public MorphServerCommandDownloadFile GetDownloadCommand() => (MorphServerCommandDownloadFile)this.GetCommand();

      public override void ShowProperties()
      {
         FileServerPath = GetDownloadCommand().ServerFilePath.Clone();
         LocalFolderPath = GetDownloadCommand().LocalFolderPath.Clone();
         FileExistsOption = GetDownloadCommand().FileExistsOption;
      }

      /// <summary>
      /// Adds one entry (command, property name, old value, new value) only for each input that
      /// differs, so nothing is added when nothing changed. It must run before Apply, because once
      /// Apply has run the command holds the same values.
      /// </summary>
      public override void GetPropertyChanges(NamedItemCollection propertyChanges)
      {
         if (!FileServerPath.Equals(this.GetDownloadCommand().ServerFilePath))
         {
            propertyChanges.AddItem(this.GetDownloadCommand(), nameof(MorphServerCommandDownloadFile.ServerFilePath), this.GetDownloadCommand().ServerFilePath, this.FileServerPath);
         }

         if (!LocalFolderPath.Equals(this.GetDownloadCommand().LocalFolderPath))
         {
            propertyChanges.AddItem(this.GetDownloadCommand(), nameof(MorphServerCommandDownloadFile.LocalFolderPath), this.GetDownloadCommand().LocalFolderPath, this.LocalFolderPath);
         }

         if (FileExistsOption != this.GetDownloadCommand().FileExistsOption)
         {
            propertyChanges.AddItem(this.GetDownloadCommand(), nameof(MorphServerCommandDownloadFile.FileExistsOption), this.GetDownloadCommand().FileExistsOption, this.FileExistsOption);
         }
      }

      /// <summary>
      /// Writes all three values without comparing, whether or not they changed.
      /// </summary>
      public override void Apply()
      {
         this.GetDownloadCommand().ServerFilePath = this.FileServerPath;
         this.GetDownloadCommand().LocalFolderPath = this.LocalFolderPath;
         this.GetDownloadCommand().FileExistsOption = this.FileExistsOption;
      }

      public override bool RequiresConnection => true;

      /// <summary>
      /// A null or dead connection clears the browser, so the picker's dialog returns an empty
      /// string until a live session is set.
      /// </summary>
      public override void SetServerSession(IServerConnection serverConnection)
      {
         if (serverConnection != null && serverConnection.IsAlive)
         {
            this.fileBrowser = new ServerFileBrowser(serverConnection, true, null);
            this.serverFilePathBox.SetInputDateMode(true);
         }
         else
         {
            this.fileBrowser = null;
            this.serverFilePathBox.SetInputDateMode(false);
         }
      }

      private TypifiedText FileServerPath
      {
         get => this.serverFilePathBox.TypifiedText;

         // The setter also hands the first input from GetFirstInput to the box along with the
         // value.
         set => this.serverFilePathBox.SetValueWithColumns(value, this.GetFirstInput());
      }

      private TypifiedPath LocalFolderPath
      {
         get => this.localFolderPicker.TypifiedPath;

         set => this.localFolderPicker.SetTypifiedPathWithColumnNames(value, this.GetFirstInput());
      }

      private FileExistsOption FileExistsOption
      {
        get => (FileExistsOption)this.existsOptionBox.SelectedIndex;

        set { this.existsOptionBox.SelectedIndex = (int)value; }
      }
   }
}
