/*
 * Modal warning dialog that asks whether to apply or revert pending editor changes. ConfirmChanges
 * returns true after Revert, Apply's result after Apply, and false if the dialog closes any other
 * way.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Morph.CSContracts.Util;

namespace Editors
{
	internal sealed partial class ApplyRevertDialog : DialogWindowBase
	{
		private EditorPanel document;

		private bool isOpeningEditor;

		private bool applied;

		public ApplyRevertDialog(EditorPanel metaDocument, bool isOpeningEditor)
		{
			this.InitializeComponent();
			this.document = metaDocument;
			this.isOpeningEditor = isOpeningEditor;
			base.Title = WpfUtil.GetApplicationProductName();
			this.iconImage.Source = Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Warning.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
		}

		public bool IsApplied()
		{
			return this.applied;
		}

		private void SetApplied(bool value)
		{
			this.applied = value;
		}

		private void ApplyClick(object sender, RoutedEventArgs e)
		{
			this.Close();
			WpfUtil.DoEvents();
			// Close inside a click handler lets ShowDialog return only after this handler
			// finishes, so applied is set before ConfirmChanges reads it.
			this.SetApplied(this.document.Apply());
		}

		private void RevertClick(object sender, RoutedEventArgs e)
		{
			this.Close();
			this.document.Revert(this.isOpeningEditor);
			this.SetApplied(true);
		}

		public static bool ConfirmChanges(EditorPanel metaDocument, bool isOpeningEditor)
		{
			ApplyRevertDialog dialog = new ApplyRevertDialog(metaDocument, isOpeningEditor);
			dialog.ShowDialog();
			return dialog.IsApplied();
		}
	}
}
