/*
 * A WPF control that edits a bound collection of fixed-width columns. SetColumns supplies the
 * collection and switches between an empty-state notice and the list. The add and remove buttons
 * change that collection directly, and a removal raises ColumnRemoved first. SetAlternateView only
 * stores a flag; rows pick it up when the list next generates its item containers, showing either
 * the end-position box or the length box. Pressing Enter in, or leaving, a text box raises
 * EditCommitted.
 */
namespace Views {
	/// <summary>
	/// Interaction logic for FixedWidthColumnEditControl.xaml
	/// </summary>
	internal sealed partial class FixedWidthColumnEditControl {
		/// <summary>
		/// True shows end-position boxes and hides length boxes; PopulateColumnTexts also reads it.
		/// </summary>
		private bool viewLength;

		public event Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Actions.FixedWidthColumn> ColumnRemoved;

		public event System.EventHandler EditCommitted;

		public FixedWidthColumnEditControl() {
			InitializeComponent();

			// Waits for row containers to exist, since the named text boxes inside each row
			// template can't be found before generation finishes.
			this.columnList.ItemContainerGenerator.StatusChanged += delegate {
				if (this.columnList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
					foreach (var item in this.columnList.Items) {
						var lengthTextBox = Morph.CSContracts.Util.WpfUtil.FindItemControl<System.Windows.Controls.TextBox>(this.columnList, item, "lengthTextBox", true);
						var endPositionTextBox = Morph.CSContracts.Util.WpfUtil.FindItemControl<System.Windows.Controls.TextBox>(this.columnList, item, "endPositionTextBox", true);
						Morph.CSContracts.Util.WpfUtil.SetVisibility(this.IsAlternateView(), endPositionTextBox);
						Morph.CSContracts.Util.WpfUtil.SetVisibility(!this.IsAlternateView(), lengthTextBox);
					}
				}
			};
		}

		public bool IsAlternateView() {
			return this.viewLength;
		}

		public void SetAlternateView(bool value) {
			this.viewLength = value;
		}

		public void FocusAddButton() {
			this.focusAnchor.Focus();
		}

		public void RefreshColumns() {
			Morph.CSContracts.Util.WpfUtil.RefreshItemsControl(this.columnList);
		}

		public Morph.CSContracts.Actions.FixedWidthColumnCollection GetColumns() {
			return (Morph.CSContracts.Actions.FixedWidthColumnCollection)this.columnList.ItemsSource;
		}

		public void SetColumns(Morph.CSContracts.Actions.FixedWidthColumnCollection columns) {
			this.columnList.ItemsSource = columns;
			this.UpdateEmptyState();
		}

		private void AddColumnButton_Click(object sender, System.Windows.RoutedEventArgs e) {
			// Requires SetColumns to have been called first, because the new column goes straight
			// into the bound collection.
			this.GetColumns().Add(new Morph.CSContracts.Actions.FixedWidthColumn());
		}

		private void RemoveColumnButton_Click(object sender, System.Windows.RoutedEventArgs e) {
			// Each remove button's Tag is expected to hold its row's column.
			var column = (Morph.CSContracts.Actions.FixedWidthColumn)((Morph.Controls.ImageButton)sender).Tag;
			// Raised before the removal, so handlers still find the column in the collection.
			this.RaiseColumnRemoved(column);
			this.GetColumns().Remove(column);
		}

		private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
			if (e.Key == System.Windows.Input.Key.Return) {
				this.OnEditCommitted(System.EventArgs.Empty);
			}
		}

		private void TextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e) {
			this.OnEditCommitted(System.EventArgs.Empty);
		}

		public void PopulateColumnTexts(System.Collections.Generic.List<string> texts, bool skipLast) {
			// Does nothing unless end-position boxes are the ones shown.
			if (!this.IsAlternateView()) {
				return;
			}
			if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(texts)) {
				// With skipLast the final text is left out; for example, 4 texts give lastIndex 2,
				// which fills rows 0 to 2.
				int lastIndex = skipLast ? texts.Count - 2 : texts.Count - 1;
				for (int i = 0; i <= lastIndex; i++) {
					// Stops once the texts outnumber the columns.
					if (i > this.GetColumns().Count - 1) {
						break;
					}
					var item = this.columnList.Items[i];
					Morph.CSContracts.Util.WpfUtil.FindItemControl<System.Windows.Controls.TextBox>(this.columnList, item, "endPositionTextBox", true).Text = texts[i];
				}
			}
		}

		public void UpdateEmptyState() {
			// Exactly one of the notice and the list is visible at a time.
			Morph.CSContracts.Util.WpfUtil.SetVisibility(!System.Linq.Enumerable.Any(this.GetColumns()), this.emptyStateNotice);
			Morph.CSContracts.Util.WpfUtil.SetVisibility(System.Linq.Enumerable.Any(this.GetColumns()), this.columnList);
		}

		protected void OnColumnRemoved(Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Actions.FixedWidthColumn> e) {
			this.ColumnRemoved?.Invoke(this, e);
		}

		protected void RaiseColumnRemoved(Morph.CSContracts.Actions.FixedWidthColumn column) {
			this.OnColumnRemoved(new Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Actions.FixedWidthColumn>(column));
		}

		protected void OnEditCommitted(System.EventArgs e) {
			this.EditCommitted?.Invoke(this, e);
		}
	}
}
