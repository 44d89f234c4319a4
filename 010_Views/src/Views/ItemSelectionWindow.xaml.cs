/*
 * A modal dialog that lists strings as check items, pre-checking those found in the selected list.
 * OK asks the panel to validate, then stores the checked tags as the new selection and closes with
 * a true result. ShowSelectionDialog is the entry point: it fills the dialog, shows it, and
 * replaces the caller's list only when the user confirms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for ItemSelectionWindow.xaml
    /// </summary>
    internal sealed partial class ItemSelectionWindow : DialogWindowBase
    {
        /// <summary>
        /// This name is passed to the panel's Validate when OK is pressed. ShowSelectionDialog
        /// replaces it with a non-empty suffix.
        /// </summary>
        private string title = "SELECT_FILES_TO_PROCESS";
        private List<string> allFiles;
        private List<string> selectedFiles;

        public ItemSelectionWindow()
        {
            InitializeComponent();

            Icon = AppServices.GetMorphLogo();
        }

		public List<string> GetAvailableItems()
		{
			return this.allFiles;
		}
		public void SetAvailableItems(List<string> value)
		{
			this.allFiles = value;
		}

		public List<string> GetSelectedItems()
		{
			return selectedFiles;
		}
		public void SetSelectedItems(List<string> value)
		{
			this.selectedFiles = value;
		}

		public string GetChosenName()
		{
			return title;
		}
		public void SetChosenName(string value)
		{
			title = value;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// Manual sizing with a resize grip is set here, after the base initialization has run.
			this.SizeToContent = SizeToContent.Manual;
			this.ResizeMode = ResizeMode.CanResizeWithGrip;
		}

		void ItemSelectionWindow_Loaded(object sender, RoutedEventArgs e)
		{
			Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
			Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);

			RenderSelectedFiles();
		}

		private void RenderSelectedFiles()
		{
			// Each item is checked if the selected list contains an equal string. Both lists must
			// be non-null.
			foreach (var file in GetAvailableItems())
			{
				SelectionPanel.AddItem(file, GetSelectedItems().Contains(file), null, null);
			}
		}

		private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
		{
			SelectionPanel.CheckAll();
		}

		private void BtnDeselectAll_Click(object sender, RoutedEventArgs e)
		{
			SelectionPanel.UncheckAll();
		}

		private void BtnOk_Click(object sender, RoutedEventArgs e)
		{   
            Confirm();
		}

        private void Confirm()
        {
            // If select nothing - warning
            if (!SelectionPanel.Validate(GetChosenName()))
                return;

            // Assemble new selected files
            SetSelectedItems(SelectionPanel.GetCheckedTags());
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

		public static bool ShowSelectionDialog(
			List<string> inputAllFiles,
			ref List<string> ioSelectedFiles,
			string inputSuffix,
			string inputTitle,
			Window inputOwner)
		{
			var dlg = new ItemSelectionWindow();
            if (inputOwner != null)
            {
                dlg.Owner = inputOwner;
            }

            dlg.SetAvailableItems(inputAllFiles);
            dlg.SetSelectedItems(ioSelectedFiles);

			if (!String.IsNullOrEmpty(inputSuffix)) { dlg.SetChosenName(inputSuffix); }

            if (!String.IsNullOrEmpty(inputTitle))
            {
                dlg.Title = inputTitle;
            }
            else
            {
                dlg.Title = Morph.CSContracts.Util.WpfUtil.GetApplicationProductName();
            }

			// ShowDialog returns a nullable bool, and .Value reads it directly. If the window
			// closes without OK setting DialogResult, the result is false.
			var result = dlg.ShowDialog().Value;
			// On cancel the caller's list reference stays unchanged. On OK it becomes the list of
			// checked tags.
			if (result) { ioSelectedFiles = dlg.GetSelectedItems(); }

			return result;
		}
	}
}
