/*
 * A catalog item view edits a shared-memory key and shows the value currently stored under it.
 * Each change to the key text is passed through an EventLatch with a 200 ms interval into
 * HandleSrcChanged. That method looks the key up, fills the secondary box and records whether a
 * non-error value came back, and the flag sets the browse button's caption and is passed to the
 * key/value dialog. Load cancels the token given to pending lookups. The layout switches between a
 * server style and a local style depending on DataConnectorRepositoryManager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Catalog.Results;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for Scalar.xaml
    /// </summary>
    internal sealed partial class SharedMemoryValueEditor : CatalogItemViewBase
    {
        /// <summary>
        /// True only when the last lookup returned a cell that is not an error. It is false for an
        /// empty key, a failure or a cancellation.
        /// </summary>
        private bool m_sharedMemoryOk;
        /// <summary>
        /// Calls HandleSrcChanged with the key and token passed to each Raise, 200 ms apart.
        /// </summary>
        private readonly EventLatch<string> m_srcDebouncer;
        /// <summary>
        /// Cancelled and replaced by Load, so lookups still pending when Load runs are abandoned
        /// while later debounced checks start with a fresh token.
        /// </summary>
        private CancellationTokenSource m_cancellation = new CancellationTokenSource();

        #region Constructors

        public SharedMemoryValueEditor(CatalogItem item, CatalogResultBase result  ) 
            : base(item, result)
        {
            // Created before InitializeComponent, so it already exists when markup-attached
            // handlers can first run.
            m_srcDebouncer = new EventLatch<string>(HandleSrcChanged, TimeSpan.FromMilliseconds(200));
            InitializeComponent();
            // The box's action button runs ds_SelectSharedMemory to pick a key from the stored
            // keys.
            valueBox.ConfigureAsyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)), ResourceStrings.ResolveString(548552687), ds_SelectSharedMemory);
        }
        
        #endregion
                                               
        #region Properties

        public StateResult GetStateResult()
        {
            // The cast throws if the result is not a StateResult.
            return (StateResult)GetResult();
        }
        #endregion

        #region Methods

        public override async void Initialize()
        {
            SetValue(GetStateResult().ValuePath);
            // The first lookup is awaited directly with CancellationToken.None, so Load cannot
            // cancel it.
            await HandleSrcChanged(GetStateResult().ValuePath, CancellationToken.None);
            UpdateUiForMode();
        }
        
        public override void Reset()
        {
            // Stores the trimmed key text back into the result.
            GetStateResult().ValuePath = this.GetValue();
        }

        public override bool TryRun(Action callback = null)
        {
            // The callback is passed on to the validation, and TryRun returns false only when
            // valueBox rejects the input.
            if (!valueBox.ValidateInput(ResourceStrings.ResolveString(548552606), false, callback, false))
            {
                return false;
            }

            return true;
        }

        public override void Load()
        {
            if (m_cancellation != null)
            {
                // Cancels lookups already raised with the old token. Later raises use the new
                // source's token.
                m_cancellation.Cancel();
            }
            m_cancellation = new CancellationTokenSource();
        }

        public string GetValue()
        {
            // Because the text is trimmed, a key of only spaces counts as empty in
            // HandleSrcChanged.
            return valueBox.Text.Trim();
        }
        
        public void SetValue(string value)
        {
            valueBox.Text = value;
        }

        private string GetValueMemory()
        {
            return secondaryValueBox.Text;
        }
        
        private void SetValueMemory(string value)
        {
            secondaryValueBox.Text = value;
        }
        
        private void UpdateUiForMode()
        {
            if ( DataConnectorRepositoryManager.UseServerRepository )
            {
                editorBorder.BorderBrush = (Brush)FindResource(ResourceStrings.ResolveString(548603512));
                editorBorder.Background = (Brush)FindResource(ResourceStrings.ResolveString(548603395));

                editorBorder.BorderThickness = new Thickness(0);
                labelBlock.Margin = new Thickness(0);
                valueBox.Margin = new Thickness(0,5,0,5);
                
                WpfUtil.SetVisibility(false, localOnlyGrid);
                WpfUtil.SetVisibility(true, secondaryValueBox, secondaryLabel, browseButton);

                valueBox.SetActionEnabled(true);
            }
            else
            {
                editorBorder.BorderBrush = (Brush)FindResource(ResourceStrings.ResolveString(548603473));
                editorBorder.Background = (Brush)FindResource(ResourceStrings.ResolveString(548603488));

                editorBorder.BorderThickness = new Thickness(1);
                labelBlock.Margin = new Thickness(5,0,0,0);
                valueBox.Margin = new Thickness(5,5,0,5);
                
                WpfUtil.SetVisibility(true, localOnlyGrid);
                // Hidden rather than collapsed, so these controls keep their layout space in local
                // mode.
                secondaryValueBox.Visibility = Visibility.Hidden;
                secondaryLabel.Visibility = Visibility.Hidden;
                browseButton.Visibility = Visibility.Hidden;

                valueBox.SetActionEnabled(false);
            }
        }
        
        private void m_src_TextChanged(object sender, TextChangedEventArgs e)
        {
            m_srcDebouncer.Raise(GetValue(), m_cancellation.Token);
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            string key = GetValue();
            string value = GetValueMemory();

            // While the dialog's key is written back, the handler is detached so no lookup
            // overwrites the value chosen in the dialog.
            if (SharedMemoryKeyValueDialog.ShowDialog(ref key, ref value, m_sharedMemoryOk, Window.GetWindow(this), true))
            {
                valueBox.TextChanged -= m_src_TextChanged;
                SetValue(key);
                valueBox.TextChanged += m_src_TextChanged;
                SetValueMemory(value);
            }
        }

        private async Task HandleSrcChanged(string value, CancellationToken token)
        {
            // With an empty key, no lookup runs; the value is cleared and the not-OK caption is
            // set.
            if (string.IsNullOrEmpty(value))
            {
                SetValueMemory(string.Empty);
                browseButton.Content = ResourceStrings.ResolveString(548550704);
                m_sharedMemoryOk = false;
                return;
            }

            Cell verification = null;
            try
            {
                verification = await SharedMemoryProvider.GetSharedMemory().Recall(ServerLinkManager.GetSelectedSpaceName(), value, false, token);
            }
            catch (OperationCanceledException)
            {
                
            }
            catch (Exception ex)
            {
                // Other failures are logged and also leave no value.
                Loggers.MutableState.Error(ex, ResourceStrings.ResolveString(548550688));
            }
            
            if (verification is not null)
            {
                // The cell's text is shown even when it is an error, but only a non-error cell
                // counts as OK.
                SetValueMemory(verification.ToString());
                m_sharedMemoryOk = !verification.IsError;
            }
            else
            {
                SetValueMemory(string.Empty);
                m_sharedMemoryOk = false;
            }
            
            browseButton.Content = m_sharedMemoryOk ? ResourceStrings.ResolveString(548552703) : ResourceStrings.ResolveString(548550704);
            
            verification = null;
        }

        #region Delegates

        private async Task<string> ds_SelectSharedMemory(string arg)
        {
            // The built KeyListLoader lists the keys, sorted; an empty list or a failure comes back as its error.
            var loaded = await new KeyListLoader().LoadKeysAsync();
            if (loaded.Item2 != null)
            {
                // The error is shown and the method then goes on to read Item1.
                MessageDialogs.ShowError(loaded.Item2.Message, Window.GetWindow(this));
            }
            // This is null when Item1 is not a List<string>, and then the method returns null.
            var keys = loaded.Item1 as System.Collections.Generic.List<string>;

            if (!CollectionUtil.IsListNullOrEmpty(keys))
            {
                object selection = arg;
                // The picker starts with the current text as the selection. The method returns the
                // chosen key, or null when the picker is cancelled or there are no keys.
                if (SelectFromItemsWindow.ShowPicker(keys, ref selection, null, ResourceStrings.ResolveString(548552687), Window.GetWindow(this)))
                {
                    return selection.ToString();
                }
            }

            return null;
        }

        #endregion

        #endregion
    }
}
