/*
 * Shows a modal dialog that asks for a text value and a check-box flag and returns both as a
 * tuple, or null when cancelled. The window size and position are read from the catalog
 * configuration on initialisation and saved again on closing. The OK button and the Return key
 * share AddClick, which validates the text and closes the dialog by setting DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using Morph.Global.Configuration;
using Morph.Controls;
using Views;


namespace App.Dialogs
{
    internal sealed partial class TextInputDialog: DialogWindowBase
    {
		public TextInputDialog()
		{
			InitializeComponent();
		}

		protected override void OnInitialized( EventArgs e )
		{
			base.OnInitialized( e );

			// The height follows the content and the grip stays available for resizing.
			SizeToContent = SizeToContent.Height;
			ResizeMode = ResizeMode.CanResizeWithGrip;

			LoadLocation();
		}
		protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
		{
			// The location is saved before base.OnClosing runs, on every close path, including
			// cancel.
			SaveLocation();
			base.OnClosing( e );
		}



		void Page_Loaded( object sender, RoutedEventArgs e )
		{
			WpfUtil.RemoveWindowMinimizeButton( this );
			WpfUtil.RemoveWindowMaximizeButton( this );

			// Height is pinned to its value at load, so the resize grip can change only the width.
			MinHeight = Height;
			MaxHeight = Height;
		}



		#region Get Set
		string GetName()
		{
			return valueBox.Text;
		}
		void SetName( string value )
		{
			valueBox.Text = value;
		}

		bool GetRecurse()
		{
			return flagCheck.IsChecked.Value;
		}
		void SetRecurse( bool value )
		{
			flagCheck.IsChecked = value;
		}
		#endregion // Get Set



		void KeyIsDown( object sender, KeyEventArgs e )
		{
			if( e.Key == Key.Return )
			{
				AddClick();
				// Handled is set so the Return key goes no further than this dialog.
				e.Handled = true;
			}
		}

		void FolderNameTextBox_OnTextChanged( object sender, TextChangedEventArgs e )
		{
			UpdateControls();
		}

		void OkayBtn_Click( object sender, RoutedEventArgs e )
		{
			AddClick();
		}

		void UpdateControls()
		{
			// OK is disabled while the text is empty. Whitespace still enables it and is left to
			// the validator.
			WpfUtil.EnableControls( !string.IsNullOrEmpty( GetName() ), okButton );
		}

		bool AddClick()
		{
			if( !valueBox.ValidateString( StringTable.Get( 1113206008 ) ) )
			{
				return false;
			}

			// Setting DialogResult closes the modal window, and ShowDialog then returns true.
			DialogResult = true;
			return true;
		}

		void LoadLocation()
		{
			ConfigurationUtil.ReadWindowLocationAndSize( this, CatalogConfiguration.Get() );
		}

		void SaveLocation()
		{
			ConfigurationUtil.SaveWindowLocationAndSize( this, CatalogConfiguration.Get() );
		}

		public static Tuple<string, bool> ShowPrompt( Window owner )
		{
			var dialog = new TextInputDialog { Owner = owner };

			// A closed dialog without a true result, such as a cancel, returns null.
			if( dialog.ShowDialog().GetValueOrDefault() )
			{
				return new Tuple<string, bool>( dialog.GetName(), dialog.GetRecurse() );
			}
			return null;
		}
	}
}
