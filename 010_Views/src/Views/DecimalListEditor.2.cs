using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.FSContracts;
using Morph.Util;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// A user control that allows the user to edit a list of decimal values.
    ///
    /// Includes buttons to:
    ///
    /// * Add a new decimal to the end of the list
    /// * Remove a decimal from the list
    ///
    /// The user can also:
    /// * Edit decimals that are in the list
    /// * Paste a list of decimals from the clipboard.
    /// </summary>
    internal sealed class DecimalListEditor : UserControl
    {
        /********* Construction *********/

        /// <summary>
        /// Initialize a new instance of the DecimalListEditor control.
        /// </summary>
        public DecimalListEditor()
        {
            Loaded += DecimalListEditor_Loaded;
            Unloaded += DecimalListEditor_Unloaded;

            // Build the control
            grid = new Grid();
            WpfUtil.AddGridRows(grid, GridLength.Auto, GridLength.Auto, GridLength.Auto);

            // Build the content
            Content = grid;
            WpfUtil.AddToGrid(itemsPanel, grid, 0, 1, 1, 1);

            addButton = ControlFactory.huq(
                ResourceStrings.hzz(-1197668519),
                ImageLoader.fkm(ResourceStrings.hzz(-1197668519)),
                default(double?),
                25,
                16d,
                16d,
                new Thickness(0, 3, 0, 3),
                default(Thickness?),
                HorizontalAlignment.Center,
                VerticalAlignment.Center,
                null,
                Orientation.Horizontal,
                null,
                (sender, args) =>
                {
                    // The collection handler is detached while the list and its row are changed
                    // together, and reattached below.
                    items.CollectionChanged -= listItems_CollectionChanged;

                    // Add a default value
                    var newNumber = default(decimal);
                    // The value is added to items before its row is built. That keeps the rule
                    // that the nth DockPanel in itemsPanel holds the nth value in items.
                    // removeButton_Click and textChanged both rely on this to map a row to its
                    // list index.
                    items.Add(newNumber);
                    var newControl = ItemsControl_AddItem(newNumber);
                    newControl.SelectAll();
                    newControl.Focus();

                    items.CollectionChanged += listItems_CollectionChanged;

                    UpdateAddButtonEnabling();

                    // Notify of change
                    OnListChanged(EventArgs.Empty);
                });

            WpfUtil.AddToGrid(addButton, grid, 0, 2, 1, 1);

            // Add any initial items
            RebuildRows();
        }

        /// <summary>
        /// Initialize listeners for the control.
        /// </summary>
        private void DecimalListEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed on Loaded and removed on Unloaded, so the shared monitor stops holding
            // this control once it leaves the visual tree. Because Loaded can fire again after a
            // reload, the pairing keeps it to a single subscription.
            ClipboardMonitor.Instance.ClipboardChanged += ClipboardMonitor_ClipboardChanged;
        }

        private void DecimalListEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            ClipboardMonitor.Instance.ClipboardChanged -= ClipboardMonitor_ClipboardChanged;
        }

        /// <summary>
        /// Raise an event to say that the clipboard has changed.
        /// </summary>
        private void ClipboardMonitor_ClipboardChanged(object sender, EventArgs e)
        {
            OnClipboardChanged(e);
        }

        private void listItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /********* Entries *********/

        public void RebuildRows()
        {
            // Rebuilds one row per value, in list order, so rows and items line up again.
            itemsPanel.Children.Clear();
            foreach (var item in items)
                ItemsControl_AddItem(item);
            UpdateAddButtonEnabling();
        }

        /// <summary>
        /// Builds the row for one value and appends it to the end of itemsPanel. The caller must
        /// keep items in the same order as the rows.
        /// </summary>
        private DecimalInputBox ItemsControl_AddItem(decimal? dataItem)
        {
            // Context panel for the row
            var dockPanel = ControlFactory.hvh(true, default(Thickness?), null);

            // Create the text box
            var textBox = ControlFactory.hvp(default(double?), new Thickness(0, 3, 0, 3), true, default(decimal?), default(decimal?), HorizontalAlignment.Stretch, VerticalAlignment.Center, textChanged);
            textBox.dje_z7WQPL6JTP3LCR6MTDDQQS_ejd = false;
            textBox.LostFocus += TextBox_LostFocus;
            // At this point the text box has no parent, and its row is not yet in itemsPanel. If
            // setting Value raises textChanged here, the index it finds is -1 and items is left
            // untouched.
            textBox.Value = dataItem;

            // Create the image button
            var buttonRemove2 = ControlFactory.hur(ImageLoader.fkm(ResourceStrings.hzz(-1197648657)), ResourceStrings.hzz(-1197648657), 24, 24, 16d, 16d, default(Thickness?), default(Thickness?), default(double?), true, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, removeButton_Click);
            buttonRemove2.ImageMargin = 2;

            DockPanel.SetDock(textBox, Dock.Left);
            DockPanel.SetDock(buttonRemove2, Dock.Right);

            // The button is added before the text box, so the text box is the last child and can
            // take the width left over. Each row holds exactly one DecimalInputBox and one
            // ImageButton, which the lookups in ValidateEntries and UpdateAddButtonEnabling
            // expect.
            dockPanel.Children.Add(buttonRemove2);
            dockPanel.Children.Add(textBox);
            itemsPanel.Children.Add(dockPanel);
            return textBox;
        }

        /// <summary>
        /// Checks the entries of the list and shows an error message for the first problem found:
        /// an empty list when a value is required, an empty entry, or (unless allowed) duplicated values.
        /// </summary>
        /// <param name="methodName">Passed on to the duplicate check message</param>
        /// <param name="errorMessagePrefix">A text description of the decimal list whose error message is to be generated</param>
        /// <param name="actionOnFail">Invoked before an error message is shown</param>
        /// <returns>false when an error message was displayed, true in all other cases</returns>
        public bool ValidateEntries( string methodName, string errorMessagePrefix, Action actionOnFail )
        {
            // The add button takes focus, since there is no entry to point at.
            if( IsRequired() && CollectionUtil.IsListNullOrEmpty( items ) )
            {
                actionOnFail?.Invoke();
                addButton.Focus();
                MessageDisplay.jdc(ResourceStrings.hzz(-1197718757) + errorMessagePrefix + ResourceStrings.hzz(-1197613813), this);
                return false;
            }

            // Blank entries are found through the box text, because in items they already read as
            // zero.
            foreach( var itemsPanels1 in itemsPanel.Children.OfType<DockPanel>() )
            {
                var itemsPanel2 = itemsPanels1.Children.OfType<DecimalInputBox>().FirstOrDefault();
                if( itemsPanel2 != null && string.IsNullOrWhiteSpace( itemsPanel2.Text ) )
                {
                    actionOnFail?.Invoke();
                    itemsPanel2.Focus();
                    MessageDisplay.jdc(StringUtil.UppercaseFirst(errorMessagePrefix) + ResourceStrings.hzz(-1197694964), this);
                    return false;
                }
            }

            // Blank entries are reported before duplicates, so by now every box holds a value.
            if( !AllowDuplicates && !CheckForDuplicates( items, GetControlFromDecimalValue, methodName, errorMessagePrefix, actionOnFail ) )
                return false;

            return true;
        }

        private DecimalInputBox GetControlFromDecimalValue( decimal value )
        {
            foreach( var itemsPanel1 in itemsPanel.Children.OfType<DockPanel>() )
            {
                var itemsPanel2 = itemsPanel1.Children.OfType<DecimalInputBox>().FirstOrDefault();
                // A box with no value never matches, because comparing a null decimal? gives
                // false. Decimal equality ignores scale, so 1.0 matches 1.00.
                if( itemsPanel2 != null && itemsPanel2.Value == value )
                    return itemsPanel2;
            }
            return null;
        }

        // Remove button clicked
        private void removeButton_Click( object b, RoutedEventArgs d )
        {
            items.CollectionChanged -= listItems_CollectionChanged;

            var myPanel = (DockPanel)( (ImageButton)b ).Parent;
            // The row's position among the DockPanels is its index in items. It is taken before
            // either the value or the row is removed.
            var index = itemsPanel.Children.OfType<DockPanel>().ToList().IndexOf( myPanel );
            GetDecimals().RemoveAt( index );
            itemsPanel.Children.Remove( myPanel );

            items.CollectionChanged += listItems_CollectionChanged;

            UpdateAddButtonEnabling();
            OnListChanged(EventArgs.Empty);
        }

        // The text box changed
        private void textChanged( object b, TextChangedEventArgs d )
        {
            items.CollectionChanged -= listItems_CollectionChanged;

            var textBox = (DecimalInputBox) b;
            var myPanel = (DockPanel)textBox.Parent;
            var index = itemsPanel.Children.OfType<DockPanel>().ToList().IndexOf( myPanel );
            // The index is -1 while the row is not yet in itemsPanel, for example when a value is
            // first set during construction.
            if( index > -1 )
            {
                // A blank or unparsable entry is stored as zero. This is why ValidateEntries
                // checks the text of each box for blanks rather than the values in items.
                items[ index ] = textBox.Value.HasValue ? textBox.Value.Value : decimal.Zero;
                // Edits report ValuesChanged on every text change. Adds, removes and pastes report
                // ListChanged instead.
                OnValuesChanged(EventArgs.Empty);
            }

            items.CollectionChanged += listItems_CollectionChanged;
        }

        private void TextBox_LostFocus( object sender, RoutedEventArgs e )
        {
            // Reported when a value box loses focus, as the end of an edit.
            OnEditEnded(EventArgs.Empty);
        }

        public DecimalCollection GetDecimals()
        {
            return items;
        }

        public void SetDecimals(DecimalCollection mew)
        {
            if (items != null)
            {
                items.CollectionChanged -= listItems_CollectionChanged;
            }
            // Detaching from the old collection before the swap keeps the handler attached to only
            // one collection. The rows are rebuilt from the new one before reattaching.
            this.items = mew;
            RebuildRows();
            if (items != null)
                items.CollectionChanged += listItems_CollectionChanged;

            // SetDecimals raises only ValuesChanged. The paste paths raise ListChanged themselves
            // afterwards.
            OnValuesChanged(EventArgs.Empty);
        }

        /********* Configuration *********/

        public bool IsRequired()
        {
            return _isRequired;
        }

        public void SetRequired(bool isRequired)
        {
            _isRequired = isRequired;
        }

        /// <summary>
        /// Gets or sets whether the list may hold the same value more than once.
        ///
        /// (default true)
        /// </summary>
        public bool AllowDuplicates
        {
            get => allowDuplicates;
            set => allowDuplicates = value;
        }

        public int? MinCount
        {
            get => minListSize;
            set => minListSize = value;
        }

        public int? MaxCount
        {
            get => maxListSize;
            set => maxListSize = value;
        }

        /// <summary>
        /// The control's text is the text of the add button.
        /// </summary>
        public string GetText()
        {
            return addButton.Text;
        }

        public void SetText(string mew)
        {
            addButton.Text = mew;
        }

        /********* Query *********/

        private void UpdateAddButtonEnabling()
        {
            // With MaxCount set, adding stays enabled only while the count is below it. For
            // example, a max of 5 with 5 values disables the add button. Without MaxCount, the add
            // button's state is left as SetAddEnabled set it.
            if( MaxCount.HasValue )
                addButton.IsEnabled = items.Count < MaxCount.Value;
            if( MinCount.HasValue )
            {
                foreach( var itemsPanel1 in itemsPanel.Children.OfType<DockPanel>() )
                {
                    var removeImageButton1 = itemsPanel1.Children.OfType<ImageButton>().FirstOrDefault();
                    if( removeImageButton1 == null )
                        continue;
                    // Remove buttons are enabled only while the count is above MinCount. For
                    // example, a min of 2 with 2 values disables every remove button.
                    WpfUtil.EnableControls(items.Count > MinCount, removeImageButton1);
                }
            }
        }

        /// <summary>
        /// Removes all values from the list
        /// </summary>
        public void Clear2()
        {
            GetDecimals().Clear();
            RebuildRows();
            OnListChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Asks whether the contents of the decimal list is not empty
        /// </summary>
        public bool HasValues()
        {
            return !CollectionUtil.IsListNullOrEmpty(items);
        }

        /********* Users event handling *********/

        /// <summary>
        /// Ask whether the Add button is enabled or disabled
        /// </summary>
        public bool IsAddEnabled()
        {
            return addButton.IsEnabled;
        }

        public void SetAddEnabled(bool isEnabled)
        {
            addButton.IsEnabled = isEnabled;
        }

        public void CopyToClipboard(string separator)
        {
            if (CanCopy())
            {
                // Each decimal is written with its own ToString, using the current culture.
                ClipboardHelper.Copy(string.Join(separator, items), this);
            }
        }

        /// <summary>
        /// Paste in a vertical or horizontal list from the clipboard
        /// </summary>
        public async Task PasteFromClipboardAsync()
        {
            if (!HasClipboardText())
            {
                return;
            }

            try
            {
                var decimalSeparator = GetDefaultDecimalSeparator();
                var isColumnWise = false;
                ThousandSeparator thousandSeparator;
                bool replaceExisting;

                // The separators are prefilled from the defaults and may be changed in the dialog.
                // Cancelling leaves the list unchanged.
                if (!PasteListDialog.ShowPasteListDialog(ref decimalSeparator, out thousandSeparator, ref isColumnWise, out replaceExisting, false, Window.GetWindow(this)))
                {
                    // User has cancelled
                    return;
                }

                // With no MaxCount, int.MaxValue acts as no limit.
                var maxSize = MaxCount.GetValueOrDefault(int.MaxValue);

                // The clipboard is read here, before Task.Run, because WPF clipboard access needs
                // the UI thread's STA apartment. Only the parsing is moved to the background.
                var clipboardText = Clipboard.GetText();

                if (!string.IsNullOrEmpty(clipboardText))
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    BusyIndicator.cop(ResourceStrings.hzz(-1197616516), null, Window.GetWindow(this), 200);

                    // Parse it into a Dataset
                    var srcDataset = await Task.Run(() =>
                    {
                        if (GetUseLegacyParser())
                        {
                            return ClipboardTextImportDriver.ParseDataset(clipboardText, true, new TextSeparator(TextSeparatorType.AnyWhitespace), decimalSeparator, thousandSeparator);
                        }

                        return NewClipboardTextImportDriver.ParseDataset(clipboardText, true, new TextSeparator(TextSeparatorType.AnyWhitespace), decimalSeparator, thousandSeparator);
                    });

                    BusyIndicator.coq();

                    if (srcDataset.IsEmpty)
                    {
                        // The wait cursor is cleared on every exit path, including the exception
                        // path.
                        Mouse.OverrideCursor = null;
                        MessageDisplay.jdb(ResourceStrings.hzz(-1197616559), this);
                    }
                    else
                    {
                        var newListOfDecimals = new List<decimal>();

                        // Parse the Dataset into a collection of decimals
                        var foundNonNumber = false;
                        // Reads cells (0, i) up to the smaller of the dataset length and maxSize.
                        // For example, a length of 8 and a maxSize of 5 reads 5 cells. Cells past
                        // the limit are never checked.
                        for (var i = 0; i <= Math.Min(srcDataset.Length, maxSize) - 1; i++)
                        {
                            var srcCell = srcDataset.RefCell(0, i);
                            if (srcCell.IsNumber)
                            {
                                newListOfDecimals.Add(((Cell.Number)srcCell).Item);
                            }
                            else
                            {
                                // Halt processing - there was a non-number in the input data
                                foundNonNumber = true;
                                break;
                            }
                        }

                        Mouse.OverrideCursor = null;

                        // A single non-number anywhere in the read cells rejects the whole paste,
                        // and the list stays as it was.
                        if (foundNonNumber)
                        {
                            MessageDisplay.jdc(ResourceStrings.hzz(-1197718701), this);
                            return;
                        }

                        if( replaceExisting )
                        {
                            // Replace the original list with the paste
                            var decimalCollection = new DecimalCollection();
                            decimalCollection.AddRange(newListOfDecimals.Take( maxSize ));
                            SetDecimals(decimalCollection);
                            UpdateAddButtonEnabling();
                            OnListChanged(EventArgs.Empty);

                            // The message reports that the pasted data was longer than the limit
                            // and was cut to maxSize values.
                            if( srcDataset.Length > maxSize )
                                MessageDisplay.jdb(string.Format(ResourceStrings.hzz(-1197616587), maxSize), this);
                        }
                        else
                        {
                            // Add to the existing list
                            var srcncExisting = GetDecimals().Clone();

                            var available = newListOfDecimals.Count;

                            // Only what fits is kept. For example, 3 existing values, 4 pasted and
                            // a max of 5 give available = 2. With 6 existing values and a max of
                            // 5, available is -1, and the no-room message is shown.
                            if( srcncExisting.Count + newListOfDecimals.Count > maxSize )
                            {
                                available = maxSize - srcncExisting.Count;
                            }

                            if( available <= 0 ) // No room at all
                            {
                                MessageDisplay.jdc(string.Format(ResourceStrings.hzz(-1197616453), maxSize), this);
                            }
                            else // We have room for either all or some of the incoming data
                            {
                                for( var i = 0; i <= available - 1; i++ )
                                {
                                    srcncExisting.Add(newListOfDecimals[ i ]);
                                }
                                SetDecimals(srcncExisting);
                                UpdateAddButtonEnabling();
                                OnListChanged(EventArgs.Empty);

                                // Some pasted values were dropped, so the user is told how many
                                // were added and what the limit is.
                                if( available != srcDataset.Length )
                                {
                                    var grammarNoun = available == 1 ? ResourceStrings.hzz(-1197616823) : ResourceStrings.hzz(-1197616804);
                                    MessageDisplay.jdb(string.Format(ResourceStrings.hzz(-1197616841), ContractsUtil.QuantityString( available, ResourceStrings.hzz(-1197616733)), grammarNoun, maxSize ), this);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Mouse.OverrideCursor = null;
                BusyIndicator.coq();
                MessageDisplay.jdc(ResourceStrings.hzz(-1197616721) + exception.Message, this);
            }
        }

        /// <summary>
        /// Gets whether the list contains any items
        /// </summary>
        public bool CanCopy()
        {
            return !CollectionUtil.IsListNullOrEmpty(items);
        }

        /// <summary>
        /// Check whether there is text in the clipboard
        /// </summary>
        public bool HasClipboardText()
        {
            return WpfUtil.ClipboardContainsText();
        }

        /// <summary>
        /// Gets whether the older clipboard import driver is used
        /// </summary>
        public static bool GetUseLegacyParser()
        {
            return useLegacyParser;
        }

        public static void SetUseLegacyParser(bool value)
        {
            useLegacyParser = value;
        }

        #region Event handlers

        public void AddValuesChanged(EventHandler handler)
        {
            valuesChanged += handler;
        }

        public void RemoveValuesChanged(EventHandler handler)
        {
            valuesChanged -= handler;
        }

        public void AddEditEnded(EventHandler handler)
        {
            editEnded += handler;
        }

        public void RemoveEditEnded(EventHandler handler)
        {
            editEnded -= handler;
        }

        public event EventHandler ListChanged;

        public event EventHandler ClipboardChanged;

        /// <summary>
        /// Raise an event to say that a value in the list has changed
        /// </summary>
        protected void OnValuesChanged(EventArgs e)
        {
            valuesChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raise an event to say that a value text box has lost focus
        /// </summary>
        protected void OnEditEnded(EventArgs e)
        {
            editEnded?.Invoke(this, e);
        }

        /// <summary>
        /// Raise an event to say that the control has changed - in the sense of the list
        /// of numbers being within the control are changed
        /// </summary>
        protected void OnListChanged(EventArgs e)
        {
            ListChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raise an event to say that the monitored clipboard has changed.
        /// </summary>
        protected void OnClipboardChanged(EventArgs e)
        {
            ClipboardChanged?.Invoke(this, e);
        }

        #endregion Event handlers

        /********* Error message generation *********/

        /// <summary>
        /// Shows an error message listing values that appear more than once.
        /// </summary>
        /// <param name="values">The full list of item values that are displayed. </param>
        /// <returns> false when an error message was displayed, true in all other cases</returns>
        public static bool CheckForDuplicates(IEnumerable<decimal> values, Func<decimal, Control> valueToControlFunction, string methodName, string errorMessagePrefix, Action actionOnFail)
        {
            // Keeps one entry per value that occurs more than once, in order of first appearance.
            // For example, [2, 5, 2, 5, 5] gives [2, 5]. Because of decimal equality, 1.0 and 1.00
            // count as the same value.
            var duplicates = values
                    .GroupBy(t => t)
                    .Where(g => g.Count() > 1)
                    .Select(y => y.First()).ToList();

            if (CollectionHelper.dne(duplicates))
            {
                // List contains at least one duplicate value
                actionOnFail?.Invoke();

                // First control that contains the duplicated value should have focus...
                Control control = null;
                if (valueToControlFunction != null)
                {
                    // Focus goes to the first control holding the first duplicated value.
                    control = valueToControlFunction(duplicates.First());
                    if (control != null)
                    {
                        ReflectionUtil.InvokeInstanceMethod(control, ResourceStrings.hzz(-1197718540), null);
                    }
                }

                var message = string.Format(
                            ResourceStrings.hzz(-1197718560),
                            methodName,
                            errorMessagePrefix,
                            duplicates.Count == 1 ? ResourceStrings.hzz(-1197718633) : ResourceStrings.hzz(-1197718613),
                            StringUtil.FormatStrings(duplicates.Select( t => t.ToString()), ResourceStrings.hzz(-1197641870))
                        );

                // The owner control may be null when no function was given or no control matched.
                MessageDisplay.jdc(message, control);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the decimal separator proposed when pasting
        /// </summary>
        public static DecimalSeparator GetDefaultDecimalSeparator()
        {
            return defaultDecimalSeparator;
        }

        public static void SetDefaultDecimalSeparator(DecimalSeparator separator)
        {
            defaultDecimalSeparator = separator;
        }

        #region State
        /// <summary>
        /// The grid into which the representation is placed
        /// </summary>
        private readonly Grid grid;

        /// <summary>
        /// The button that adds a new value
        /// </summary>
        private readonly ActionButton2 addButton;

        /// <summary>
        /// The panel holding one row per value
        /// </summary>
        private readonly StackPanel itemsPanel = new StackPanel();

        /// <summary>
        /// The values being edited
        /// </summary>
        private DecimalCollection items = new DecimalCollection();

        /// <summary>
        /// The list is required by default, so an empty list fails ValidateEntries.
        /// </summary>
        private bool _isRequired = true;

        /// <summary>
        /// Duplicates are allowed by default, so the duplicate check is skipped.
        /// </summary>
        private bool allowDuplicates = true;

        /// <summary>
        /// Minimum number of values
        /// </summary>
        private int? minListSize;

        /// <summary>
        /// Maximum number of values
        /// </summary>
        private int? maxListSize;

        /// <summary>
        /// Static, so the setting is shared by every instance of the editor.
        /// </summary>
        private static bool useLegacyParser;

        /// <summary>
        /// Static, so the default separator is shared by every instance of the editor.
        /// </summary>
        private static DecimalSeparator defaultDecimalSeparator;

        private EventHandler valuesChanged;
        private EventHandler editEnded;
        #endregion State
    }
}
