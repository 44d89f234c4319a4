/*
 * Modal dialog for editing text that may contain project parameter references, with an edit mode
 * and a preview mode. ShowForText sets the text and project before ShowDialog, and OnLoaded then
 * reads the project's parameters and FilePath. Preview stores the raw text in originalRight and
 * shows the text with parameters substituted. GetText returns the raw text in both modes.
 * Placement is restored at construction and saved on closing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Views
{
	internal sealed partial class ParameterizedTextDialog : DialogBase
	{
		private Project project;
		private ContextMenu insertMenu;
		/// <summary>
		/// Raw editor text captured on entering preview; it is restored on leaving preview and
		/// returned by GetText while preview is active.
		/// </summary>
		private string originalRight = string.Empty;

		public ParameterizedTextDialog()
		{
			InitializeComponent();
			// Setup is deferred to Loaded because it needs the project, which is set after
			// construction.
			Loaded += OnLoaded;
			LoadLocationAndSize();
		}


		public Project GetProject()
		{
			return project;
		}


		public void SetProject(Project value)
		{
			project = value;
		}


		private void OnLoaded(object sender, EventArgs e)
		{
			WpfUtil.RemoveWindowMinimizeButton(this);
			LocalizeControls<Button>(StringTable.Get(-891080596), new string[0]);
			LocalizeControls<MenuBinder>(StringTable.Get(-891080596), new string[0]);
			InitializeInsertMenu();
			// Parameter links are sorted by name and carry only the name.
			parameterList.SetLinks(from parameter in GetProject().Parameters
					orderby parameter.Name
					select new LinkItem(parameter.Name, null, null));
			textEditor.FocusEditor();
		}


		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
			SizeToContent = System.Windows.SizeToContent.Manual;
		}


		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			SaveLocationAndSize();
			base.OnClosing(e);
		}


		private void InitializeInsertMenu()
		{
			insertMenu = (ContextMenu)FindResource(StringTable.Get(-891149807));
			((MenuItem)LogicalTreeHelper.FindLogicalNode(insertMenu, StringTable.Get(-891149598))).IsEnabled = !string.IsNullOrEmpty(GetProject().FilePath);
			menuBinder.AttachMenu(insertMenu);
		}


		private void OnParameterLinkClicked(object sender, ConnectorSelectedEventArgs e)
		{
			// The clicked parameter name is wrapped by StringUtil.InCurlyBraces and inserted at
			// the cursor.
			InsertAndFocus(StringUtil.InCurlyBraces(e.GetSelectedItem().ToString()));
		}


		private void OnUseQuotesCheckBoxClick(object sender, RoutedEventArgs e)
		{
			textEditor.IsReadOnly = useQuotesCheckBox.IsChecked.Value;
		}


		private void OnModeSelectionChanged(object sender, ConnectorErrorEventArgs e)
		{
			if (IsPreviewMode())
			{
				// The raw text is saved before substitution so that leaving preview restores it;
				// text shown in preview is not kept.
				originalRight = textEditor.GetText();
				textEditor.SetText(GetProject().Parameters.InsertInText(originalRight, true, null));
				textEditor.SetHighlightEnabled(true);
				return;
			}
			textEditor.SetText(originalRight);
			textEditor.SetHighlightEnabled(false);
		}


		private void OnTextEditorError(object sender, ErrorEventArgs e)
		{
			ShowError(e.GetException(), e.GetMessage());
		}


		private void OnOkButtonClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the modal dialog and makes ShowDialog return true.
			DialogResult = new bool?(true);
		}


		private void InsertAndFocus(string text)
		{
			textEditor.InsertText(text);
			textEditor.FocusEditor();
		}


		private bool IsPreviewMode()
		{
			return modeSelector.SelectedIndex == 1;
		}


		public string GetText()
		{
			if (!IsPreviewMode())
			{
				return textEditor.GetText();
			}
			return originalRight;
		}


		public void SetText(string text)
		{
			textEditor.SetText(text);
		}


		private void OnInsertButtonClick(object sender, RoutedEventArgs e)
		{
			insertMenu.IsOpen = true;
		}


		private void OnBrowseMenuItemClick(object sender, RoutedEventArgs e)
		{
			string path = FileDialog.OpenFile(StringTable.Get(-891149627), null, StringTable.Get(-891149652), null, this);
			// A null or empty path from a cancelled dialog inserts nothing.
			if (!string.IsNullOrEmpty(path))
			{
				InsertPath(path);
			}
		}


		private void OnOpenFileMenuItemClick(object sender, RoutedEventArgs e)
		{
			string text = FileDialog.BrowseFolder(StringTable.Get(-891149642), false, string.Empty);
			if (!string.IsNullOrEmpty(text))
			{
				InsertPath(text);
			}
		}


		private void OnReloadMenuItemClick(object sender, RoutedEventArgs e)
		{
			InsertPath(GetProject().FilePath);
		}


		private void InsertPath(string path)
		{
			// Insertion failures are reported through ShowError instead of propagating out of the
			// menu handler.
			try
			{
				textEditor.InsertText(path);
			}
			catch (Exception ex)
			{
				ShowError(ex, null);
			}
		}


		private void LoadLocationAndSize()
		{
			ConnectorBindingHelper.RestorePlacement(this, AppContext.GetSettings().ParameterizedTextDialogLocationAndSize, false);
		}


		private void SaveLocationAndSize()
		{
			ConnectorBindingHelper.SavePlacement(this, AppContext.GetSettings().ParameterizedTextDialogLocationAndSize);
		}


		public static string ShowForText(string text, Project project)
		{
			var dialog = new ParameterizedTextDialog();
			dialog.SetText(text);
			dialog.SetProject(project);
			// Returns null on cancel, which callers can tell apart from an empty edited text.
			if (dialog.ShowDialog() == true)
			{
				return dialog.GetText();
			}
			return null;
		}
	}
}
