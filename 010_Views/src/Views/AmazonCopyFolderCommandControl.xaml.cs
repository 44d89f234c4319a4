/*
 * Edits an Amazon S3 copy-folder command through a source path box, a destination path box and an
 * exists-option selector. Each lifecycle override first delegates to the shared CommandControl,
 * which handles the base S3 settings, and then handles the three copy-folder fields itself.
 * ShowProperties loads copies of the stored values into the controls, GetPropertyChanges reports
 * the fields whose edited value differs from the command, and Apply writes the control values
 * back. Whether the connection can be made decides the input mode of both path boxes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Morph;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System.Windows;
using Morph.Wpf.Common.Utils;
namespace Views;

/// <summary>
/// Command control used to copy a folder in Amazon S3 storage.
/// </summary>
internal sealed partial class AmazonCopyFolderCommandControl : AmazonCommandControlBase
{
   public AmazonCopyFolderCommandControl()
   {
      InitializeComponent();

      SourcePathBox.HideListOption();
      // The picker button calls BrowseForPath, so a path chosen in the remote browser fills the
      // box.
      SourcePathBox.ShowInputPicker( Global.GetImageSource( ResourceStrings.ResolveString( 548614978 ) ),
                                     ResourceStrings.ResolveString( 548542927 ),
                                     BrowseForPath );
      DestinationPathBox.HideListOption();
      DestinationPathBox.ShowInputPicker( Global.GetImageSource( ResourceStrings.ResolveString( 548614978 ) ),
                                          ResourceStrings.ResolveString( 548542927 ),
                                          BrowseForPath );

      // Setup copy folder exists option selector
      ExistsOptionBox.SetEnumOptionsExcept<CopyFolderExistsOption>( null );
   }

   /// <summary>
   /// Gets the current command being edited by the UI.
   /// </summary>
   public AmazonCommandCopyFolder GetCopyFolderCommand()
   {
      return (AmazonCommandCopyFolder)GetCommand();
   }

   public override void Initialize( AmazonCommandBase command, Project project, ActionContainer actionContainer )
   {
      base.Initialize( command, project, actionContainer );
      // The cast throws InvalidCastException unless the command derives from AmazonS3CommandBase.
      CommandControl.Initialize( (AmazonS3CommandBase)command, project, actionContainer );
   }

   public override void ShowProperties()
   {
      CommandControl.ShowProperties();

      // The boxes get clones, so the command keeps its stored paths until Apply and
      // GetPropertyChanges can compare the edits against them.
      SetSourcePath( GetCopyFolderCommand().FolderPath.Clone() );
      SetDestinationPath( GetCopyFolderCommand().DestinationPath.Clone() );
      SetExistsOption( GetCopyFolderCommand().CopyFolderExistsOption );

      // Run after loading so the boxes match the connection state that CommandControl has at this
      // moment.
      UpdatePathBoxes();
   }

   public override void GetPropertyChanges( NamedItemCollection changeList )
   {
      CommandControl.GetPropertyChanges( changeList );

      // A field is added only when its edited value differs, with the stored value first and the
      // edited value second.
      if( !GetSourcePath().Equals( GetCopyFolderCommand().FolderPath ) )
         changeList.AddItem( GetCopyFolderCommand(), ResourceStrings.ResolveString( 548607414 ), GetCopyFolderCommand().FolderPath, GetSourcePath() );
      if( !GetDestinationPath().Equals( GetCopyFolderCommand().DestinationPath ) )
         changeList.AddItem( GetCopyFolderCommand(), ResourceStrings.ResolveString( 548542971 ), GetCopyFolderCommand().DestinationPath, GetDestinationPath() );
      if( GetExistsOption() != GetCopyFolderCommand().CopyFolderExistsOption )
         changeList.AddItem( GetCopyFolderCommand(), ResourceStrings.ResolveString( 548542949 ), GetCopyFolderCommand().CopyFolderExistsOption, GetExistsOption() );
   }

   public override void Apply()
   {
      // The base S3 settings are written before the three copy-folder fields.
      CommandControl.Apply();
      GetCopyFolderCommand().FolderPath = GetSourcePath();
      GetCopyFolderCommand().DestinationPath = GetDestinationPath();
      GetCopyFolderCommand().CopyFolderExistsOption = GetExistsOption();
   }

   public override void Dispose()
   {
      CommandControl.Dispose();
   }

   /// <summary>
   /// Called when the S3 path boxes need to be updated.
   /// </summary>
   private void OnConnectionChanged( object _, EventArgs __ )
   {
      UpdatePathBoxes();
   }

   private void UpdatePathBoxes()
   {
      // Both boxes follow CommandControl.CanConnect, so they always switch together.
      SourcePathBox.SetInputDateMode( CommandControl.CanConnect );
      DestinationPathBox.SetInputDateMode( CommandControl.CanConnect );
   }

   /// <summary>
   /// Displays the remote file browser dialog.
   /// </summary>
   private string BrowseForPath( string path )
   {
      // The dialog opens at the box's current path, and its return value becomes the new path.
      return CommandControl.ShowFileBrowserDialog( path, false );
   }

   private TypifiedText GetSourcePath()
   {
      return SourcePathBox.TypifiedText;
   }

   private void SetSourcePath( TypifiedText path )
   {
      SourcePathBox.SetValueWithColumns( path, GetDatasetInput() );
   }

   private TypifiedText GetDestinationPath()
   {
      return DestinationPathBox.TypifiedText;
   }

   private void SetDestinationPath( TypifiedText path )
   {
      DestinationPathBox.SetValueWithColumns( path, GetDatasetInput() );
   }

   private CopyFolderExistsOption GetExistsOption()
   {
      // The selected index is cast straight to the enum, so the selector's item order must match
      // the enum's declaration order.
      return (CopyFolderExistsOption)ExistsOptionBox.SelectedIndex;
   }

   private void SetExistsOption( CopyFolderExistsOption option )
   {
      ExistsOptionBox.SelectedIndex = (int)option;
   }
}
