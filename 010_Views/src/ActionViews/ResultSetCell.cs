/*
 * User control that shows one result-set cell as a title, a value and an optional secondary value.
 * Right-click menus copy either value to the clipboard, and any copy failure is caught and
 * reported in a prompt box instead of being thrown. GetCellType maps a Cell's flags to a
 * DatasetCellType.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Morph;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace ActionViews
{
	internal sealed partial class ResultSetCell : System.Windows.Controls.UserControl
	{
		// Private Declarations
		private Cell _data;
		private ColumnFormat _columnFormat;
		private DatasetCellType? _defaultCellType;
	
		/// <summary>
		/// Represents a visual entity for data displaying of a result-set tool 
		/// </summary>
		public ResultSetCell()
		{
			InitializeComponent();
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			// Only a double click, with ClickCount 2, reaches the dialog call; single clicks get
			// just the base handling.
			if (e.ClickCount == 2)
			{
				DialogService.OpenFolderAndSelectFile("", this);
			}
		}
			
		#region Context Menus

		private void TextResultValue_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			// The two right-click handlers differ only in the resource key of the menu they open.
			var menu = (System.Windows.Controls.ContextMenu)FindResource("contextTextCopyValue");
			if (menu != null)
			{
				menu.IsOpen = true;
			}
		}

		private void TextSecondaryValue_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			var menu = (System.Windows.Controls.ContextMenu)FindResource("contextTextCopySbsValue");
			if (menu != null)
			{
				menu.IsOpen = true;
			}
		}

		private void MenuItemCopyValue_Click(object sender, RoutedEventArgs e)
		{
			PlacePrimaryValueToClipboard();
		}

		private void MenuItemCopySbsValue_Click(object sender, RoutedEventArgs e)
		{
			PlaceSecondaryValueToClipboard();
		}

		private void PlacePrimaryValueToClipboard()
		{
			PlaceToClipboard(valueText.Text);
		}

		private void PlaceSecondaryValueToClipboard()
		{
			PlaceToClipboard(TextSecondaryValue.Text);
		}

		private void PlaceToClipboard(string s)
		{
			try
			{
				// Any exception from the copy is turned into a message to the user, with the
				// exception text formatted into it.
				WinFormsUtil.CopyToClipboard(s, 10, 10);
			}
			catch (Exception ex)
			{
				DialogService.PromptBox(string.Format(ApplicationMessages.FailedNotifyClipboardCopy, ex.Message), this);
			}
		}

		#endregion Context Menus

		private void UpdateControl()
		{
			if (_data != null)
			{
				WpfUtil.SetVisibility(true, titleText, valueText);
				// The separator and the secondary text are shown together and only when that text
				// is non-empty, so a cell without a second value shows no separator.
				WpfUtil.SetVisibility(!string.IsNullOrEmpty(TextSecondaryValue.Text), separator, TextSecondaryValue);
			}
			else
			{
				WpfUtil.SetVisibility(false, titleText, valueText, separator, TextSecondaryValue);
			}
		}


		/// <summary>
		/// Defines a cell type corresponding to a result value
		/// </summary>
		public static DatasetCellType? GetCellType(Cell cell)
		{
			// Flags are tested in the order Nothing, Boolean, Number, Error, so a cell with
			// several set gets the first match; anything else is Text, and a null cell yields null
			// rather than Empty.
			if (cell != null)
			{
				if (cell.IsNothing)
				{
					return DatasetCellType.Empty;
				}
				if (cell.IsBoolean)
				{
					return DatasetCellType.Boolean;
				}
				if (cell.IsNumber)
				{
					return DatasetCellType.Number;
				}
				if (cell.IsError)
				{
					return DatasetCellType.Error;
				}
				return DatasetCellType.Text;
			}
			return null;
		}
	}
}
