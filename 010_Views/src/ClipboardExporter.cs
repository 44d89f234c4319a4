/*
 * Copies either a whole dataset or a set of selected cells to the clipboard as text. Each public
 * entry method first rejects empty input and asks the user to confirm large copies. It then shows
 * a wait cursor and a blocking dialog and builds the text on a worker thread through the matching
 * Build method. Afterwards it closes the dialog and puts any non-empty text on the clipboard. On
 * any exception it resets the cursor, closes the dialog and shows a localized error containing the
 * exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.CSContracts.Localization;

#region ClipboardExporter Class
internal static class ClipboardExporter
{
 #region Public Methods
 /// <summary>
 /// Copies a specified region to the clipboard as tab delimited data for download to Excel.
 /// </summary>
 /// <param name="table">Required, the dataset to copy from.</param>
 /// <param name="window">Required, the window that called this method.</param>
 public static async Task CopyDatasetAsync(IDataset table, Window window)
 {
  // A null table or one with no fields returns before any UI is shown; a table with fields but no
  // rows still goes on and copies only the header line.
  if(table == null || table.Fields.Length == 0) return;

  // The size checked is rows times fields, so 2,000 rows by 50 fields gives 100,000 and triggers
  // the question, and answering no ends the copy before any cursor or dialog change.
  if((table.Length * table.Fields.Length) >= 100000 && MessageDialogs.ConfirmYesNo(Localizer.Localize("OKCANCELSTRING"), window) == false)
  {
   return;
  }
  
  // The wait cursor and blocking dialog are set before the await and are undone on both the
  // success path and the exception path.
  Mouse.OverrideCursor = Cursors.Wait;
  DialogLauncher.ShowBlockingDialog(Localizer.Localize("COPYINGDATATOCLIPBOARD"), null, window, 200);
  
  try
  {
   // The text is built on a thread pool thread so the window stays responsive, and the method
   // resumes after the await to close the dialog and write the clipboard.
   string result = await Task.Run(() => BuildDatasetText(table));

   DialogLauncher.OnDialogClosed();
   
   // An empty result leaves the clipboard untouched.
   if(string.IsNullOrEmpty(result) == false)
   {
    WinFormsUtil.CopyToClipboard(result, 10, 10);
   }
  
   Mouse.OverrideCursor = null;
  }
  catch(Exception exception)
  {
   Mouse.OverrideCursor = null;
   DialogLauncher.OnDialogClosed();
   MessageDialogs.ShowError(String.Format(Localizer.Localize("COULDNOTCOPYDATA"), exception.Message), window);
  }
 }
 
 /// <summary>
 /// Copies a specificed region to the clipboard as tab delimited data for download to Excel.
 /// </summary>
 /// <param name="cells">Required, the dataset to copy from, is cells selected by the user by mouse.
 /// </param>
 /// <param name="window">Required, the window that called this method.</param>
 public static async void CopyCellsAsync(IEnumerable<Cell> cells, Window window)
 {
  if(CollectionUtil.IsEnumerableNullOrEmpty(cells)) return;
  
  // The sequence is enumerated here, in the emptiness check and again by BuildCellsText, so it
  // must yield the same cells each time; here the threshold counts cells directly.
  if(cells.Count() >= 100000 && MessageDialogs.ConfirmYesNo(Localizer.Localize("OKCANCELSTRING"), window) == false)
  {
   return;
  }
  
  Mouse.OverrideCursor = Cursors.Wait;
  DialogLauncher.ShowBlockingDialog(Localizer.Localize("COPYINGDATATOCLIPBOARD"), null, window, 200);
  
  try
  {
   string result = await Task.Run(() => BuildCellsText(cells));

   DialogLauncher.OnDialogClosed();
   
   if(string.IsNullOrEmpty(result) == false)
   {
    WinFormsUtil.CopyToClipboard(result, 10, 10);
   }
  
   Mouse.OverrideCursor = null;
  }
  catch(Exception exception)
  {
   Mouse.OverrideCursor = null;
   DialogLauncher.OnDialogClosed();
   MessageDialogs.ShowError(String.Format(Localizer.Localize("COULDNOTCOPYDATA"), exception.Message), window);
  }
 }
 #endregion Public Methods
 
 #region Helper Methods
 #region BuildDatasetText
 // ┌────────────────────────────────────────────────────────────────────────────── ☆ ─┐
 //  BuildDatasetText
 // └──────────────────────────────────────────────────────────────────────────── ☆ ─┘
 public static string BuildDatasetText(IDataset table)
 {
  // The first loop writes the field names separated by tabs, with no tab after the last one, and
  // collects each field's MetaColumn so that the row loop can format by column index. For example,
  // fields A and B with rows 1,2 and 3,4 give "A\tB", a newline, "1\t2", a newline and "3\t4".
  StringBuilder s = new StringBuilder();

  List<MetaColumn> metas = new List<MetaColumn>();
  for(int x = 0; x <= table.Fields.Length - 1; x++)
  {
   MetaColumn mc = table.Fields[x].MetaColumn;

   s.Append(table.Fields[x].Name);
   if(x < table.Fields.Length - 1)
   {
    s.Append('\t');
   }
   metas.Add(mc);
  }

  for(int y = 0; y <= table.Length - 1; y++)
  {
   // The line break goes before each row rather than after it, so the text has no trailing
   // newline; it is skipped only while nothing has been written yet.
   if(s.Length > 0) s.Append(Environment.NewLine);
   for(int x = 0; x <= table.Fields.Length - 1; x++)
   {
    // Each value is formatted with its own column's Format, and the third argument is passed as
    // null.
    string text = ContractsUtil.GetCellText(ContractsUtil.GetCell(table, x, y), metas[x].Format, null);
    text = text.Replace("\0", "\x00A0");    // replace null characters with non-breaking spaces
    s.Append(text);
    if(x < table.Fields.Length - 1)
    {
     s.Append('\t');
    }
   }
  }

  return(s.ToString());
 }
 #endregion BuildDatasetText
 
 #region BuildCellsText
 // ┌────────────────────────────────────────────────────────────────────────────── ☆ ─┐
 //  BuildCellsText
 // └──────────────────────────────────────────────────────────────────────────── ☆ ─┘
 public static string BuildCellsText(IEnumerable<Cell> cells)
 {
  // An empty string is returned for null or empty input, which the callers treat as nothing to
  // copy.
  if(CollectionUtil.IsEnumerableNullOrEmpty<Cell>(cells))
  {
   return(String.Empty);
  }

  StringBuilder s = new StringBuilder();

  foreach(Cell Cell in cells)
  {
   // Cells are joined one per line, each using its own ToString, with no trailing newline.
   if(s.Length > 0) s.Append(Environment.NewLine);
   s.Append(Cell.ToString());
  }
  return(s.ToString());
 }
 #endregion BuildCellsText
 #endregion Helper Methods
}
#endregion ClipboardExporter Class
