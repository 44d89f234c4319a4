using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
///     Control wrapper of WPF's System.Windows.Controls.DatePicker
/// </summary>
internal sealed class ValidatedDatePicker : System.Windows.Controls.DatePicker
{
   /// <summary>
   /// Template parts; null until a template is applied, or when the style lacks them.
   /// </summary>
   private DatePickerTextBox? textBox;
   private Button?            dropDownButton;

   /// <summary>
   /// Remembered so callers can read back the suppression state after setting it.
   /// </summary>
   private bool dropDownSuppressed;

   /// <summary>
   ///     ValidatedDatePicker constructor
   /// </summary>
   public ValidatedDatePicker()
   {
      // Both styles must exist as resources, or FindResource throws during construction.
      Style = (Style)FindResource("DatePickerStyle");
      CalendarStyle = (Style)FindResource("DatePickerCalendarStyle");
   }

   protected override void OnKeyDown( KeyEventArgs e )
   {
      // The base handling runs first, so F4 only forces the calendar open after the base has seen
      // the key.
      base.OnKeyDown( e );

      // F4 opens the calendar
      if( e.Key == Key.F4 )
      {
         IsDropDownOpen = true;
      }
   }

   /// <summary>
   ///     Get template children from the style.
   /// </summary>
   /// <inheritdoc />
   public override void OnApplyTemplate()
   {
      textBox = (DatePickerTextBox)GetTemplateChild( "PART_TextBox" );
      dropDownButton = (Button)GetTemplateChild( "PART_Button" );
      base.OnApplyTemplate();
   }

   /// <summary>
   /// Unlocks typing into the date text box; nothing changes if the template has no PART_TextBox.
   /// </summary>
   public void MakeTextBoxEditable()
   {
      // OnApplyTemplate just wasn't working for me at runtime, so I had to add this thi 
      // manually for tables loaded from XML
      ApplyTemplate();

      if( textBox != null )
      {
         textBox.IsReadOnly = false;
         textBox.Style = (Style)FindResource("DatePickerTextBoxStyle");
      }
   }

   /// <summary>
   /// Returns false only when validation is asked for and no date is chosen; the callback runs
   /// before focus moves back here and the error is shown.
   /// </summary>
   public bool ValidateSelectedDate( bool shouldValidate, Action? missingDateAction )
   {
      // If we need to validate and there's no date selected
      if( shouldValidate )
      {
         if( !SelectedDate.HasValue )
         {
            if( missingDateAction != null )
            {
               missingDateAction.Invoke();
            }

            Focus();
            MessageDialogs.ShowError( "No date selected", this );
            return false;
         }
      }

      return true;
   }

   public void SetTextBoxBackground( Brush brush )
   {
      // OnApplyTemplate just wasn't working for me at runtime, so I had to add this thi 
      // manually for tables loaded from XML
      ApplyTemplate();

      if( textBox != null )
      {
         textBox.Background = brush;
      }
   }

   public bool GetDropDownSuppressed()
   {
      return dropDownSuppressed;
   }

   /// <summary>
   /// Hides the calendar button and shades the text box while suppressed; the flag is stored even
   /// when the template parts are missing.
   /// </summary>
   public void SetDropDownSuppressed( bool isSuppressed )
   {
      dropDownSuppressed = isSuppressed;

      // OnApplyTemplate just wasn't working for me at runtime, so I had to add this thi 
      // manually for tables loaded from XML
      ApplyTemplate();

      if( dropDownButton != null )
      {
         WpfUtil.SetVisibility( !isSuppressed, dropDownButton );
      }

      if( textBox != null )
      {
         textBox.Background = isSuppressed
            ? (Brush)FindResource( "ShadingNormal" )
            : (Brush)FindResource( "DatePickerBackground" );
      }
   }

}
