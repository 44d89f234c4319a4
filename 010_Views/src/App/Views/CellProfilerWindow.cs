/*
 * Shows one cell's value and a list of label/value rows describing it, where the rows depend on
 * which kind flag the cell reports (text, number, boolean, error or nothing). The constructor
 * restores the saved window position and size before filling in content. Closing the window writes
 * them back to the same configuration entry that LoadWindow reads. PopulateProfile is public, so
 * it can refill an already open window with another cell.
 */
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    internal sealed partial class CellProfilerWindow : Window
    {
        public CellProfilerWindow(Cell cell, ColumnFormat format)
        {
            InitializeComponent();
            LoadWindow();
            PopulateProfile(cell, format);
        }

        protected override void OnClosed(EventArgs e)
        {
            SaveWindow();
            base.OnClosed(e);
        }

        /// <summary>
        /// Every branch starts with a row under the same label key, and a null cell instead shows a
        /// localized placeholder and clears the list.
        /// </summary>
        public void PopulateProfile(Cell cell, ColumnFormat format)
        {
            if (cell != null)
            {
                var e = cell.ToString();
                ValueText.Text = e;

                var list = new List<Tuple<string, string>>();
                if (cell.IsText)
                {
                    list.Add(new Tuple<string, string>(LocalizeKey(StringResources.bcp(1620350415)), StringResources.bcp(1620318174)));
                    list.Add(new Tuple<string, string>(LocalizeKey(StringResources.bcp(1620327871)), e.Length.ToString()));
                    var trimStart = e.TrimStart();
                    // Leading whitespace is the length TrimStart removed; for "  ab " this gives 5
                    // - 3 = 2.
                    var i = e.Length - trimStart.Length;
                    list.Add(new Tuple<string, string>(LocalizeKey(StringResources.bcp(1620327848)), i.ToString()));
                    // Trailing whitespace is measured on the already start-trimmed string, so the
                    // same "  ab " gives 3 - 2 = 1 and leading spaces are not counted twice.
                    var j = trimStart.Length - trimStart.TrimEnd().Length;
                    list.Add(new Tuple<string, string>(LocalizeKey(StringResources.bcp(1620327773)), j.ToString()));
                }
                else if (cell.IsNumber)
                {
                    var number = ((Cell.Number)cell).Item;
                    list.Add(new Tuple<string, string>(LocalizeKey(StringResources.bcp(1620350415)), StringResources.bcp(1620327751)));
                    list.Add(new Tuple<string, string>(LocalizeKey(StringResources.bcp(1620327792)), NumberUtil.CountDecimalPlaces(number).ToString()));
                    // A formatted-text row is added only when the format is nonzero; otherwise the
                    // number has just the decimal-places row.
                    if (format != 0)
                    {
                        list.Add(new Tuple<string, string>(LocalizeKey(StringResources.bcp(1620327779)), ContractsUtil.GetCellText(cell, format, null)));
                    }
                }
                else if (cell.IsBoolean)
                {
                    list.Add(new Tuple<string, string>(LocalizeKey(StringResources.bcp(1620350415)), StringResources.bcp(1620327701)));
                }
                else if (cell.IsError)
                {
                    list.Add(new Tuple<string, string>(LocalizeKey(StringResources.bcp(1620350415)), StringResources.bcp(1620377155)));
                }
                else if (cell.IsNothing)
                {
                    list.Add(new Tuple<string, string>(LocalizeKey(StringResources.bcp(1620350415)), StringResources.bcp(1620327687)));
                }
                // If no kind flag matched, the list stays empty and no rows appear, but the value
                // text is still shown.
                PropertyList.ItemsSource = list;
            }
            else
            {
                ValueText.Text = LocalizeKey(StringResources.bcp(1620327732));
                PropertyList.ItemsSource = null;
            }
            // Resets scrolling so a repopulated window starts at the top instead of keeping the
            // previous cell's scroll offset.
            ScrollHost.ScrollToHome();
        }

        private void LoadWindow()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppContext2.buk().CellProfilerWindowLocationAndSize, true);
        }

        private void SaveWindow()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppContext2.buk().CellProfilerWindowLocationAndSize);
        }

        protected string LocalizeKey(string v)
        {
            // A null localization result becomes an empty string, so labels and the placeholder
            // never receive null.
            return Localizer.Localize(this, v) ?? string.Empty;
        }
    }
}
