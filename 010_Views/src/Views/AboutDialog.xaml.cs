using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Key = System.Windows.Input.Key;
using ModifierKeys = System.Windows.Input.ModifierKeys;
using KeyGesture = System.Windows.Input.KeyGesture;
using Keyboard = System.Windows.Input.Keyboard;
namespace Views {
   /// <summary>
   /// Interaction logic for AboutDialog.xaml
   /// </summary>
   internal sealed partial class AboutDialog : ToggleToolBar {

      /// <summary>
      /// Hides the inherited ContextMenu member with a shortcut manager; code reaching this control
      /// through a base-type reference sees the inherited member instead.
      /// </summary>
      public new ShortcutManager ContextMenu = new ShortcutManager(false);

      #region Constructor
      public AboutDialog() {
      	InitializeComponent();
         Localize();
      }

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			KeyBoardHandling();
			ToolTipHelper.AttachTooltips(this, ContextMenu);
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			ContextMenu.Clear3();
			ToolTipHelper.DetachTooltips(this);
		}

		#region KeyBoard handler

		private void KeyBoardHandling()
		{
			// Resetting first lets repeated loads start from a reset manager before the seven
			// registrations below.
			ContextMenu.Reset();
			ContextMenu.Register("Return", ProductLogo, null);
			ContextMenu.Register("Help", HelpItem, new KeyGesture(Key.F1));
			ContextMenu.Register("Control + Back", CommunityItem, new KeyGesture(Key.F1, ModifierKeys.Shift));
			ContextMenu.Register("Control + Enter", CheckUpdatesItem, null);
			ContextMenu.Register("Control + Space", DiagnosticsItem, null);
			ContextMenu.Register("Control + E", PreferencesItem, null);
			ContextMenu.Register("L", LinkedInLogo, null);
			ContextMenu.SetHostElement(Global.MainWindow);
			ContextMenu.AddDiagramRequestedHandler(OnContextMenuRequested);
			// The names given to Register are the keys matched in this switch; a name changed on
			// one side only falls through with no action.
			ContextMenu.AddTriggeredHandler((sender, args) =>
			{
				switch (args.GetName())
				{
					case "Return":
						Global.OpenProductPage();
						break;
					case "Help":
						// The null-conditional call skips opening help when the main window has no
						// AppControl.
						Global.MainWindow.AppControl?.OpenHelp();
						break;
					case "Control + Back":
						Global.OpenCommunity();
						break;
					case "Control + Enter":
						Global.MainWindow.CheckUpdates();
						break;
					case "Control + Space":
						Global.MainWindow.ShowDiagnosticsInformation();
						break;
					case "Control + E":
						Global.MainWindow.ShowPreferences();
						break;
					case "L":
						Global.OpenLinkedInPage();
						break;
				}
			});
			RefreshMenu();

        }

		public void RefreshMenu()
		{
			ContextMenu.RequestAll();
		}

		private void OnContextMenuRequested(object sender, StatusEventArgs args)
		{
			// Marks every request raised through the manager as handled and does nothing else.
			args.SetIsHandled(true);
		}

        #endregion

        private void Localize() {
			ProductNameText.Text = AppUtil.GetApplicationProductName();
			CopyrightText.Text = AppUtil.GetApplicationCopyright();
			// The localized pattern receives the version as argument {0}; a translation without
			// that placeholder drops the version, and one using a higher index throws
			// FormatException.
			VersionText.Text = string.Format(Localizer.Localize(this, "{0}"), AppUtil.GetApplicationVersionString());
		}
		#endregion
	}
}
