/*
 * Extends a single-column combo box of MissableItem entries so it can be filled from strings or
 * from arbitrary objects. A two-way SelectedValue string property is kept in step with the
 * selection in both directions. When AllowEmptySelection is set, null or empty strings stay in the
 * list and are shown with the missing-display text. Otherwise they are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;

namespace ActionViews
{
   internal class MissableItemComboBox : Morph.Controls.MultiColumnComboBox<Morph.Controls.MissableItem>
   {
      /// <summary>
      /// Backing field for AllowEmptySelection. It decides whether null or empty strings survive
      /// SetItems.
      /// </summary>
      private bool m_ShowAsNullOrEmtpy;
      private string m_EmtpyStringText = string.Empty;

      public MissableItemComboBox()
      {
         ShowColumnHeaders = false;
         DisplayValuePropertyName = StringResources.Get(-1238851569);
         IsMissingPropertyName = StringResources.Get(-1238844416);
         SetColumns(new List<global::ColumnDefinition> { new global::ColumnDefinition(string.Empty, StringResources.Get(-1238851569)) });
      }

      /// <summary>
      /// Two-way by default. Any change is pushed into the selection through
      /// SelectedValuePropertyChanged.
      /// </summary>
      public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(string), typeof(MissableItemComboBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(SelectedValuePropertyChanged)));
      public bool AllowEmptySelection { get => m_ShowAsNullOrEmtpy; set => m_ShowAsNullOrEmtpy = value; }

      public string GetMissingDisplayText()
      {
         return m_EmtpyStringText;
      }

      public void SetMissingDisplayText(string _Value)
      {
         m_EmtpyStringText = _Value;
      }

      /// <summary>
      /// For values "a", "", "b", the list is a, b when AllowEmptySelection is false, and a, the
      /// missing text, b when it is true.
      /// </summary>
      public void SetItems(IEnumerable<string> _Values, string _SelectedValue, bool _IgnoreCase)
      {
         List<MissableItem> items = new List<MissableItem>();
         if (_Values != null)
         {
            foreach (var value in _Values)
            {
               if (m_ShowAsNullOrEmtpy || !string.IsNullOrEmpty(value))
               {
                  var item = new MissableItem(value, false);
                  if (string.IsNullOrEmpty(value))
                  {
                     item.DisplayValue = GetMissingDisplayText();
                  }
                  items.Add(item);
               }
            }
         }

         // With _IgnoreCase, values are compared by InvariantCultureIgnoreCase.
         var comparer = _IgnoreCase ? new ItemSet((IEqualityComparer)StringComparer.InvariantCultureIgnoreCase) : new ItemSet();
         // With AllowEmptySelection, an empty string can be preselected but null cannot. Without
         // it, only a non-empty value is preselected.
         if ((m_ShowAsNullOrEmtpy && _SelectedValue != null) || !string.IsNullOrEmpty(_SelectedValue))
         {
            Initialize(items, new MissableItem(_SelectedValue, false), comparer, 0);
         }
         else
         {
            Initialize(items, null, comparer, 0);
         }
      }

      /// <summary>
      /// Null items are always dropped here, whatever AllowEmptySelection says.
      /// </summary>
      public void SetItems(IEnumerable _Items, object _SelectedItem, IEqualityComparer _Comparer)
      {
         List<MissableItem> items = new List<MissableItem>();
         if (_Items != null)
         {
            foreach (var item in _Items)
            {
               if (item != null)
               {
                  items.Add(new MissableItem(item, false));
               }
            }
         }

         if (_SelectedItem != null)
         {
            Initialize(items, new MissableItem(_SelectedItem, false), new ItemSet(_Comparer), 0);
         }
         else
         {
            Initialize(items, null, new ItemSet(_Comparer), 0);
         }
      }

      public object GetSelectedValueObject()
      {
         return this.SelectedItem?.Value;
      }

      public void SetSelectedValueObject(object _Value)
      {
         this.SelectedItem = _Value == null ? null : new MissableItem(_Value, false);
      }

      public MissableItem GetSelectedMissableItem()
      {
         return this.SelectedItem;
      }

      public void ClearSelection()
      {
         Clear(false);
      }

      public bool ContainsValue(string _Name)
      {
         // The comparison is an ordinal, case-sensitive match against each value's ToString.
         return this.Items.Any(item => item.Value != null && item.Value.ToString() == _Name);
      }

      /// <summary>
      /// The sender is always this type, because the property is registered on this class.
      /// </summary>
      private static void SelectedValuePropertyChanged(DependencyObject _Sender, DependencyPropertyChangedEventArgs _Args)
      {
         (_Sender as MissableItemComboBox).ApplySelectedValue(_Args.NewValue as string);
         return;
      }

      public string SelectedValue
      {
         get
         {
            var str = base.GetValue(SelectedValueProperty) as string;
            // Null is reported as an empty string.
            return str == null ? string.Empty : str;
         }

         set
         {
            base.SetValue(SelectedValueProperty, value);
         }
      }

      public void ApplySelectedValue(string _Value)
      {
         this.SetSelectedValueObject(_Value);
         return;
      }

      public string GetSelectedValueText()
      {
         // Yields null when the selected value is not a string.
         return GetSelectedValueObject() as string;
      }

      protected override void OnSelectionChanged(SelectionChangedEventArgs _SelectionChangedEventArgs)
      {
         // Pushes the selection back into the bound property. Setting an unchanged value does not
         // fire the change callback again, so this does not loop.
         this.SelectedValue = this.GetSelectedValueText();
         base.OnSelectionChanged(_SelectionChangedEventArgs);
      }

      protected override void OnLostFocus(RoutedEventArgs _RoutedEventArgs)
      {
         // Resyncs on focus loss as well, so a binding sees the final selection.
         this.SelectedValue = this.GetSelectedValueText();
         base.OnLostFocus(_RoutedEventArgs);
      }
   }
}
