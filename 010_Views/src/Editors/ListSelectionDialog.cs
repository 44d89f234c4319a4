using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Editors {
	internal sealed class ListSelectionDialog : DialogWindowBase, System.Windows.Markup.IComponentConnector {
		private List<string> availableItems;
		private List<string> selectedItems;
		private string searchText;
		internal ConditionListBox selectorView;
		internal System.Windows.Controls.Button okButton;
		internal System.Windows.Controls.Button cancelButton;
		private bool contentLoaded;

		public ListSelectionDialog() {
			SetSearchText(Translate(StringTable.Get(1647243087)));
			InitializeComponent();
		}

		public List<string> GetAvailableItems() {
			return availableItems;
		}
		public void SetAvailableItems(List<string> e) {
			availableItems = e;
		}

		public List<string> GetSelectedItems() {
			return selectedItems;
		}
		public void SetSelectedItems(List<string> e) {
			selectedItems = e;
		}

		public string GetSearchText() {
			return searchText;
		}
		public void SetSearchText(string e) {
			searchText = e;
		}

		protected override void OnInitialized(System.EventArgs e) {
			base.OnInitialized(e);

			SizeToContent = SizeToContent.Manual;
			ResizeMode = ResizeMode.CanResizeWithGrip;
		}

		private void OnLoaded(object e, RoutedEventArgs s) {
			this.RemoveWindowMaximizeButton();
			this.RemoveWindowMinimizeButton();
			FillItems();
		}

		private void FillItems() {
			foreach (var item in GetAvailableItems()) {
				selectorView.AddItem(item, GetSelectedItems().Contains(item), null, null);
			}
		}

		private void OnSelectAllClick(object e, RoutedEventArgs s) {
			selectorView.CheckAll();
		}

		private void OnSelectNoneClick(object e, RoutedEventArgs s) {
			selectorView.UncheckAll();
		}

		private void OnOkClick(object e, RoutedEventArgs s) {
			Accept();
		}

		private void Accept() {
			if (!selectorView.ValidateSelection(GetSearchText())) {
				return;
			}

			SetSelectedItems(selectorView.GetCheckedItems());
			DialogResult = true;
		}

		public bool GetAllowMultiple() {
			return selectorView.AllowMultiple;
		}

		public void SetAllowMultiple(bool e) {
			selectorView.AllowMultiple = e;
		}

		public static bool PromptForSelection(List<string> e, ref List<string> s, string v, string x, bool y, Window @as) {
			var dlg = new ListSelectionDialog();

			if (@as != null) {
				dlg.Owner = @as;
			}

			dlg.SetAvailableItems(e);
			dlg.SetSelectedItems(s);

			if (!string.IsNullOrEmpty(v)) {
				dlg.SetSearchText(v);
			}

			if (!string.IsNullOrEmpty(x)) {
				dlg.Title = x;
			}
			else {
				dlg.Title = WpfUtil.GetApplicationProductName();
			}

			dlg.SetAllowMultiple(y);

			var result = dlg.ShowDialog().Value;

			if (result) {
				s = dlg.GetSelectedItems();
			}

			return result;
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent() {
			if (this.contentLoaded) {
				return;
			}

			this.contentLoaded = true;
			var resourceLocater = new System.Uri(
				StringTable.Get(1647243076),
				System.UriKind.Relative);

			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Delegate CreateEventHandler(System.Type e, string s) {
			return System.Delegate.CreateDelegate(e, this, s);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int e, object s) {
			switch (e) {
				case 1:
					this.selectorView = (ConditionListBox) s;
					return;
				case 2:
					this.okButton = (System.Windows.Controls.Button) s;
					this.okButton.Click += OnOkClick;
					return;
				case 3:
					this.cancelButton = (System.Windows.Controls.Button) s;
					return;
				default:
					this.contentLoaded = true;
					return;
			}
		}
	}
}
