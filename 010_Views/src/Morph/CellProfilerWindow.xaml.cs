/*
 * Shows one cell's value and a list of label and value pairs describing it, and keeps the window's
 * location and size in a LocationAndSize passed in by the caller. The constructor restores that
 * location and size and then fills the window, and OnClosed saves them. ShowData is public and can
 * be called again to show another cell. It picks the properties by cell kind, and a null cell
 * shows a no-selection text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Morph
{
    /// <summary>
    /// A window that shows a reading of a cell's properties
    /// </summary>
    internal partial class CellProfilerWindow : Window
    {
        public const int DefaultWidth = 250;
        public const int DefaultHeight = 250;
        /// <summary>
        /// The caller owns this object. Its values are read in the constructor and written back
        /// when the window closes.
        /// </summary>
        private readonly LocationAndSize _locationAndSize;

        public CellProfilerWindow(Cell cell, ColumnFormat columnFormat, LocationAndSize locationAndSize)
        {
            InitializeComponent();
            _locationAndSize = locationAndSize;
            ReadSettings();
            ShowData(cell, columnFormat);
        }

       protected override void OnClosed(EventArgs e)
        {
            SaveSettings();
            base.OnClosed(e);
        }

        public void ShowData(Cell cell, ColumnFormat columnFormat)
        {
            if (cell != null)
            {
                var text = cell.ToString();
                tbValue.Text = text;
                var props = new List<Tuple<string, string>>();
                // The cases are tested in order and the first match wins. A cell matching none of
                // them gets an empty property list.
                switch (cell)
                {
                    case var _ when cell.IsText:
                    {
                        props.Add(new Tuple<string, string>(Localizer.Localize("Cell Type"), "Text"));
                        props.Add(new Tuple<string, string>(Localizer.Localize("Length of Value"), text.Length.ToString()));
                        // TrimStart and TrimEnd remove all whitespace, not only spaces. For
                        // example, with " ab " (length 5), trim is "ab " (length 3), so there are
                        // 2 leading and 1 trailing. An all-whitespace text of length 3 gives 3
                        // leading and 0 trailing.
                        var trim = text.TrimStart();
                        props.Add(new Tuple<string, string>(Localizer.Localize("Leading Spaces"), (text.Length - trim.Length).ToString()));
                        props.Add(new Tuple<string, string>(Localizer.Localize("Trailing Spaces"), (trim.Length - trim.TrimEnd().Length).ToString()));
                        break;
                    }
                    case var _ when cell.IsNumber:
                    {
                        var d = ((Cell.Number)cell).Item;
                        props.Add(new Tuple<string, string>(Localizer.Localize("Cell Type"), "Number"));
                        props.Add(new Tuple<string, string>(Localizer.Localize("Decimal Precision"), CSContracts.Util.NumberUtil.CountDecimalPlaces(d).ToString()));

                        // A zero format adds no formatted value. Otherwise the formatted value is
                        // listed only when it differs from the plain text.
                        if (columnFormat != 0)
                        {
                            var formattedText = ContractsUtil.GetCellText(cell, columnFormat, null);
                            if (formattedText != text)
                            {
                                props.Add(new Tuple<string, string>(Localizer.Localize("Formatted Value"), formattedText));
                            }
                        }
                        break;
                    }
                    case var _ when cell.IsBoolean:
                        props.Add(new Tuple<string, string>(Localizer.Localize("Cell Type"), "Boolean"));
                        break;
                    case var _ when cell.IsError:
                        props.Add(new Tuple<string, string>(Localizer.Localize("Cell Type"), "Error"));
                        break;
                    case var _ when cell.IsNothing:
                        props.Add(new Tuple<string, string>(Localizer.Localize("Cell Type"), "Empty"));
                        break;
                }
                ctlProperties.ItemsSource = props;
            }
            else
            {
                tbValue.Text = Localizer.Localize("<no selection>");
                // Clears the property list left by the previous cell.
                ctlProperties.ItemsSource = null;
            }

            // Moves the view back to the top so that a new cell is not shown at the scroll
            // position of the last one.
            scrollViewer.ScrollToHome();
        }

        private void ReadSettings()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, _locationAndSize);
        }

        private void SaveSettings()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, _locationAndSize);
        }
    }
}
