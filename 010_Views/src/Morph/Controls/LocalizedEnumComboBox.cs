using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Views;

namespace Morph.Controls
{
   /// <summary>
   /// A combo box control that displays the localized description instead of enum, and returns enum when SelectedEnumValue is called.
   /// </summary>
   internal class LocalizedEnumComboBox : GroupedComboBox
   {
      #region Fields (1) 

      /// <summary>
      /// Set by Initialize; until then SelectedValue returns null, so SelectedEnumValue returns
      /// default.
      /// </summary>
      private Type? _type;

      #endregion Fields 

      #region Constructors (1) 

      /// <summary>
      /// Initializes a new instance of the <see cref="LocalizedEnumComboBox"/> class.
      /// </summary>
      public LocalizedEnumComboBox()
      {
      }

      #endregion Constructors 

      #region Methods (3) 

      // Public Methods (3) 

      /// <summary>
      /// Initializes this instance with enum.
      /// Set SelectedValue after initializing. Use SelectedEnumValue to get selected value.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="excludeValues">The exclude values.</param>
      /// <exception cref="System.Exception">Only enums are supported</exception>
      public void Initialize<T>(T[]? excludeValues = null)
      {
        // Checked at run time because the generic parameter has no enum constraint.
        if (!typeof(T).IsEnum)
           throw new Exception("Only enums are supported.");

         // Exclusions are matched by their localized description, so two values sharing a
         // description are both left out.
         List<string> exclude = [];
         if (!CollectionUtil.IsListNullOrEmpty(excludeValues))
            foreach (T t in excludeValues!)
               exclude.Add(LocalizedEnumUtil.GetEnumDescription(t));
 
         // Clears old items, so calling Initialize again replaces the list instead of adding to
         // it.
         Items.Clear();
         foreach (string description in LocalizedEnumUtil.GetEnumDescriptions<T>())
            if (!exclude.Contains(description))
               Items.Add(description);

         // Stored last, so a throw during filling leaves the previous type in place.
         _type = typeof(T);
      }

      /// <summary>
      /// Initializes this instance with enum.
      /// Use SelectedEnumValue to get selected value.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="selectedValue">selected value</param>
      /// <param name="excludeValues">The exclude values.</param>
      public void Initialize<T>(T selectedValue, T[]? excludeValues = null)
      {
         // The items must be filled before selecting, since selection works by matching
         // description text.
         Initialize(excludeValues);
         SelectedValue = selectedValue;
      }

      /// <summary>
      /// Gets or sets the selected enum value.  Should set selected item to inner text.
      /// </summary>
      /// <value>The selected value.</value>
      private new object? SelectedValue
      {
         get
         {
            if (SelectedItem != null && _type != null)
            {
               // The shown description text is mapped back to a value of the stored enum type.
               return LocalizedEnumUtil.GetEnumFromDescription(SelectedItem.ToString()!, _type);
            }
            return null;
         }
         set
         {
            // Selects by description text; a value whose description is not in Items, such as an
            // excluded one, selects nothing.
            SelectedItem = LocalizedEnumUtil.GetEnumDescription(value!);
         }
      }

      /// <summary>
      /// Returns the enumerated type value of the selected item
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <returns>T type</returns>
      /// <exception cref="System.Exception">Only enums are supported</exception>
      public T? SelectedEnumValue<T>()
      {
         // Same check as Initialize; T should be the enum type passed to Initialize for the cast
         // to succeed.
         if (!typeof(T).IsEnum)
            throw new Exception("Only enums are supported.");

         // With no selection or no Initialize, default(T) is returned, meaning the zero value for
         // enums.
         if (SelectedValue == null)
            return default(T);

         return (T)SelectedValue;
      }
      #endregion Methods 
   }
}
