namespace Views {
   internal class MissableItemComboBox : Morph.Controls.MultiColumnComboBox<Morph.Controls.MissableItem> {
      public static readonly System.Windows.DependencyProperty SelectedValueProperty = System.Windows.DependencyProperty.Register((ResourceStrings.ResolveString(548573384)), typeof(string), typeof(MissableItemComboBox), (System.Windows.PropertyMetadata)(object)new System.Windows.FrameworkPropertyMetadata((object)null, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnSelectedValueChanged)));
      private bool allowEmpty;
      private string missingDisplayValue = System.String.Empty;

      public MissableItemComboBox() {
         this.ShowColumnHeaders = false;
         this.DisplayValuePropertyName = (ResourceStrings.ResolveString(548573399));
         this.IsMissingPropertyName = (ResourceStrings.ResolveString(548570402));
         System.Collections.Generic.List<ColumnSpec> columns = new System.Collections.Generic.List<ColumnSpec>(1) {
            new ColumnSpec((string.Empty), (ResourceStrings.ResolveString(548573399)))
         };
         this.SetColumns(columns);
         return;
      }

      public bool AllowEmpty {
         get {
            return allowEmpty;
         }

         set {
            allowEmpty = value;
            return;
         }
      }

      public string GetMissingDisplayValue() {
         return missingDisplayValue;
      }

      public void SetMissingDisplayValue(string b) {
         missingDisplayValue = b;
         return;
      }

      public void LoadItemsFromStrings(System.Collections.Generic.IEnumerable<string> b, string d, bool e) {
         System.Collections.Generic.List<Morph.Controls.MissableItem> items = new System.Collections.Generic.List<Morph.Controls.MissableItem>();
         if (b is not null) {
            foreach (string i in b) {
               if (AllowEmpty || !(string.IsNullOrEmpty(i))) {
                  Morph.Controls.MissableItem item = new Morph.Controls.MissableItem((object)i, false);
                  if (string.IsNullOrEmpty(i)) {
                     item.DisplayValue = GetMissingDisplayValue();
                  }
                  items.Add(item);
               }
            }
         }
         MissableItemComparer comparer = e ? new MissableItemComparer((System.Collections.IEqualityComparer)System.StringComparer.InvariantCultureIgnoreCase) : new MissableItemComparer();
         if ((AllowEmpty && !(d is null)) || !(string.IsNullOrEmpty(d))) {
            this.Initialize(items, new Morph.Controls.MissableItem((object)d, false), comparer, 0);
         }
         else {
            this.Initialize(items, null, comparer, 0);
         }
         return;
      }

      public void LoadItemsFromObjects(System.Collections.IEnumerable b, object d, System.Collections.IEqualityComparer e) {
         System.Collections.Generic.List<Morph.Controls.MissableItem> items = new System.Collections.Generic.List<Morph.Controls.MissableItem>();
         if (b is not null) {
            foreach (object i in b) {
               if (i is not null) {
                  items.Add(new Morph.Controls.MissableItem(i, false));
               }
            }
         }
         if (d is not null) {
            this.Initialize(items, new Morph.Controls.MissableItem(d, false), new MissableItemComparer(e), 0);
         }
         else {
            this.Initialize(items, null, new MissableItemComparer(e), 0);
         }
         return;
      }

      public object GetSelectedObject() {
         return SelectedItem?.Value;
      }

      public void SetSelectedObject(object b) {
         SelectedItem = b is null ? null : new Morph.Controls.MissableItem(b, false);
         return;
      }

      public Morph.Controls.MissableItem GetSelectedItem() {
         return SelectedItem;
      }

      public void ClearSelection() {
         Clear(false);
         return;
      }

      public bool ContainsItemText(string b) {
         return System.Linq.Enumerable.Any((System.Collections.Generic.IEnumerable<Morph.Controls.MissableItem>)Items, (Morph.Controls.MissableItem d) => d.Value is not null && (d.Value).ToString() == b);
      }

      private static void OnSelectedValueChanged(System.Windows.DependencyObject b, System.Windows.DependencyPropertyChangedEventArgs d) {
         ((MissableItemComboBox)(object)b).SetSelectedValueText(d.NewValue as string);
         return;
      }

      public string SelectedValue {
         get {
            return ((object)(GetValue(SelectedValueProperty))) as string ?? System.String.Empty;
         }

         set {
            SetValue(SelectedValueProperty, (object)value);
            return;
         }
      }

      public void SetSelectedValueText(string b) {
         SetSelectedObject((object)b);
         return;
      }

      public string GetSelectedText() {
         return (GetSelectedObject() as string);
      }

      protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs b) {
         SelectedValue = GetSelectedText();
         base.OnSelectionChanged(b);
         return;
      }

      protected override void OnLostFocus(System.Windows.RoutedEventArgs b) {
         SelectedValue = GetSelectedText();
         base.OnLostFocus(b);
         return;
      }

   }
}
