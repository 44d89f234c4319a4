/*
 * Edits fixed-width column definitions in a column control (ctlColumns) and shows a preview grid
 * (grdPreview) of the parsed data. SetAvailabilityOfControls recomputes the three buttons' enabled
 * state from ctlColumns after every change: events from the assigned column collection, selection
 * changes, Clear, Refresh, ShowPreview and ShowError. ShowPreview appends the text, loads the
 * dataset and sizes each grid column from the matching column definition. Any exception it raises
 * goes to ShowError, which appends the message and empties the grid.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Interfaces;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.FSContracts;


namespace Morph.Actions
{
    internal partial class ImportFixedWidthTextExtenderControl : UserControl, IActionEditor
    {
        #region constructor
        public ImportFixedWidthTextExtenderControl()
        {
            InitializeComponent();
        }
        #endregion

        #region properties
        public FixedWidthColumnCollection Columns
        {
            get
            {
                return ctlColumns.Columns;
            }
            set
            {
                // The handlers are detached from the previous collection and attached to the
                // collection just assigned.
                if (ctlColumns.Columns != null)
                {
                    // Without this detach, the old collection would keep calling the handlers and
                    // keep this control referenced through the delegates.
                    ctlColumns.Columns.CollectionChanged -= columns_CollectionChanged;
                    ctlColumns.Columns.PropertyChanged -= columns_PropertyChanged;
                }
                ctlColumns.Columns = value;

                ctlColumns.Columns.CollectionChanged += columns_CollectionChanged;
                ctlColumns.Columns.PropertyChanged += columns_PropertyChanged;

                // Called here because replacing the collection raises no CollectionChanged event
                // of its own.
                SetAvailabilityOfControls();
            }
        }

        public int SelectedColumn
        {
            get
            {
                // The getter and setter reach different members of ctlColumns: the getter reads
                // GetCharCount and the setter calls SetMaxLines.
                return ctlColumns.GetCharCount();
            }
            set
            {
                ctlColumns.SetMaxLines(value);
            }
        }

        private void columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void columns_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void ctlColumns_SelectionChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }
        #endregion

        #region movemenet of columns
        public void Clear()
        {
            ctlColumns.ClearText();
            grdPreview.ClearGrid();

            SetAvailabilityOfControls();
        }

        public void Refresh()
        {
            ctlColumns.Refresh();

            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Each button's state comes from a separate query on ctlColumns, so the three can be
        /// enabled independently of one another.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            btnAdd.IsEnabled = ctlColumns.CanScrollUp();
            btnRemove.IsEnabled = ctlColumns.HasSelection();
            btnRemoveAll.IsEnabled = ctlColumns.IsAtEnd();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            ctlColumns.MoveToStart();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            ctlColumns.MoveToEnd();
        }

        private void btnRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            ctlColumns.ResetScroll();
        }

        #endregion

        #region  working with the Preview
        public void ShowPreview(string text,
            Dataset dataset)
        {
            try
            {
                // Layout is brought up to date first so that the line counts read from ctlColumns
                // below reflect the current size.
                this.UpdateLayout();

                ctlColumns.AppendLine(text);

                grdPreview.LoadDataset(dataset);

                // Grid columns with a matching definition get 6.5 units per character; for
                // example, width 10 gives (int)65.0 = 65.
                for (int i = 0; i < grdPreview.Columns.Count; i++)
                {
                    if (i > Columns.Count - 1)
                    {
                        // Grid columns beyond the defined ones are sized from the lines that are
                        // not visible; if that difference is zero or less, the grid's own width is
                        // kept.
                        int extraSpace = ctlColumns.GetLineCount() - ctlColumns.GetVisibleLineCount();
                        if (extraSpace > 0)
                        {
                            grdPreview.Columns[i].Width = (int)(extraSpace * 6.5);
                        }
                    }
                    else
                    {
                        grdPreview.Columns[i].Width = (int)(Columns[i].Width * 6.5);
                    }

                    // Clamp to 25..1000: width 3 gives (int)19.5 = 19, raised to 25, and width 200
                    // gives 1300, cut to 1000.
                    if (grdPreview.Columns[i].Width < 25) 
                    {
                        grdPreview.Columns[i].Width = 25;
                    }

                    if (grdPreview.Columns[i].Width > 1000)
                    {
                        grdPreview.Columns[i].Width = 1000;
                    }
                }

                grdPreview.RefreshGrid();

                SetAvailabilityOfControls();
            } 
            catch (Exception ex)
            {
                // The message template goes through Localizer before formatting, so {0} must
                // survive translation.
                ShowError(string.Format(Localizer.Localize("Error displaying the Preview: {0}"), ex.Message));
            }
        }

        public void ShowError(string msg)
        {
            ctlColumns.AppendText(msg);

            // The grid is emptied so no stale preview stays next to the error text.
            grdPreview.ClearGrid();

            SetAvailabilityOfControls();
        }

        public FontSizeSetting TableFontSize
        {
            get
            {
                return grdPreview.GetGridSettings();
            }
            set
            {
                grdPreview.SetGridSettings(value);
            }
        }
        #endregion
    }
}
