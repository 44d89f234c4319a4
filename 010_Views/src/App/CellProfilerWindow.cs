/*
 * Shows one cell's value as text, with a list of name/value detail rows chosen by the kind of
 * cell, and remembers where the window was placed and how big it was. The constructor restores the
 * saved placement before it shows the first cell. OnClosed saves the placement before the base
 * close handling runs. ShowCell can be called again at any time to replace the shown cell, and a
 * null cell clears both the text and the list.
 */
namespace App
{
	internal sealed partial class CellProfilerWindow : System.Windows.Window
	{
		public CellProfilerWindow(Morph.FSContracts.Cell cell, Morph.FSContracts.ColumnFormat columnFormat)
		{
			this.InitializeComponent();
			LoadWindow();
			ShowCell(cell, columnFormat);
		}

		protected override void OnClosed(System.EventArgs e)
		{
			SaveWindow();
			base.OnClosed(e);
		}

		/// <summary>
		/// Builds a new list on every call and binds it to detailsList. Each recognised kind of
		/// cell adds a "Model" row first. A cell that matches none of the checked kinds gets an
		/// empty list, while its text is still shown.
		/// </summary>
		public void ShowCell(Morph.FSContracts.Cell cell, Morph.FSContracts.ColumnFormat columnFormat)
		{
			if (cell != null)
			{
				System.Collections.Generic.List<System.Tuple<string, string>> list;
				string text = cell.ToString();
				this.valueText.Text = text;
				list = new System.Collections.Generic.List<System.Tuple<string, string>>();
				if (cell.IsText)
				{
					list.Add(new System.Tuple<string, string>("Model", "Text"));
					list.Add(new System.Tuple<string, string>("Characters", text.Length.ToString()));
					string trimmedStart = text.TrimStart();
					// TrimStart removes any leading whitespace, not only spaces. For example, "
					// ab " has length 5 and its trimmed-start form "ab " has length 3, so there
					// are 2 leading spaces.
					int leadingSpaces = text.Length - trimmedStart.Length;
					list.Add(new System.Tuple<string, string>("LeadingSpaces", leadingSpaces.ToString()));
					// Trailing whitespace is counted on the already trimmed-start string, so a
					// whitespace-only text counts as leading only: "   " gives 3 leading and 0
					// trailing.
					int trailingSpaces = trimmedStart.Length - trimmedStart.TrimEnd().Length;
					list.Add(new System.Tuple<string, string>("TrailingSpaces", trailingSpaces.ToString()));
				}
				else if (cell.IsNumber)
				{
					decimal number = ((Morph.FSContracts.Cell.Number)cell).Item;
					list.Add(new System.Tuple<string, string>("Model", "Number"));
					list.Add(new System.Tuple<string, string>("Decimal Places", Morph.CSContracts.Util.NumberUtil.CountDecimalPlaces(number).ToString()));
					// The formatted row is added only for non-General column formats.
					if (columnFormat != Morph.FSContracts.ColumnFormat.General)
					{
						list.Add(new System.Tuple<string, string>("Formatted Text", Morph.CSContracts.Util.ContractsUtil.GetCellText(cell, columnFormat, null)));
					}
				}
				else if (cell.IsBoolean)
				{
					list.Add(new System.Tuple<string, string>("Model", "Boolean"));
				}
				else if (cell.IsError)
				{
					list.Add(new System.Tuple<string, string>("Model", "Error"));
				}
				else if (cell.IsNothing)
				{
					list.Add(new System.Tuple<string, string>("Model", "Nothing"));
				}
				this.detailsList.ItemsSource = list;
			}
			else
			{
				this.valueText.Text = "";
				this.detailsList.ItemsSource = null;
			}
			// Resets the scroll position so that a newly shown cell isn't displayed at the
			// previous cell's offset.
			this.scrollArea.ScrollToHome();
		}

		private void LoadWindow()
		{
			WindowPlacement.Restore(this, AppServices.GetSettings().CellProfilerWindowLocationAndSize, true);
		}

		private void SaveWindow()
		{
			WindowPlacement.Save(this, AppServices.GetSettings().CellProfilerWindowLocationAndSize);
		}
	}
}
