/*
 * Shows a resizable modal dialog that hands a string collection to the Saver element and closes
 * with a true result only when Saver validation succeeds. ShowModal creates the dialog, passes in
 * the items and owner, and turns a missing result into false. An empty-list notice is refreshed on
 * load and on each activation.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace App
{

	internal sealed partial class StringListDialog : DialogWindow
	{
		/// <summary>
		/// SetItems must be called before the window loads for LoadItems to pass the caller's list.
		/// </summary>
		private StringCollection items = new StringCollection();


		public StringListDialog()
		{
			InitializeComponent();
		}


		public StringCollection GetItems()
		{
			return items;
		}

		public void SetItems(StringCollection value)
		{
			items = value;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			SizeToContent = SizeToContent.Manual;
			ResizeMode = ResizeMode.CanResizeWithGrip;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			WpfUtil.RemoveWindowMinimizeButton(this);
			WpfUtil.RemoveWindowMaximizeButton(this);
			LoadItems();
			UpdateEmptyNotice();
			Activate();
		}

		private void OnActivated(object sender, EventArgs e)
		{
			UpdateEmptyNotice();
		}

		private void UpdateEmptyNotice()
		{
			WpfUtil.SetVisibility(CollectionUtil.IsListNullOrEmpty(GetItems()), EmptyNotice);
		}

		private void LoadItems()
		{
			try
			{
				Saver.SetItems(GetItems());
			}
			catch (Exception ex)
			{
				// Exceptions from Saver are passed to AppHost.amt instead of escaping the Loaded
				// handler.
				AppHost.amt(ex, null, null);
			}
		}

		public void ConfirmAndClose()
		{
			bool isValid = Saver.TryValidate("Schedule Successfully Added.", "Any current settings will be lost.", null);

			if (isValid)
			{
				// Setting DialogResult on a window shown with ShowDialog closes it; a failed
				// validation keeps it open.
				DialogResult = true;
			}
		}

		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			ConfirmAndClose();
		}

		public static bool ShowModal(StringCollection items, Window owner)
		{
			StringListDialog dialog = new StringListDialog();
			dialog.SetItems(items);
			dialog.Owner = owner;
			return dialog.ShowDialog().GetValueOrDefault();
		}
	}
}
