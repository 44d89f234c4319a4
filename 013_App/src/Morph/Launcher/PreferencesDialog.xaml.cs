/*
 * Preferences dialog that loads the auto-run registry entry and stored configuration into its
 * controls, then writes them back on OK. The auto-run setting lives in the current user's Run key.
 * The other settings go to the global configuration. ShowPreferences fills the controls from the
 * constructor. Apply validates, saves, and reloads data connectors only when the server link
 * actually changed.
 */
using Microsoft.Win32;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Launcher.Tags;
using Morph.Controls;
using System.Linq;
using System.Windows;
using Morph.CSContracts.ServerLink;

namespace Morph.Launcher
{
	/// <summary>
	/// Interaction logic for PreferencesDialog.xaml
	/// </summary>
	internal partial class PreferencesDialog : Dialog
	{
		const string AutoRunRegSubKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
		private const string AutoRunRegKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run";
		private const string AutoRunRegValue = "TordaNix Launcher";

		public PreferencesDialog( )
		{
			InitializeComponent( );
			ShowPreferences( );
		}

		void ShowPreferences( )
		{
			try
			{
				// A missing value reads as an empty string and gives false; the prefix test
				// matches despite the appended minimized switch.
				AutoRun = ( (string)Registry.GetValue( AutoRunRegKey, AutoRunRegValue, string.Empty ) )
					.StringStartsWithCaseInsensitive( Global.ExePath );
				HideTagsPanel = Global.Configuration.HideTagsPanel;
				SuperCompression = Global.Configuration.SuperCompression;
				UseDefaultServerLink = Global.Configuration.UseDefaultServerLink;
				// The handler is detached while the combo is filled, so the initial selection does
				// not switch the radio buttons to custom.
				cboServerSpace.SelectionChanged -= cboServerSpace_SelectionChanged;
				// With the default link active, empty server and space are passed so no custom
				// entry is preselected.
				cboServerSpace.Initialize(
					Global.DesktopConfiguration.ServerLinks,
					Global.Configuration.UseDefaultServerLink ? string.Empty : Global.Configuration.ServerHostAndPort,
					Global.Configuration.UseDefaultServerLink ? string.Empty : Global.Configuration.SpaceName );
				cboServerSpace.SelectionChanged += cboServerSpace_SelectionChanged;
			}
			catch( System.Exception x )
			{
				Global.HandleException( x, "Show preferences" );
			}
		}

		public void Apply( )
		{
			// Invalid input returns early and leaves the dialog open.
			if( !Validate( ) )
				return;
			try
			{
				ApplyAutoRun( );
				Global.Configuration.HideTagsPanel = HideTagsPanel;
				Global.Configuration.SuperCompression = SuperCompression;
				// Pushed to the compression controller at once rather than waiting for a restart.
				CompressionController.Instance.Enabled = Global.Configuration.SuperCompression;
				var serverLinkChanged = ApplyServerLink( );
				Global.SaveConfiguration( );
				if( serverLinkChanged )
					Global.MainWindow.ReloadDataConnectors( );
				// Setting DialogResult closes the dialog; after an exception it is never set, so
				// the dialog stays open.
				DialogResult = true;
			}
			catch( System.Exception x )
			{
				Global.HandleException( x, "Save preferences" );
			}
		}

		private void ApplyAutoRun( )
		{
			if( AutoRun )
			{
				// Written with the same minimized switch that App checks at startup.
				Registry.SetValue( AutoRunRegKey, AutoRunRegValue, Global.ExePath + " /minimized" );
				return;
			}
			// Opened writable; a missing key yields null and nothing is deleted.
			using( var key = Registry.CurrentUser.OpenSubKey( AutoRunRegSubKey, true ) )
			{
				if( key != null )
				{
					var valueNames = key.GetValueNames( );
					// DeleteValue throws for a value that does not exist, hence the check.
					if( valueNames.Contains( AutoRunRegValue ) )
						key.DeleteValue( AutoRunRegValue );
				}
			}
		}

		private bool ApplyServerLink( )
		{
			var defaultBefore = Global.Configuration.UseDefaultServerLink;
			var serverBefore = Global.Configuration.ServerHostAndPort;
			var spaceBefore = Global.Configuration.SpaceName;

			Global.Configuration.UseDefaultServerLink = UseDefaultServerLink;
			// When the default link is chosen, the previous custom server and space stay stored in
			// the configuration.
			if( !UseDefaultServerLink )
			{
				Global.Configuration.ServerHostAndPort = SelectedServerSpace.ServerHostAndPort;
				Global.Configuration.SpaceName = SelectedServerSpace.Name;
			}

			// For example, switching from custom to default changes only the first flag and still
			// returns true, even though the server and space are unchanged.
			return defaultBefore != Global.Configuration.UseDefaultServerLink
				|| serverBefore != Global.Configuration.ServerHostAndPort
				|| spaceBefore != Global.Configuration.SpaceName;
		}

		private bool Validate( )
		{
			// A server space is required only when the custom link is selected.
			return UseDefaultServerLink || cboServerSpace.ValidateRequired( "Server space" );
		}

		private void cboServerSpace_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e )
		{
			// Picking a server space implies the custom link.
			UseDefaultServerLink = false;
		}

		private void btnOK_Click( object sender, RoutedEventArgs e )
		{
			Apply( );
		}

		private bool AutoRun
		{
			get { return chkAutoRun.IsChecked.Value; }
			set { chkAutoRun.IsChecked = value; }
		}
		private bool HideTagsPanel
		{
			get { return chkHideTagsPanel.IsChecked.Value; }
			set { chkHideTagsPanel.IsChecked = value; }
		}
		private bool SuperCompression
		{
			get { return chkSuperCompression.IsChecked.Value; }
			set { chkSuperCompression.IsChecked = value; }
		}
		private bool UseDefaultServerLink
		{
			get { return rbServerLinkDefault.IsChecked.Value; }
			set
			{
				// False is shown by checking the custom radio button, not by unchecking the
				// default one.
				if( value )
					rbServerLinkDefault.IsChecked = true;
				else
					rbServerLinkCustom.IsChecked = true;
			}
		}
		private ServerSpace SelectedServerSpace
		{
			get { return cboServerSpace.SelectedItem; }
		}

		public static bool ShowPreferencesDialog( )
		{
			var dialog = new PreferencesDialog( );
			// ShowDialog returns a nullable result; only true counts as accepted.
			return true == dialog.ShowDialog( );
		}

	}
}
