using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.Threading;
using Views;

namespace Morph {
	/// <summary>
	/// Interaction logic for CodePageDialog.xaml
	/// </summary>
	partial class CodePageDialog : DialogWindowBase {
		/// <summary>
		/// Stored by the setter; the getter falls back to it when the explicit option is chosen
		/// but no grid row holds that code page.
		/// </summary>
		private int? _selectedItem;

		public CodePageDialog() {
			this.InitializeComponent();

			// The default option is labelled with the ANSI code page of the current UI culture,
			// filled into the format placeholders of its localized text.
			Encoding defaultEncoding = Encoding.GetEncoding(Thread.CurrentThread.CurrentUICulture.TextInfo.ANSICodePage);
			rsCodePage.SetOptionText(0, string.Format(rsCodePage.GetOptionText(0), defaultEncoding.CodePage, defaultEncoding.EncodingName));

			// Set up the ListView
			this.lvwCodePage.SetItemType(typeof(EncodingInfo));
			this.lvwCodePage.SearchText = "CodePage";
			// Selecting a grid row switches the radio group to the explicit code page option.
			this.lvwCodePage.SetEmptyAction(new Action(lvwCodePage_SelectionChanged));
			this.lvwCodePage.SetRowClickHandler(new Action<int>(lvwCodePage_ItemDoubleClick));
			this.lvwCodePage.AddColumn(this.LocalizeText("CodePage"), "CodePage", 100);
			this.lvwCodePage.AddColumn(this.LocalizeText("Name"), "Name", 170);
			this.lvwCodePage.AddColumn(this.LocalizeText("DisplayName"), "DisplayName", 360);
			this.lvwCodePage.SetItemsSource(Encoding.GetEncodings());
		}

		/// <summary>
		/// Clears the highlight left by the SelectedItem setter, then focuses the grid when a code
		/// page was given, otherwise the radio group.
		/// </summary>
		private void window_Loaded(object sender, RoutedEventArgs e) {
			if (this.lvwCodePage.GetSelectedItem() != null) {
				this.lvwCodePage.SetItemSelected(this.lvwCodePage.GetSelectedItem(), false);
			}
			if (this.SelectedItem.HasValue) {
				this.lvwCodePage.FocusGrid();
			} else {
				this.rsCodePage.FocusSelected();
			}
		}

		private void btnOK_Click(object sender, RoutedEventArgs e) {
			this.Accept();
		}

		private void Accept() {
			this.DialogResult = true;
		}

		/// <summary>
		/// Gets or sets the selected code page.
		/// </summary>
		public int? SelectedItem {
			// Index 0 of the radio group means no explicit code page, so null is returned whatever
			// row the grid holds.
			get {
				return (this.rsCodePage.SelectedIndex == 0 ?
												null :
												((this.lvwCodePage.GetSelectedItem() as EncodingInfo)?.CodePage ?? this._selectedItem)
											);
			}
			set {
				this._selectedItem = value;
				if (this._selectedItem.HasValue) {
					this.rsCodePage.SelectedIndex = 1;
					// An unknown code page yields no match and leaves the grid without a
					// selection; SingleOrDefault throws if two encodings share the number.
					this.lvwCodePage.SetSelectedItem(this.lvwCodePage.GetItemsSource().Cast<EncodingInfo>().SingleOrDefault(x => x.CodePage == value));
					this.lvwCodePage.SetItemSelected(this.lvwCodePage.GetSelectedItem(), false);
				} else {
					// With no code page, the grid still gets its first row as current item; the
					// radio group is set after it, since selecting a row switches it to index 1.
					this.lvwCodePage.SetSelectedItem(this.lvwCodePage.GetItemsSource()[0]);
					this.rsCodePage.SelectedIndex = 0;
				}				
			}
		}

		private void lvwCodePage_SelectionChanged() {
			if (this.lvwCodePage.GetSelectedItem() != null) {
				this.rsCodePage.SelectedIndex = 1;
			}
		}

		private void lvwCodePage_ItemDoubleClick(int index) {
			this.Accept();
		}

		#region Static Methods

		/// <summary>
		/// Displays a dialog for selecting a code page.
		/// </summary>
		/// <param name="selectedItem">The selected code page. (Should be null when no selection is initially made.)</param>
		/// <param name="owner">The dialog owner.</param>
		/// <returns>True when OK is pressed; otherwise false.</returns>
		public static bool ShowCodePageDialog(ref int? selectedItem, Window owner) {
			// Show the dialog
			var dialog = new CodePageDialog() {
				SelectedItem = selectedItem,
				Owner = owner,
			};
			// ShowDialog returns null only before the dialog has closed, so after it returns Value
			// is set.
			bool isOK = dialog.ShowDialog().Value;
			// The ref argument keeps its old value on Cancel.
			if (isOK) {
				selectedItem = dialog.SelectedItem;
			}

			// Return the result
			return isOK;
		}

		#endregion
	}
}
