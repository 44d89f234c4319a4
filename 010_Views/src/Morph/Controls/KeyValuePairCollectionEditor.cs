using Morph.CSContracts;
using KeyValuePair = Morph.CSContracts.KeyValuePair;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Views;

namespace Morph.Controls
{
   /// <summary>
   /// Interaction logic for KeyValuePairCollectionEditor.xaml
   /// </summary>
   internal partial class KeyValuePairCollectionEditor : UserControl
   {
      #region Fields (5) 

      private int _keyMaxLength;
      private int _valueMaxLength;
      private bool _isReadOnly;

      #endregion Fields 

      #region Constructors (1) 

      /// <summary>
      /// Initializes a new instance of the <see cref="KeyValuePairCollectionEditor"/> class.
      /// </summary>
      public KeyValuePairCollectionEditor()
      {
         // Header and label defaults are set after InitializeComponent because the setters write
         // straight into named XAML elements that do not exist before it.
         InitializeComponent();
         KeyHeaderText = "Key";
         ValueHeaderText = "Value";
         KeyName = "Key";
         ListName = "Key-value pairs";
         // Runs once here so Add starts disabled while both add boxes are empty.
         SetAvailabilityOfControls();
         // Item rows are generated asynchronously, so per-row read-only state and length limits
         // can only be applied once containers exist; this handler reapplies them whenever the
         // generator finishes.
         ctlItems.ItemContainerGenerator.StatusChanged += ctlItems_ItemContainerGenerator_StatusChanged;
      }

      #endregion Constructors 

      #region Methods (22) 

      // Private Methods (21) 

      /// <summary>
      /// Handles the StatusChanged event of the ctlItems_ItemContainerGenerator control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
      private void ctlItems_ItemContainerGenerator_StatusChanged(object? sender, EventArgs e)
      {
         // Only ContainersGenerated is handled; during other statuses the row controls may not be
         // there yet.
         if (ctlItems.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated &&
            !CollectionUtil.IsListNullOrEmpty(KeyValuePairCollection))
         {
            foreach (KeyValuePair item in KeyValuePairCollection!)
            {
               // Only the key lookup passes true as the third argument; the value and button
               // lookups use the default.
               ActionTextBox? txtKey = WpfUtil.FindItemControl<ActionTextBox>(ctlItems, item, nameof(txtKey), true);

               // A row may not have a container yet (for example while virtualized), so a missing
               // control is skipped rather than treated as an error.
               if (txtKey != null)
               {
                  txtKey.IsReadOnly = IsReadOnly;
                  txtKey.MaxLength = KeyMaxLength;
               }

               ActionTextBox? txtValue = WpfUtil.FindItemControl<ActionTextBox>(ctlItems, item, nameof(txtValue));

               if (txtValue != null)
               {
                  txtValue.IsReadOnly = IsReadOnly;
                  txtValue.MaxLength = ValueMaxLength;
               }

               ImageButton? btnEdit = WpfUtil.FindItemControl<ImageButton>(ctlItems, item, nameof(btnEdit));
               ImageButton? btnRemove = WpfUtil.FindItemControl<ImageButton>(ctlItems, item, nameof(btnRemove));

               // Edit and Remove follow IsReadOnly row by row; the add panel is handled separately
               // in the IsReadOnly setter.
               WpfUtil.EnableControls(!IsReadOnly, btnEdit, btnRemove);
            }
         }
      }

      /// <summary>
      /// Validates this instance.
      /// </summary>
      /// <param name="beforeMessageCallback">A before message callback.</param>
      /// <returns><c>true</c> if valid; otherwise <c>false</c></returns>
      public bool Validate(Action? beforeMessageCallback = null)
      {
         // The collection must be set before Validate is called. Checks run per item in order:
         // empty key, then key callback, then value callback; the first failure focuses that row's
         // box and stops.
         foreach (KeyValuePair item in KeyValuePairCollection!)
         {
            // Whitespace-only keys count as empty here, while CanAdd only rejects a completely
            // empty trimmed key.
            if (!AllowEmptyKeys && string.IsNullOrWhiteSpace(item.Key))
            {
               // The callback runs only before the empty-key and pending-add messages; the
               // callback failures below show their message without calling it.
               beforeMessageCallback?.Invoke();
               Morph.Util.ControlsUtil.FocusItemControl(ctlItems, item, "txtKey");
               MessageDialogs.ShowError($"{KeyName} cannot be empty.", this);
               return false;
            }

            // now validate contents of key
            string? keyErrorMessage = KeyValidationCallback?.Invoke(item.Key);
            // A callback signals failure by returning a non-empty message; null or empty means the
            // text passed.
            if (!String.IsNullOrEmpty(keyErrorMessage))
            {
               Morph.Util.ControlsUtil.FocusItemControl(ctlItems, item, "txtKey");
               MessageDialogs.ShowError(keyErrorMessage, this);
               return false;
            }

            // now validate contents of value
            string? valueErrorMessage = ValueValidationCallback?.Invoke(item.Value);
            if (!String.IsNullOrEmpty(valueErrorMessage))
            {
               Morph.Util.ControlsUtil.FocusItemControl(ctlItems, item, "txtValue");
               MessageDialogs.ShowError(valueErrorMessage, this);
               return false;
            }
         }
         // Duplicates are checked only after every row passes its own checks, so the per-row
         // messages come first.
         if (!AllowDuplicates)
         {
            // GetFirstKeyTextBox lets the duplicate check focus the offending key box.
            if (!ValidationHelper.ValidateUnique(KeyValuePairCollection!.Keys, GetFirstKeyTextBox, KeyName.ToLower() + " cannot have duplicates.", KeyName.ToLower(), beforeMessageCallback))
            {
               return false;
            }
         }
         // now check if there is some text in the ADD panel.... we don't want to lose that.
         if (CanAdd)
         {
            // user may have forgotten to add it... no problem.. we can help here.
            beforeMessageCallback?.Invoke();
            // Text left in the add boxes makes Validate fail, so a pair typed but never added is
            // not silently lost.
            txtAddKey.Focus();
            MessageDialogs.ShowError(
               $"There are {ListName.ToLower()} that have not been added to the list.  Click the Add button to add them to the list.", this);
            return false;
         }
         return true;
      }

      /// <summary>
      /// Handles the Click event of the btnEdit control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
      private void btnEdit_Click(object sender, RoutedEventArgs e)
      {
         // Tag is bound to the row's item in the template, so the cast always yields the row's
         // KeyValuePair.
         var item = (KeyValuePair)((ImageButton)sender).Tag;
         var args = new CancelObjectEventArgs(item);
         // A handler may change item in place through the event args; the row boxes are refreshed
         // from it only if the edit was not cancelled.
         OnEditRequest(args);
         if (!args.Cancel)
         {
            WpfUtil.FindItemControl<ActionTextBox>(ctlItems, item, "txtKey", true)!.Text = item.Key;
            WpfUtil.FindItemControl<ActionTextBox>(ctlItems, item, "txtValue", true)!.Text = item.Value;
         }
         // Raised even when the edit was cancelled.
         OnPropertyChanged(EventArgs.Empty);
      }

      /// <summary>
      /// Handles the Click event of the btnEditNew control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
      private void btnEditNew_Click(object sender, RoutedEventArgs e)
      {
         // The pending pair is built from the trimmed add-box text, so an edit dialog sees it
         // without surrounding spaces.
         var item = new KeyValuePair(NewKey, NewValue);
         var args = new CancelObjectEventArgs(item);
         OnEditRequest(args);
         if (!args.Cancel)
         {
            NewKey = item.Key;
            NewValue = item.Value;
         }
      }

      /// <summary>
      /// Handles the Click event of the btnRemove control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
      private void btnRemove_Click(object sender, RoutedEventArgs e)
      {
         var btn = (ImageButton)sender;
         // Remove uses the bound item itself, so the exact row object is removed, not a pair
         // matched by text.
         KeyValuePairCollection!.Remove((KeyValuePair)btn.Tag);
         OnPropertyChanged(EventArgs.Empty);
         // Rows were removed, so listeners are told the layout changed as well as the content.
         OnLayoutChanged(EventArgs.Empty);
      }


      /// <summary>
      /// Handles the Click event of the btnAdd control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
      private void btnAdd_Click(object sender, RoutedEventArgs e)
      {
         Add();
      }

      /// <summary>
      /// Handles the TextChanged event of the txtKey control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
      private void txtKey_TextChanged(object sender, TextChangedEventArgs e)
      {
         // Any keystroke in an existing row counts as a change to the collection.
         OnPropertyChanged(EventArgs.Empty);
      }

      /// <summary>
      /// Handles the TextChanged event of the txtValue control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
      private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
      {
         OnPropertyChanged(EventArgs.Empty);
      }

      /// <summary>
      /// Handles the TextChanged event of the txtAddKey control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
      private void txtAddKey_TextChanged(object sender, TextChangedEventArgs e)
      {
         // Add is re-enabled or disabled on every keystroke so the button matches CanAdd.
         SetAvailabilityOfControls();
      }

      /// <summary>
      /// Handles the TextChanged event of the txtAddValue control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
      private void txtAddValue_TextChanged(object sender, TextChangedEventArgs e)
      {
         SetAvailabilityOfControls();
      }

      /// <summary>
      /// Sets the availability of controls.
      /// </summary>
      private void SetAvailabilityOfControls()
      {
         btnAdd.IsEnabled = CanAdd;
      }

      /// <summary>
      /// Gets the first key text box.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <returns>the first text box</returns>
      private Control? GetFirstKeyTextBox(string key)
      {
         // Given the key string, looks up the txtKey box of the row that holds it.
         KeyValuePair? item = KeyValuePairCollection?.FirstOrDefault(p => p.Key == key);
         return item == null ? null : WpfUtil.FindItemControl<TextBox>(ctlItems, item, "txtKey");
      }

      #endregion Methods 

      #region Properties (15) 

      /// <summary>
      /// Gets or sets the key-value pair collection to edit.
      /// </summary>
      /// <value>The key-value pair collection.</value>
      public KeyValuePairCollection? KeyValuePairCollection
      {
         // The ItemsControl's ItemsSource is the only storage, so setting this rebinds the rows
         // directly.
         get { return (KeyValuePairCollection?)ctlItems.ItemsSource; }
         set { ctlItems.ItemsSource = value; }
      }

      /// <summary>
      /// Occurs when the collection has properties changed including row addition/deletion, key/values changed.
      /// </summary>
      public event EventHandler? PropertyChanged;

      /// <summary>
      /// Gets or sets the name of the key.
      /// </summary>
      /// <value>The name of the key.</value>
      public string KeyName { get; set; } = string.Empty;

      /// <summary>
      /// Gets or sets the name of the list.  Used in text that shows a message box on validation.
      /// </summary>
      /// <value>The name of the list.</value>
      public string ListName { get; set; } = string.Empty;

      /// <summary>
      /// Occurs when rows are added to or removed from the collection.
      /// </summary>
      public event EventHandler? LayoutChanged;

      /// <summary>
      /// Occurs when editing of a key-value pair is requested.
      /// </summary>
      public event CancelObjectEventHandler? EditRequest;

      /// <summary>
      /// Raises the <see cref="E:PropertyChanged" /> event.
      /// </summary>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      protected virtual void OnPropertyChanged(EventArgs e)
      {
         PropertyChanged?.Invoke(this, e);
      }

      /// <summary>
      /// Raises the <see cref="E:LayoutChanged" /> event.
      /// </summary>
      /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
      protected virtual void OnLayoutChanged(EventArgs e)
      {
         LayoutChanged?.Invoke(this, e);
      }

      /// <summary>
      /// Raises the <see cref="E:EditRequest" /> event.
      /// </summary>
      /// <param name="e">The <see cref="CancelObjectEventArgs"/> instance containing the event data.</param>
      protected virtual void OnEditRequest(CancelObjectEventArgs e)
      {
         EditRequest?.Invoke(this, e);
      }

      /// <summary>
      /// Gets or sets the key header text.
      /// </summary>
      /// <value>The key header text.</value>
      public string KeyHeaderText
      {
         get { return txtKeyHeader.Text; }
         set { txtKeyHeader.Text = value; }
      }

      /// <summary>
      /// Gets or sets the value header text.
      /// </summary>
      /// <value>The value header text.</value>
      public string ValueHeaderText
      {
         get { return txtValueHeader.Text; }
         set { txtValueHeader.Text = value; }
      }

      /// <summary>
      /// Gets or sets a value indicating whether [allow empty keys].
      /// </summary>
      /// <value><c>true</c> if [allow empty keys]; otherwise, <c>false</c>.</value>
      public bool AllowEmptyKeys { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether [allow duplicates].
      /// </summary>
      /// <value><c>true</c> if [allow duplicates]; otherwise, <c>false</c>.</value>
      public bool AllowDuplicates { get; set; }

      /// <summary>
      /// Gets or sets the maximum length of the key. 0 = no limit.
      /// </summary>
      /// <value>The maximum length of the key.</value>
      public int KeyMaxLength
      {
         get
         {
            return _keyMaxLength;
         }
         set
         {
            _keyMaxLength = value;
            // Only the add box is limited here; existing rows get the limit when their containers
            // are generated.
            txtAddKey.MaxLength = value;
         }
      }

      /// <summary>
      /// Gets or sets the maximum length of the value. 0 = no limit.
      /// </summary>
      /// <value>The maximum length of the value.</value>
      public int ValueMaxLength
      {
         get
         {
            return _valueMaxLength;
         }
         set
         {
            _valueMaxLength = value;
            txtAddValue.MaxLength = value;
         }
      }

      /// <summary>
      /// Gets or sets the new key to add to the key value pairs.
      /// </summary>
      /// <value>The new key.</value>
      public string NewKey
      {
         // Trimmed, so "  a " is added as "a" and a spaces-only key counts as empty.
         get { return txtAddKey.Text.Trim(); }
         set { txtAddKey.Text = value; }
      }

      /// <summary>
      /// Gets or sets the new value to add to the key value collection.
      /// </summary>
      /// <value>The new value.</value>
      public string NewValue
      {
         get { return txtAddValue.Text.Trim(); }
         set { txtAddValue.Text = value; }
      }

      /// <summary>
      /// Determine if the key value can be added to the list, along with the callbacks.
      /// </summary>
      /// <returns><c>true</c> if this instance can add; otherwise, <c>false</c>.</returns>
      public bool CanAdd
      {
         // valid if key present, or we allow empty keys and value is present.
         get { return !string.IsNullOrEmpty(NewKey) || AllowEmptyKeys && !string.IsNullOrEmpty(NewValue); }
      }

      /// <summary>
      /// Gets or sets whether an edit dialog is supported.
      /// </summary>
      public bool SupportsEditDialog { get; set; }

      /// <summary>
      /// Checks whether the specific key exists.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="igonerCase">if set to <c>true</c> [igoner case].</param>
      /// <returns><c>true</c> if [contains key] [the specified key]; otherwise, <c>false</c>.</returns>
      public bool ContainsKey(string key, bool igonerCase)
      {
         return KeyValuePairCollection!.ContainsKey(key, igonerCase);
      }

      /// <summary>
      /// Gets or sets the key validation callback.
      /// </summary>
      /// <value>The key validation callback.</value>
      public Func<string?, string?>? KeyValidationCallback { get; set; }

      /// <summary>
      /// Gets or sets the value validation callback.
      /// </summary>
      /// <value>The value validation callback.</value>
      public Func<string?, string?>? ValueValidationCallback { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether this <see cref="KeyValuePairCollectionEditor"/> is read only.
      /// </summary>
      /// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
      public bool IsReadOnly
      {
         get { return _isReadOnly; }
         set
         {
            _isReadOnly = value;
            // Only the add panel is switched here; row controls pick up the flag on the next
            // container generation.
            WpfUtil.EnableControls(!_isReadOnly, txtAddKey, txtAddValue, btnAdd);
         }
      }

      #endregion Properties 

      #region Add (1) 

      /// <summary>
      /// Handles the button that adds a new key value pair to the collection.
      /// </summary>
      /// <returns><c>true</c> if added; otherwise, <c>false</c></returns>
      private bool Add()
      {
         // Repeats the CanAdd check because Add may be reached while the button state is out of
         // date.
         if (!CanAdd)
         {
            return false;
         }
         // An empty key is only possible here when AllowEmptyKeys is on.
         if (!AllowEmptyKeys)
         {
            // make sure we didn't just forget to enter a key.
            if (!txtAddKey.ValidateInput(KeyName, false, null, false))
            {
               return false;
            }
         }

         // Uses the same callbacks as Validate, so a pair that fails them is never added.
         string? keyErrorMessage = KeyValidationCallback?.Invoke(NewKey);
         if (!String.IsNullOrEmpty(keyErrorMessage))
         {
            txtAddKey.Focus();
            MessageDialogs.ShowError(keyErrorMessage, this);
            return false;
         }

         // now validate contents of value
         string? valueErrorMessage = ValueValidationCallback?.Invoke(NewValue);
         if (!String.IsNullOrEmpty(valueErrorMessage))
         {
            txtAddValue.Focus();
            MessageDialogs.ShowError(valueErrorMessage, this);
            return false;
         }

         if (!AllowDuplicates)
         {
            // check that the key doesn't already exist and we don't want duplicates
            bool isDuplicate = KeyValuePairCollection!.Any(item => StringUtil.AreStringsEqualCaseInsensitive(item.Key, NewKey));
            if (isDuplicate)
            {
               txtAddKey.Focus();
               MessageDialogs.ShowError("The " + KeyName.ToLower() + " already exists.", this);
               return false;
            }
         }
         // NewKey and NewValue are read before the boxes are cleared, so the trimmed text is what
         // gets stored.
         KeyValuePairCollection!.Add(NewKey, NewValue);
         txtAddKey.Text = string.Empty;
         txtAddValue.Text = string.Empty;
         // Focus returns to the key box so the next pair can be typed straight away.
         txtAddKey.Focus();
         OnPropertyChanged(EventArgs.Empty);
         OnLayoutChanged(EventArgs.Empty);
        
         return true;
      }

      #endregion Add 
   }
}
