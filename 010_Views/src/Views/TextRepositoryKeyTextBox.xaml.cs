/*
 * Edits a shared-memory key and shows the value currently stored under it. Typing in the key box
 * is debounced through an EventLatch, which after 200 ms calls Tx with the trimmed key and a
 * cancellation token. Tx recalls the key from the selected space and updates the displayed value,
 * existingKeyValid and the browse button caption. RefreshAsync loads the stored ValuePath, runs Tx
 * directly and then lays out the view for a server or local repository. The key box's async action
 * lists all keys for a picker, and OnKeyClick opens a key/value dialog whose result is written
 * back without triggering another recall.
 */
using Morph.Catalog.Results;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// Interaction logic for TextRepositoryKeyTextBox.xaml
    /// </summary>
    internal sealed partial class SharedMemoryValueEditor2 : CatalogItemPageBase
    {
        private bool existingKeyValid;
        private readonly EventLatch<string> keyValidator;
        /// <summary>
        /// Static, so starting a key listing from any instance cancels a listing still running in
        /// any other instance.
        /// </summary>
        private static CancellationTokenSource? keyValidationListingCancellationTokenSource;
        /// <summary>
        /// Each raise of the latch takes this source's current token, so replacing it in
        /// CancelPending cancels pending recalls while later typing gets a fresh token.
        /// </summary>
        private CancellationTokenSource keyValidationCancellationTokenSource = new CancellationTokenSource();

        public SharedMemoryValueEditor2(CatalogItem catalogItem, CatalogResultBase catalogResult) : base(catalogItem, catalogResult)
        {
            keyValidator = new EventLatch<string>(Tx, TimeSpan.FromMilliseconds(200));
            InitializeComponent();
            // SelectKey becomes the key box's async action, shown with the select-key image and
            // title.
            TextBox.ConfigureAsyncAction(ImageLoader.GetImage(GridString.SelectKeyImage), GridString.SelectKeyTitle, SelectKey);
        }

        public MetricResult GetMetricResult()
        {
            return (MetricResult)GetResult();
        }

        public override async void RefreshAsync()
        {
            SetValue(GetMetricResult().ValuePath);
            // Tx is awaited directly with CancellationToken.None, so the value and caption are
            // filled without waiting for the latch delay and CancelPending cannot stop this
            // recall.
            await Tx(GetMetricResult().ValuePath, CancellationToken.None);
            SetValuePresenter();
        }

        public override void SyncValuePath()
        {
            GetMetricResult().ValuePath = GetValue();
        }

        public override bool TrySave(Action? onInvalid = null)
        {
            // Only checks that a key was entered; nothing is stored here.
            var ok = TextBox.ValidateInput(GridString.KeyRequiredMessage, false, onInvalid, false);

            return ok;
        }

        public override void CancelPending()
        {
            keyValidationCancellationTokenSource?.Cancel();
            keyValidationCancellationTokenSource = new CancellationTokenSource();
        }

        public string GetValue()
        {
            // Trimmed, so "  key " is saved and recalled as "key".
            return TextBox.Text.Trim();
        }

        public void SetValue(string keyValue)
        {
            TextBox.Text = keyValue;
        }

        private string ValueValue { get { return ValueTextBox.Text; } set { ValueTextBox.Text = value; } }

        private void SetValuePresenter()
        {
            // Server mode shows the editable value box, hint and browse button and enables the key
            // picker. Local mode shows ValuePresenter instead and disables the picker.
            if (DataConnectorRepositoryManager.UseServerRepository)
            {
                Border.BorderBrush = (Brush)FindResource(GridString.SharedMemoryTextBoxBorderBrushServer);
                Border.Background = (Brush)FindResource(GridString.SharedMemoryTextBoxDisplayBackgroundServer);
                Border.BorderThickness = new Thickness(0);
                KeyHeading.Margin = new Thickness(0);
                TextBox.Margin = new Thickness(0, 5, 0, 5);
                WpfUtil.SetVisibility(false, ValuePresenter);
                WpfUtil.SetVisibility(true, ValueTextBox, hintBlock, browseButton);
                TextBox.SetActionEnabled(true);
                return;
            }

            Border.BorderBrush = (Brush)FindResource(GridString.SharedMemoryTextBoxBorderBrushLocal);
            Border.Background = (Brush)FindResource(GridString.SharedMemoryTextBoxDisplayBackgroundLocal);
            Border.BorderThickness = new Thickness(1);
            KeyHeading.Margin = new Thickness(5, 0, 0, 0);
            TextBox.Margin = new Thickness(5, 5, 0, 5);
            WpfUtil.SetVisibility(true, ValuePresenter);
            // Hidden rather than collapsed, so these controls still keep their layout space in
            // local mode.
            ValueTextBox.Visibility = Visibility.Hidden;
            hintBlock.Visibility = Visibility.Hidden;
            browseButton.Visibility = Visibility.Hidden;
            TextBox.SetActionEnabled(false);
        }

        private void MetricGridTextBox1_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            keyValidator.Raise(GetValue(), keyValidationCancellationTokenSource.Token);
        }

        private async Task Tx(string latchData, CancellationToken cancellationToken)
        {
            // An empty key skips the recall and resets the view to the "define value" state.
            if (!string.IsNullOrEmpty(latchData))
            {
                Cell? memorykeyFound = null;

                try
                {
                    memorykeyFound = await SharedMemoryProvider.GetSharedMemory().Recall(ServerIdentity.GetSelectedSpaceName(), latchData, false, cancellationToken);
                }
                catch (OperationCanceledException)
                {

                }
                catch (Exception ex)
                {
                    Loggers.MutableState.Error(ex, GridString.SharedMemoryRecallFailed);
                }


                // A cancelled or failed recall leaves memorykeyFound null and is treated like a
                // missing key.
                if (memorykeyFound is not null)
                {
                    ValueValue = memorykeyFound.ToString();
                    // A cell that reports an error still has its text shown, but the key does not
                    // count as valid.
                    existingKeyValid = !memorykeyFound.IsError;
                }
                else
                {
                    ValueValue = "";
                    existingKeyValid = false;
                }

                browseButton.Content = existingKeyValid ? GridString.ExistingValueButtonClickToAssign : GridString.ExistingValueButtonDefineValue;
            }
            else
            {
                ValueValue = "";
                browseButton.Content = GridString.ExistingValueButtonDefineValue;
                existingKeyValid = false;
            }
        }

        public static async Task<List<string>?> LoadKeysAsync(Window? copyWindow)
        {
            try
            {
                // Any listing already in progress is cancelled before the new one starts.
                keyValidationListingCancellationTokenSource?.Cancel();
                keyValidationListingCancellationTokenSource = new CancellationTokenSource();

                // The blocking dialog receives the same token source that is passed to List.
                BusyIndicator.ShowBlockingDialog(GridString.LoadingSharedMemoryKeys, keyValidationListingCancellationTokenSource, null, 200);
                var keys = await SharedMemoryProvider.GetSharedMemory().List(ServerIdentity.GetSelectedSpaceName(), string.Empty, keyValidationListingCancellationTokenSource.Token, 0, 0);
                BusyIndicator.OnDialogClosed();

                // Keys are sorted with the default string comparer. An empty result is still
                // returned as an empty list after the error message.
                var result = keys.Select(n => n.Key).OrderBy(n => n).ToList();
                if (CollectionUtil.IsListNullOrEmpty(result))
                {
                    MessageDialogs.ShowError(GridString.NoSharedMemoryKeys, copyWindow);
                }
                return result;
            }
            catch (OperationCanceledException)
            {
                // Cancellation only closes the busy dialog, so the method falls through and
                // returns null without a message.
                BusyIndicator.OnDialogClosed();
            }
            catch (Exception ex)
            {
                BusyIndicator.OnDialogClosed();
                MessageDialogs.ShowError(GridString.SharedMemoryListFailed + ex.Message, copyWindow);
            }

            return null;
        }

        private async Task<string?> SelectKey(string oldKey)
        {
            var keys = await LoadKeysAsync(Window.GetWindow(this));
            if (!CollectionUtil.IsListNullOrEmpty(keys))
            {
                // The old key is the picker's starting selection and is replaced by the chosen
                // item when the picker returns true.
                object key = oldKey;
                if (PickerDialog.ShowPicker(keys, ref key, null, GridString.SelectKeyTitle, Window.GetWindow(this)))
                {
                    return key.ToString();
                }
            }
            return null;
        }

        private void OnKeyClick(object sender, RoutedEventArgs e)
        {
            var key = GetValue();
            var value = ValueValue;
            if (SharedMemoryKeyValueDialog.ShowDialog(ref key, ref value, existingKeyValid, Window.GetWindow(this), false))
            {
                // The handler is detached while the key is set, because otherwise the latch would
                // rerun Tx and overwrite the value just returned by the dialog.
                TextBox.TextChanged -= MetricGridTextBox1_OnTextChanged;
                SetValue(key);
                TextBox.TextChanged += MetricGridTextBox1_OnTextChanged;
                ValueValue = value;
            }
        }
    }

}
