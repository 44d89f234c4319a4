/*
 * Displays the details of a single cell: its text as a summary and label/value rows that depend on
 * the kind of value. The window's location and size are read from configuration in the constructor
 * and written back when it closes. ShowCell can be called again on an open window to switch to
 * another cell.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Helpers;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using MessageBoxOptions = System.Windows.MessageBoxOptions;
using System;
using System.Collections.Generic;
using System.Windows;

namespace App.Views
{
    internal sealed partial class CellProfilerWindow : Window
    {

        #region Constructors

        public CellProfilerWindow(Cell e, ColumnFormat s)
        {
            InitializeComponent();
            RestoreLocationAndSize();
            ShowCell(e, s);
        }

        #endregion

        protected override void OnClosed(EventArgs e)
        {
            SaveLocationAndSize();
            base.OnClosed(e);
        }

        public void ShowCell(Cell e, ColumnFormat s)
        {
            if (e != null)
            {
                // This one string feeds both the summary and the text measurements below.
                var cell = e.ToString();
                summaryText.Text = cell;
                var rows = new List<Tuple<string, string>>();
                if (e.IsText)
                {
                    rows.Add(new Tuple<string, string>(Localize("c_Type"), "Text"));
                    rows.Add(new Tuple<string, string>(Localize("c_Length"), cell.Length.ToString()));
                    // An empty char array trims whitespace. For "  ab " (length 5) the
                    // left-trimmed string has length 3, giving 2 left whitespaces.
                    var leftTrimmed = cell.TrimStart(new char[0]);
                    var leftWhitespaces = cell.Length - leftTrimmed.Length;
                    rows.Add(new Tuple<string, string>(Localize("c_LeftWhitespaces"), leftWhitespaces.ToString()));
                    // The right count is measured on the left-trimmed string, so "  ab " gives 3 −
                    // 2 = 1. An all-whitespace "   " counts as 3 left and 0 right.
                    var rightWhitespaces = leftTrimmed.Length - leftTrimmed.TrimEnd(new char[0]).Length;
                    rows.Add(new Tuple<string, string>(Localize("c_RightWhitespaces"), rightWhitespaces.ToString()));
                }
                else if (e.IsNumber)
                {
                    var cell2 = (Cell.Number)e;
                    var item = cell2.Item;
                    rows.Add(new Tuple<string, string>(Localize("c_Type"), "Number"));
                    rows.Add(new Tuple<string, string>(Localize("c_DecimalPlaces"), NumberUtil.CountDecimalPlaces(item).ToString()));
                    // The formatted text appears only when the column has a format; GetCellText
                    // renders the cell with that format.
                    if (s != ColumnFormat.Unspecified)
                    {
                        rows.Add(new Tuple<string, string>(Localize("c_ColumnFormat"), ContractsUtil.GetCellText(e, s, null)));
                    }
                }
                else if (e.IsBoolean)
                {
                    rows.Add(new Tuple<string, string>(Localize("c_Type"), "Boolean"));
                }
                else if (e.IsError)
                {
                    rows.Add(new Tuple<string, string>(Localize("c_Type"), "Error"));
                }
                else if (e.IsNothing)
                {
                    rows.Add(new Tuple<string, string>(Localize("c_Type"), "Nothing"));
                }
                // A cell that matches none of the kinds gets an empty list, so only the summary
                // shows.
                detailsItems.ItemsSource = rows;
            }
            else
            {
                summaryText.Text = Localize("c_DataIsNotAvailable");
                detailsItems.ItemsSource = null;
            }
            // Each shown cell starts scrolled to the top.
            scrollViewer.ScrollToHome();
        }

        private void RestoreLocationAndSize()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppShell.kqv().CellProfilerWindowLocationAndSize, true);
        }

        private void SaveLocationAndSize()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppShell.kqv().CellProfilerWindowLocationAndSize);
        }

        protected string Localize(string e)
        {
            // A missing key yields an empty string, never null.
            return Localizer.Localize(this, e) ?? string.Empty;
        }
    }
}
