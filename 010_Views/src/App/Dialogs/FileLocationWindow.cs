/*
 * Shows a non-modal window for one file location, where the user enters a name, confirms it and
 * then starts an operation on that location. Setting Location (or the search text) calls the
 * overridden hooks, which refresh the header and then UpdateVisibility; that method is the one
 * place that decides which controls show. Each state change below ends by calling it again. The
 * button handlers route to Confirm, to GoBack or to CloseDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using Morph.Controls;
using Morph.DataDrivers.FileManager.Locations;
using Morph.Global.Configuration;


namespace App.Dialogs
{
    internal sealed partial class FileLocationWindow: BaseWindow
    {
		public FileLocationWindow()
		{
			InitializeComponent();

			searchBox.EnableDragDrop( null, false );
		}



// METHOD IMPLEMENTATION...
		protected override void OnLocationChanged()
		{
			// Refresh the header first, then visibility, so the header shows the new location when
			// it becomes visible.
			locationHeader.SetLocation( Location );
			UpdateVisibility();
		}



		protected override void UpdateVisibility()
		{
			// Message() decides between two layouts. When it is true, the header, confirm button,
			// title and name box are hidden and the search box and second button are shown. When
			// it is false, OriginalLabels() then chooses between the name-entry controls and the
			// value label and prompt.
			WpfUtil.SetVisibility( !Message(), locationHeader );
			WpfUtil.SetVisibility( !OriginalLabels() && !Message(), confirmButton, titleBlock, nameBox );
			WpfUtil.SetVisibility( OriginalLabels() && !Message(), valueLabel, valuePrompt );
			WpfUtil.SetVisibility( Message(), searchBox, secondButton );

			SetButtons( firstButton );
		}

		protected override void OnSearchTextChanged( string text )
		{
			searchBox.Text = text;
			UpdateVisibility();
		}

		protected override void OnPromptChanged( string text )
		{
			valuePrompt.ShowMessage( text, string.Empty );
		}

		bool ValidateName()
		{
			if( !nameBox.ValidateString( StringTable.Get( 1113251621 ), false, null, false ) )
			{
				return false;
			}
			return true;
		}

		void Confirm()
		{
			// An invalid name stops here, before the prompt changes or any operation starts.
			if( !ValidateName() )
			{
				return;
			}
			// The prompt shows the trimmed name from GetNameText, not the raw box text.
			valuePrompt.ShowMessage( StringTable.Get( 1113128617 ), GetNameText() );
			// Visibility is updated after the operation starts, so any state it changes is
			// reflected in the layout.
			StartOperation( WindowHelper.GetContext( this ) );
			UpdateVisibility();
		}

		void ConfirmClick( object sender, RoutedEventArgs e )
		{
			Confirm();
		}
		void SecondClick( object sender, RoutedEventArgs e )
		{
			GoBack();
		}
		void FirstClick( object sender, RoutedEventArgs e )
		{
			CloseDialog();
		}



		#region Get + Set
		public string GetNameText()
		{
			// Leading and trailing spaces are removed, so "  a  " is returned as "a".
			return nameBox.Text.Trim();
		}
		public void SetNameText( string value )
		{
			nameBox.Text = value;
		}
		#endregion // Get + Set



		public static void ShowLocation( ILocation loc, Window owner )
		{
			// Show, not ShowDialog, so the call returns at once and the owner stays usable.
			new FileLocationWindow { Location = loc, Owner = owner }.Show();
		}

		public static void ShowLocation( ConnectionInfo tAssetTreeItem, Window owner )
		{
			// A null item does nothing: no window opens and no exception is raised.
			if( tAssetTreeItem != null )
			{
				ShowLocation( tAssetTreeItem.Location, owner );
			}
		}
	}
}
