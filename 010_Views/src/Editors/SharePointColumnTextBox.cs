/*
 * Text box that loads the column titles of a SharePoint list and lets the user pick one. The list
 * name is the result of evaluating the source TypifiedText against the shared parameters and the
 * current meta dataset. UpdateControlsState passes yhn true only while a source text with a value
 * and a list driver are both set. OnEditParameters, registered through yhl, awaits
 * GetTableColumnNames, shows the sorted titles in a list picker and returns the choice.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.SharePoint;

namespace Editors
{
    /// <summary>
    /// Text box that lets the user pick a column of a SharePoint list. The list name is taken
    /// from a parameterized source text.
    /// </summary>
    internal sealed class SharePointColumnTextBox : InputTextBox
    {
        /// <summary>
        /// Belongs to the most recent load; it is replaced on each load and cancelled through
        /// CancelLoad.
        /// </summary>
        private CancellationTokenSource _cts;
        private bool _includeBlankOption;
        private bool _useCachedTitles;
        private TypifiedText _typifiedText;
        private SharePointListDriver _driver;
        private MetaDataset _metaData;

        /// <summary>
        /// Initializes a new object of the <see cref="SharePointColumnTextBox"/> class.
        /// </summary>
        public SharePointColumnTextBox()
        {
            UpdateControlsState();
            yhl(IconLibrary.esq(StringTable.bgw(1647311838)), "SharePoint.SelectColumn", OnEditParameters);
        }

        public bool GetIncludeBlankOption()
        {
            return _includeBlankOption;
        }

        public void SetIncludeBlankOption(bool value)
        {
            _includeBlankOption = value;
        }

        public bool GetUseCachedTitles()
        {
            return _useCachedTitles;
        }

        public void SetUseCachedTitles(bool value)
        {
            _useCachedTitles = value;
        }

        /// <summary>
        /// The current text is the picker's initial selection, and the picker writes the choice
        /// back through the same ref variable. An empty string is returned when no titles were
        /// loaded, the load failed or was cancelled, or the picker returned false.
        /// </summary>
        private async Task<string> OnEditParameters(string text)
        {
            var cs = await GetTableColumnNames();
            if (!CollectionUtil.IsListNullOrEmpty(cs))
            {
                object initial = text;
                if (ListPickerDialog.zye(cs, ref initial, null,
                    "SharePoint.SelectColumn", Window.GetWindow(this)))
                {
                    return initial.ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Evaluation errors are shown to the user and turned into an empty name, which
        /// GetTableColumnNames treats as nothing to load.
        /// </summary>
        private string GetParametrizedTableName()
        {
            try
            {
                if (GetSourceText() != null)
                {
                    return GetSourceText().GetTextValue(AppIcons.heb().Parameters, GetMetaDataset());
                }
            }
            catch (Exception ex)
            {
                MessageBoxService.lro("Text error: " + ex.Message, this);
            }

            return string.Empty;
        }

        /// <summary>
        /// Cancels loading of the column titles.
        /// </summary>
        public void CancelLoad()
        {
            _cts?.Cancel();
        }

        private void UpdateControlsState()
        {
            // SetSourceText and SetListDriver re-run this; SetMetaDataset does not, because the
            // meta dataset is only read when the name is evaluated.
            yhn(_typifiedText != null && _typifiedText.HasValue && _driver != null);
        }

        /// <summary>
        /// Gets the typified text.
        /// </summary>
        /// <returns>TypifiedText.</returns>
        public TypifiedText GetSourceText()
        {
            return _typifiedText;
        }

        /// <summary>
        /// Sets the typified text.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetSourceText(TypifiedText value)
        {
            _typifiedText = value;

            UpdateControlsState();
        }

        /// <summary>
        /// Gets the driver.
        /// </summary>
        /// <returns>SharePointListDriver.</returns>
        public SharePointListDriver GetListDriver()
        {
            return _driver;
        }

        /// <summary>
        /// Sets the driver.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetListDriver(SharePointListDriver value)
        {
            _driver = value;

            UpdateControlsState();
        }

        /// <summary>
        /// Gets the current meta dataset.
        /// </summary>
        /// <returns>MetaDataset.</returns>
        public MetaDataset GetMetaDataset()
        {
            return _metaData;
        }

        /// <summary>
        /// Sets the current meta dataset.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetMetaDataset(MetaDataset value)
        {
            _metaData = value;
        }

        /// <summary>
        /// Returns null when the driver or text is missing, the name evaluates empty, no titles
        /// come back, or the load is cancelled or fails. Otherwise it returns a new sorted list.
        /// The wait cursor and busy indicator are reset on every exit once loading starts.
        /// </summary>
        private async Task<List<string>> GetTableColumnNames()
        {
            if (_driver == null || _typifiedText == null) return null;

            var tableName = GetParametrizedTableName();
            if (string.IsNullOrEmpty(tableName)) return null;

            try
            {
                // Cancels an earlier load that is still running before its source is replaced, so
                // only the newest request keeps a live token.
                CancelLoad();

                _cts = new CancellationTokenSource();
                Mouse.OverrideCursor = Cursors.Wait;

                BusyIndicator.ldd("SharePoint.GettingDataInProgress", _cts, null, 500);

                var titles = await _driver.GetColumnTitlesAsync(tableName, _cts.Token, GetUseCachedTitles());
                BusyIndicator.lde();

                Mouse.OverrideCursor = null;
                if (CollectionUtil.IsListNullOrEmpty(titles))
                {
                    MessageBoxService.lro("SharePoint.NoColumnsFound", this);
                }
                else
                {
                    var titleList = new List<string>(titles);
                    // With the blank option on, the Id column is dropped before sorting. For
                    // example, Title, Id, Amount becomes Amount, Title. With the option off, the
                    // same titles become Amount, Id, Title.
                    if (GetIncludeBlankOption() && titleList.Contains("Id")) titleList.Remove("Id");
                    titleList.Sort();

                    return titleList;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is silent: only the indicator and cursor are reset, and null is
                // returned.
                BusyIndicator.lde();
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                BusyIndicator.lde();
                Mouse.OverrideCursor = null;
                // The message key and the exception text are joined into one string with a comma.
                MessageBoxService.lro("SharePoint.CheckTableNameFailed," + ex.Message, this);
            }

            return null;
        }
    }
}
