/*
 * Shows the value and type-specific details of a single spreadsheet cell in one reusable, owned
 * tool window. ShowForCell reuses the window currently registered with AppServices and refills it;
 * otherwise it builds a new one. The constructor registers the window, restores its saved
 * placement and fills it. Closing unregisters it so the next call creates a fresh window, and
 * closing saves the placement again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.CSContracts;
namespace Views
{
	internal sealed partial class CellMetadataWindow : Window
	{
		public CellMetadataWindow(Morph.FSContracts.Cell cell, ColumnFormat format)
		{
			InitializeComponent();
				// Registering before anything else lets ShowForCell find this window and refill it
				// instead of opening a second one.
				AppServices.SetCellMetadataWindow(this);
				Owner = AppServices.GetMainWindow();
				RestorePlacement();
				ShowCell(cell, format);
		}
		protected override void OnClosing(CancelEventArgs e)
		{
				AppServices.SetCellMetadataWindow(null);
				base.OnClosing(e);
		}
		protected override void OnClosed(EventArgs e)
		{
				SavePlacement();
				base.OnClosed(e);
		}
		/// <summary>
		/// Each call replaces both the value text and the whole details list, so one window can be
		/// refilled for different cells.
		/// </summary>
		public void ShowCell(Morph.FSContracts.Cell cell, ColumnFormat format)
		{
				if (cell != null)
				{
					String text = cell.ToString();
					valueText.Text = text;
					// Label/value pairs for the details list; every cell kind adds a first pair
					// with the same label key and a kind-specific value.
					List<Tuple<String, String>> details = new List<Tuple<String, String>>();
					if (cell.IsText)
					{
						details.Add(new Tuple<String, String>(ResourceStrings.Lookup(1419672330), ResourceStrings.Lookup(1419672343)));
						details.Add(new Tuple<String, String>(ResourceStrings.Lookup(1419672348), text.Length.ToString()));
						{
						    String trimmedStart = text.TrimStart();
						    {
						        // Leading and trailing whitespace are counted in two steps so a
						        // blank string is not counted twice: "  ab " has length 5 and
						        // TrimStart leaves "ab " (3), giving 2 leading; TrimEnd leaves
						        // "ab", giving 1 trailing. For "   " it gives 3 leading and 0
						        // trailing.
						        Int32 leadingSpaces = text.Length - trimmedStart.Length;
								details.Add(new Tuple<String, String>(ResourceStrings.Lookup(1419672367), leadingSpaces.ToString()));
						        {
						            Int32 trailingSpaces = trimmedStart.Length - trimmedStart.TrimEnd().Length;
									details.Add(new Tuple<String, String>(ResourceStrings.Lookup(1419672514), trailingSpaces.ToString()));
						        }
						    }
						}
					}
					else if (cell.IsNumber)
					{
						{
						    Decimal number = ((Cell.Number)cell).Item;
							details.Add(new Tuple<String, String>(ResourceStrings.Lookup(1419672330), ResourceStrings.Lookup(1419672532)));
							details.Add(new Tuple<String, String>(ResourceStrings.Lookup(1419672551), NumberUtil.CountDecimalPlaces(number).ToString()));
							// The formatted text is added only when a non-default column format
							// was passed in.
							if (format != default(ColumnFormat))
							{
								details.Add(new Tuple<String, String>(ResourceStrings.Lookup(1419672560), ContractsUtil.GetCellText(cell, format, null)));
							}
						}
					}
					else if (cell.IsBoolean)
					{
						details.Add(new Tuple<String, String>(ResourceStrings.Lookup(1419672330), ResourceStrings.Lookup(1419672458)));
					}
					else if (cell.IsError)
					{
						details.Add(new Tuple<String, String>(ResourceStrings.Lookup(1419672330), ResourceStrings.Lookup(1419672468)));
					}
					else if (cell.IsNothing)
					{
						details.Add(new Tuple<String, String>(ResourceStrings.Lookup(1419672330), ResourceStrings.Lookup(1419672480)));
					}
					detailsList.ItemsSource = details;
				}
				else
				{
					// A null cell shows a placeholder string and empties the details list.
					valueText.Text = ResourceStrings.Lookup(1419672503);
					detailsList.ItemsSource = null;
				}
				// Each refill scrolls back to the top so a long earlier cell does not leave the
				// view scrolled down.
				contentScroller.ScrollToHome();
		}
		private void RestorePlacement()
		{
				WindowPlacement.Restore(this, AppServices.GetSettings().CellMetadataWindowLocationAndSize, true);
		}
		private void SavePlacement()
		{
				WindowPlacement.Save(this, AppServices.GetSettings().CellMetadataWindowLocationAndSize);
		}
		public static void ShowForCell(Morph.FSContracts.Cell cell, ColumnFormat format)
		{
				if (AppServices.GetCellMetadataWindow() != null)
				{
					AppServices.GetCellMetadataWindow().ShowCell(cell, format);
				}
				else
				{
					CellMetadataWindow window = new CellMetadataWindow(cell, format);
					window.Show();
				}
		}
	}
}
