using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// This class provides an editor for the <see cref="StringCollection"/> datatype.
    /// </summary>
    internal sealed class StringCollectionEditor : UserControl
    {
        #region private fields ------------------------------------------
        /// <summary>
        /// This is the most entries an import may leave in the list, whether replacing or
        /// appending.
        /// </summary>
        private const int ImportCap = 100;

        private Grid mainGrid;
        private StackPanel stringListStackPanel = new StackPanel();
        private IconTextItem addStringButton;
        private StringCollection stringCollection = new StringCollection();

        #endregion // private fields

        #region public methods --------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>
        public StringCollectionEditor ()
        {
            mainGrid = new Grid();

            // Add the rows to the grid.
            WpfUtil.AddGridRow(mainGrid);  // this is the main stack panel
            WpfUtil.AddGridRow(mainGrid);  // this is the add strings button

            this.Content = mainGrid;

            // This is the string list
            WpfUtil.AddToGrid(stringListStackPanel, mainGrid, 0, 0, 1, 1);

            // This is the add string button.
            this.addStringButton = global::ControlFactory.CreateAddButton(ResourceStrings.Lookup(1419648480)
                , global::AppServices.Localize(ResourceStrings.Lookup(1419669665))
                , null                          // width
                , null                          // height
                , 16d                           // max width
                , 16d                           // max height
                , null                          // margin
                , HorizontalAlignment.Center    // horiz
                , VerticalAlignment.Center      // vert
                , null                          // name
                , new System.Windows.RoutedEventHandler((object sender // add string button
                    , RoutedEventArgs e) =>
            {
                // Add a new string element as the last element.
                this.stringCollection.CollectionChanged -= this.StringCollection_CollectionChanged;
                // The collection and the panel each get an empty entry with the handler detached.
                // This keeps them in step without a full refresh.
                this.stringCollection.Add(string.Empty);
                this.AddStringElement(string.Empty);
                this.stringCollection.CollectionChanged += this.StringCollection_CollectionChanged;
                this.OnListChanged(EventArgs.Empty);
            }
                                ));

            // Add it to the grid.
            WpfUtil.AddToGrid(addStringButton, mainGrid, 0, 1, 1, 1);

            // Show the current strings.
            RefreshItems();
        } // StringCollectionEditor()

        /// <summary>
        /// Synchronizes the <see cref="StackPanel"/> of strings with the
        /// <see cref="StringCollection"/>.
        /// </summary>
        public void RefreshItems ()
        {
            ///////////
            // Remove all the children of the internal stack panel.
            ///////////
            this.stringListStackPanel.Children.Clear();

            ///////////
            // Cycle through the collection of strings, adding a string element.
            ///////////
            foreach (string newElem in this.stringCollection)
                this.AddStringElement(newElem);
        } // RefreshItems ()

        /// <summary>
        /// Adds a row that shows and edits the given string.
        /// </summary>
        private void AddStringElement (string newElem)
        {
            ///////////
            // Create a new dockpanel that contains a button on the right
            // and a text box on the left (that fills the remaining space).
            ///////////
            DockPanel dp = new DockPanel()
            {
                LastChildFill = true
            };
            TextBox newTbx = global::ControlFactory.Create40CharTextBox(newElem
                , null                         // max width
                , null                        // margin
                , HorizontalAlignment.Stretch // horz
                , VerticalAlignment.Center    // vert
                , this.StringTextBox_TextChanged);

            /////////
            // Create the delete button.
            /////////
            ImageButton delBut = global::ControlFactory.CreateDeleteButton(global::AppServices.Localize(ResourceStrings.Lookup(1419669537))
                , ResourceStrings.Lookup(1419669537)             // tool tip
                , null                          // width
                , null                          // height
                , 16d                           // max width
                , 16d                           // max height
                , new Thickness(5d // left
                    , 5d           // top
                    , 0d           // right
                    , 5d           // bottom
                    )              // margin
                , HorizontalAlignment.Left      // horiz
                , VerticalAlignment.Center      // vert
                , null                          // name
                , new RoutedEventHandler((object sender, // delete button
                RoutedEventArgs e) =>
            {
                // Remove this element from the ListBox and
                // from the collection.
                this.stringCollection.CollectionChanged -= this.StringCollection_CollectionChanged;
                // The button's parent is the row's DockPanel. The row's position gives the
                // collection index to remove, so both sides lose the same entry.
                DockPanel ownerPanel = (DockPanel)((ImageButton)sender).Parent;
                int indexOfOwner = this.stringListStackPanel.Children.
                    OfType<DockPanel>().ToList().IndexOf(ownerPanel);
                // The handler is detached above so that removing the entry does not also rebuild
                // the panel. The row is removed by hand on the next line.
                this.GetItems().RemoveAt(indexOfOwner);
                this.stringListStackPanel.Children.Remove(ownerPanel);
                this.stringCollection.CollectionChanged += this.StringCollection_CollectionChanged;
                this.OnListChanged(EventArgs.Empty);
            } // delete button member
            ));

            // Set the docks.
            DockPanel.SetDock(newTbx, Dock.Left);
            DockPanel.SetDock(delBut, Dock.Right);

            // Add the children
            dp.Children.Add(delBut);
            // The delete button is added first so that the text box is the last child, and
            // LastChildFill lets it take the remaining width.
            dp.Children.Add(newTbx);

            // Add the dockpanel.
            this.stringListStackPanel.Children.Add(dp);
        } // AddStringElement()

        /// <summary>
        /// Returns false and shows an error when the collection is empty.
        /// </summary>
        public bool ValidateNotEmpty (string s)
        {
            // The argument s is not read. Only the state of the collection decides the result.
            if (CollectionUtil.IsListNullOrEmpty(this.stringCollection))
            {
                // Focus moves to the add button so the user lands where the missing entry can be
                // created.
                this.addStringButton.Focus();
                global::MessageService.ShowError(ResourceStrings.Lookup(1419648506), null);
                return false;
            }

            return true;
        } // ValidateNotEmpty (string)

        #endregion // public methods

        #region private methods --------------------------------------------

        /// <summary>
        /// Called when a text box was changed.
        /// </summary>
        private void StringTextBox_TextChanged (object sender, TextChangedEventArgs e)
        {
            // The handler is detached while the text is written back so that a change notification
            // cannot run RefreshItems, which would rebuild every row and replace the text box
            // being typed in.
            this.stringCollection.CollectionChanged -= this.StringCollection_CollectionChanged;

            // The sender is the text box.
            var txtBox = (TextBox)sender;

            // The parent is the dockpanel and the grand-parent is the stack panel.
            var ownerDockPanel = (DockPanel)txtBox.Parent;
            int indexOfOwner = this.stringListStackPanel.Children.
                OfType<DockPanel>().ToList().IndexOf(ownerDockPanel);

            // Retrieve the text and store it.
            this.stringCollection[indexOfOwner] = txtBox.Text;

            this.stringCollection.CollectionChanged += this.StringCollection_CollectionChanged;

            // Typing raises EditApplied, not ListChanged. The number of entries stays the same.
            this.OnEditApplied(EventArgs.Empty);
        } // StringTextBox_TextChanged()

        /// <summary>
        /// Returns the current string collected by this string collection editor.
        /// </summary>
        /// <returns></returns>
        public StringCollection GetItems ()
        {
            return this.stringCollection;
        } // GetItems()

        /// <summary>
        /// Sets the string collection.
        /// </summary>
        /// <param name="stringCol"></param>
        public void SetItems (StringCollection stringCol)
        {
            // Only collections passed in here get the change handler. The default collection made
            // with the field is never listened to. Detaching from an unlistened collection is
            // harmless, because removing an unregistered delegate does nothing.
            this.stringCollection.CollectionChanged -= this.StringCollection_CollectionChanged;
            this.stringCollection = stringCol;

            // The rows are rebuilt before the handler is attached, so the refresh itself cannot
            // trigger a second refresh.
            this.RefreshItems();

            // Listen to anyone who modifies the collection.
            this.stringCollection.CollectionChanged += this.StringCollection_CollectionChanged;
        } // SetItems (StringCollection)

        /// <summary>
        /// Called when an item is modified in this <see cref="StringCollectionEditor"/>.
        /// </summary>
        private void StringCollection_CollectionChanged (object sender
            , System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Synchronize the control with the collection.
            this.RefreshItems();
        } // StringCollection_CollectionChanged()


        /// <summary>
        /// Updates the status of the add string button.
        /// </summary>
        private void UpdateAddStringButtonStatus ()
        {
            // The add button is enabled only while there are fewer entries than ImportCap.
            this.addStringButton.IsEnabled = (this.stringCollection.Count
                < ImportCap);
        }  // UpdateAddStringButtonStatus ()
        #endregion // private methods

        #region Load strings from the clipboard --------------------------------
        /// <summary>
        /// Edits are private to this class and reached through AddEditListener and
        /// RemoveEditListener. ListChanged is raised for adds, deletes and imports.
        /// </summary>
        private event EventHandler EditApplied;
        public event EventHandler ListChanged;
        public event SelectionChangedHandler DatasetImported;

        public void AddEditListener(EventHandler handler)
        {
            this.EditApplied += handler;
        }
        public void RemoveEditListener(EventHandler handler)
        {
            this.EditApplied -= handler;
        }
        protected void OnEditApplied(EventArgs e)
        {
            this.EditApplied?.Invoke(this, e);
        }
        protected void OnListChanged(EventArgs e)
        {
            this.ListChanged?.Invoke(this, e);
        }
        protected void OnDatasetImported(ConnectorErrorEventArgs e)
        {
            this.DatasetImported?.Invoke(this, e);
        }

        /// <summary>
        /// This method adds strings to this <see cref="StringCollection"/>.
        /// It loads them from the clipboard and parses them as a single column
        /// of strings.
        /// </summary>
        public async void ImportFromClipboard ()
        {
            // As an async void method, any exception would otherwise reach the dispatcher.
            // Everything is caught here and reported.
            try
            {
                DecimalSeparator separator;
                bool firstRowIsData;
                bool replaceExisting;
                if (!ImportOptionsDialog.TryGetOptions(out separator, out firstRowIsData, out replaceExisting))
                    return; // They clicked cancel

                string clipboardTxt = System.Windows.Clipboard.GetText();
                if (string.IsNullOrEmpty(clipboardTxt))
                    return;

                // Set the cursor to busy
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                BusyIndicator.Show(ResourceStrings.Lookup(1419652202)
                    , 500);

                // take the strings from the clipboard as text
                var dataset = await Task.Run(() =>
                    ClipboardTextImportDriver.ParseDataset(clipboardTxt, true
                    , new TextSeparator(TextSeparatorType.COMMA)
                    , separator)
                    );

                // The busy indicator is hidden as soon as parsing ends. The wait cursor is cleared
                // separately on every exit path below, including the catch.
                BusyIndicator.Hide();
                // A dataset with a single row that is a header holds no data, so it is treated
                // like an empty one.
                if (dataset.IsEmpty || (1 == dataset.Length)
                    && !firstRowIsData)
                {
                    // Remove the busy cursor.
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    MessageBoxUtil.InformationMessageBox(
                    ResourceStrings.Lookup(1419647926), null, null);
                    return;
                }

                List<string> theStrings = new List<string>();
                // Only column 0 is read. When the first row is a header, reading starts at row 1,
                // and the stop value still counts that header. For example, 150 rows with a header
                // give rows 1 to 99, which is 99 strings. Without a header they give rows 0 to 99,
                // which is 100 strings.
                for (int row = (firstRowIsData ? 0 : 1), stop
                    = Math.Min(dataset.Length, ImportCap); row < stop; ++row)
                {
                    Cell cell = dataset.RefCell(0, row);
                    theStrings.Add(cell.ToString());
                }

                // remove the busy cursor
                System.Windows.Input.Mouse.OverrideCursor = null;

                if (replaceExisting)
                {
                    if (!firstRowIsData)
                    {
                        // The header row is reported through DatasetImported only when replacing.
                        // An append ignores it.
                        Cell headerCell = dataset.RefCell(0, 0);
                        this.OnDatasetImported(new ConnectorErrorEventArgs(headerCell.ToString()));
                    }

                    // The imported strings replace all other strings.
                    this.stringCollection.CollectionChanged -=
                            this.StringCollection_CollectionChanged;
                    // Clear and AddRange run with the handler detached, so one explicit
                    // RefreshItems rebuilds the rows once instead of once per change.
                    this.stringCollection.Clear();
                    this.stringCollection.AddRange(theStrings.Take(ImportCap));
                    // must synchronize after an add occurs
                    this.RefreshItems();
                    this.stringCollection.CollectionChanged += this.StringCollection_CollectionChanged;
                    this.OnListChanged(EventArgs.Empty);

                    // Let the users know that we have hit the import cap. The loop above stops at
                    // ImportCap rows, header included, so rows were left out when there are more.
                    if (dataset.Length > ImportCap)
                        MessageBoxUtil.InformationMessageBox(
                        string.Format(ResourceStrings.Lookup(1419648090),
                            ImportCap), null, null);
                }
                else
                {
                    // Otherwise, we are to append the strings to the end of the
                    // collection.
                    // How many strings do we want to add?
                    int numStringsToAdd = theStrings.Count;
                    // For example, 95 existing entries plus 10 pasted ones exceed the cap of 100,
                    // so only 5 are added.
                    if ((this.stringCollection.Count + theStrings.Count)
                        > ImportCap)
                    {
                        numStringsToAdd = (ImportCap
                            - this.stringCollection.Count);
                    }

                    // Zero or a negative number means the list is already at or above the cap.
                    // Nothing is changed and no ListChanged is raised.
                    if (numStringsToAdd <= 0)
                    {
                        // We cannot add any strings at all.
                        MessageBoxUtil.ErrorMessageBox(
                        string.Format(ResourceStrings.Lookup(1419648216)
                        , ImportCap), null, null);

                        return;
                    }

                    // Remove event handler.
                    this.stringCollection.CollectionChanged -=
                        this.StringCollection_CollectionChanged;

                    // Add the imported strings.
                    for (int i = 0; i < numStringsToAdd; ++i)
                    {
                        // The first numStringsToAdd pasted strings are kept and the rest are
                        // dropped.
                        this.stringCollection.Add(theStrings[i]);
                    }
                    // must synchronize after an add occurs
                    this.RefreshItems();

                    // Re-hook up.
                    this.stringCollection.CollectionChanged += this.StringCollection_CollectionChanged;

                    this.OnListChanged(EventArgs.Empty);

                    // Tell the user that not all strings were added.
                    if (numStringsToAdd != dataset.Length - (firstRowIsData ? 0 : 1))
                    {
                        // The verb is chosen to agree with a count of one or more in the message.
                        string verbForm = (numStringsToAdd == 1)
                            ? ResourceStrings.Lookup(1419648334)
                            : ResourceStrings.Lookup(1419648321);

                        MessageBoxUtil.InformationMessageBox(
                        string.Format(ResourceStrings.Lookup(1419648340),
                        ContractsUtil.QuantityString(numStringsToAdd, ResourceStrings.Lookup(1419665618)),
                        verbForm, ImportCap), null, null);
                    }
                }

            }
            catch (Exception e)
            {
                // Resetting the cursor here covers failures that happen after the wait cursor was
                // set.
                System.Windows.Input.Mouse.OverrideCursor = null;
                BusyIndicator.Hide();
                ErrorReporter.Report(e
                    , ResourceStrings.Lookup(1419652223));
                global::MessageService.ShowError(ResourceStrings.Lookup(1419669236) + e.Message, null);
            }
        } // ImportFromClipboard ()
        #endregion // load from clipboard
    }  // class StringCollectionEditor
}
