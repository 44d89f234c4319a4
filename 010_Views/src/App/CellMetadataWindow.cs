/*
 * Shows a read-only breakdown of one cell: the cell's text goes into a note field, and a list of
 * label/value pairs describes its kind plus details for text and numbers. The window's position
 * and size are restored from the module settings when it is built and saved back when it closes.
 * ShowCell can be called again on an open window to replace what it shows.
 */
namespace App {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    
    
    internal sealed partial class CellMetadataWindow : System.Windows.Window {
        
        /// <summary>
        /// InitializeComponent has to run first, because placement and ShowCell both touch the
        /// named controls it creates.
        /// </summary>
        public CellMetadataWindow(Cell val, ColumnFormat format) {
            this.InitializeComponent();
            this.RestorePlacement();
            this.ShowCell(val, format);
        }
        
        protected override void OnClosed(System.EventArgs e) {
            this.SavePlacement();
            base.OnClosed(e);
        }
        
        public void ShowCell(Cell val, ColumnFormat format) {
            if ((val != null)) {
                List<Tuple<string, string>> items;
                string content = val.ToString();
                this.NoteText.Text = content;
                items = new List<Tuple<string, string>>();
                if (val.IsText) {
                    items.Add(new Tuple<string, string>("Type", "Text"));
                    items.Add(new Tuple<string, string>("Length", content.Length.ToString()));
                    string leftTrimmed = content.TrimStart();
                    // Leading blanks are the difference in length before and after TrimStart;
                    // trailing blanks are then measured on the left-trimmed string. For "  ab "
                    // this gives left 2 (5 - 3) and right 1 (3 - 2). An all-blank "   " gives left
                    // 3 and right 0, so no blank is counted twice.
                    int leftZone = (content.Length - leftTrimmed.Length);
                    items.Add(new Tuple<string, string>("Left Blanks", leftZone.ToString()));
                    int rightZone = (leftTrimmed.Length - leftTrimmed.TrimEnd().Length);
                    items.Add(new Tuple<string, string>("Right Blanks", rightZone.ToString()));
                }
                else if (val.IsNumber) {
                    decimal item = ((Cell.Number)(val)).Item;
                    items.Add(new Tuple<string, string>("Type", "Number"));
                    items.Add(new Tuple<string, string>("Decimals", NumberUtil.CountDecimalPlaces(item).ToString()));
                    // The formatted value is only listed when the column format is not StandardF.
                    if ((format != ColumnFormat.StandardF)) {
                        items.Add(new Tuple<string, string>("Formatted Value", ContractsUtil.GetCellText(val, format)));
                    }
                }
                else if (val.IsBoolean) {
                    items.Add(new Tuple<string, string>("Type", "Boolean"));
                }
                else if (val.IsError) {
                    items.Add(new Tuple<string, string>("Type", "Error"));
                }
                else if (val.IsNothing) {
                    items.Add(new Tuple<string, string>("Type", "Empty"));
                }
                // Boolean, Error and Empty cells get only a Type row; a cell matching none of the
                // checks gets an empty list.
                this.DetailsList.ItemsSource = items;
            }
            else {
                this.NoteText.Text = "<undefined cell>";
                this.DetailsList.ItemsSource = null;
            }
            // Scrolls back to the top so a reused window does not keep the offset from the
            // previous cell.
            this.ContentScroller.ScrollToHome();
        }
        
        private void RestorePlacement() {
            WindowPlacement.Restore(this, ModuleContext.GetSettings().CellMetadataWindowLocationAndSize, true);
        }
        
        private void SavePlacement() {
            WindowPlacement.Save(this, ModuleContext.GetSettings().CellMetadataWindowLocationAndSize);
        }
    }
}
