/*
 * Text box whose template parts are looked up by name: a clear button, an error border, a hint
 * border and a placeholder label. A part can be absent, and every use checks for null first. The
 * constructor applies the template at once, so the parts are found before any property is set. The
 * clear button is enabled only while there is text, and this state is refreshed on each template
 * apply and each text change.
 */
namespace Views
{
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Input;
   using System.Windows.Media;
   using Morph.CSContracts;
   using Morph.CSContracts.Localization;
   using Morph.Wpf.Common.Utils;

   /// <summary>
   /// A text box with an optional hint that can be cleared.
   /// </summary>
   internal sealed class ValidatedTextBox : ActionTextBox
   {
      /// <summary>
      /// Null when the template has no ErrorBorder; UnderlineBrush then reads null and ignores
      /// writes.
      /// </summary>
      private Border errorBorder;

      private Border clearChar;

      /// <summary>
      /// Sets whether HintBorder is visible, through SetShowBorder; it starts as true.
      /// </summary>
      private bool deleteButtonVisible = true;

      public ValidatedTextBox()
      {
         // FindResource throws if no HintTextBoxStyle resource is in reach.
         this.Style = (Style)this.FindResource("HintTextBoxStyle");

         // Runs OnApplyTemplate now so clearChar and errorBorder are set from the start.
         this.ApplyTemplate();
      }

      public override void OnApplyTemplate()
      {
        this.clearChar = this.GetTemplateChild("ClearChar") as Border;
         if (this.clearChar != null)
         {
            this.clearChar.ToolTip = Localizer.Localize("Clear");
            this.clearChar.MouseLeftButtonUp += this.ClearChar_MouseLeftButtonUp;
         }

         this.errorBorder = this.GetTemplateChild("ErrorBorder") as Border;

         // Sets the starting enabled state to match whatever text is already there.
         this.UpdateClearCharClickability();

         base.OnApplyTemplate();
      }

      protected override void OnTextChanged(TextChangedEventArgs e)
      {
         this.UpdateClearCharClickability();

           base.OnTextChanged(e);
      }

      public override void SetPlaceholder(string placeholder)
      { 
         this.ApplyPlaceholder(placeholder);
      }

      private void UpdateClearCharClickability()
      {
         if (this.clearChar != null)
         {
           // For example, "" disables the button and "a" enables it.
           this.clearChar.IsEnabled = !string.IsNullOrEmpty(this.Text);
         }
      }

      /// <summary>
      /// Empty text moves focus here, shows "&lt;name&gt; must be set." and returns false. Text
      /// made only of spaces passes.
      /// </summary>
      public bool ValidateNotEmpty(string propertyName)
      {
         if (string.IsNullOrEmpty(this.Text))
         {
            this.Focus();
            MessageDialogs.ShowError(propertyName + " must be set.", this);
            return false;
         }

         return true;
      }

      public bool GetShowBorder() => this.deleteButtonVisible;

      public void SetShowBorder(bool value)
      {
         this.deleteButtonVisible= value;

         // If the template has no HintBorder, the flag is stored but nothing visible changes.
         this.InitVisuals();
      }

      public Brush UnderlineBrush
      {
        get => this.errorBorder?.BorderBrush;

        set
        {
         if (this.errorBorder != null)
         {
            this.errorBorder.BorderBrush = value;
         }
        }
      }

      private void InitVisuals()
      {
         this.ApplyTemplate();

         var border = (Border)this.GetTemplateChild("HintBorder");
         if (border != null)
         {
            WpfUtil.SetVisibility(this.deleteButtonVisible, border);
         }
      }

      /// <summary>
      /// The hint shown while the box is empty, given as a page attribute: it is the box's placeholder.
      /// </summary>
      public string WatermarkText
      {
         get => this.watermarkText;
         set
         {
            this.watermarkText = value;
            // Forwards the value through SetPlaceholder to ApplyPlaceholder.
            this.SetPlaceholder(value);
         }
      }

      private string watermarkText;

      /// <summary>
      /// The style of the hint (a TextBlock style, often a theme resource, so a dependency property): it goes
      /// to the template's placeholder label where the template has one.
      /// </summary>
      public Style WatermarkStyle
      {
         get => (Style)this.GetValue(WatermarkStyleProperty);
         set => this.SetValue(WatermarkStyleProperty, value);
      }

      public static readonly DependencyProperty WatermarkStyleProperty = DependencyProperty.Register(
         nameof(WatermarkStyle), typeof(Style), typeof(ValidatedTextBox),
         new PropertyMetadata(null, (d, e) => ((ValidatedTextBox)d).ApplyWatermarkStyle()));

      /// <summary>
      /// Applies the template first so the label can be found even before the control is loaded. If
      /// there is no label, or it is not a TextBlock, the style is ignored.
      /// </summary>
      private void ApplyWatermarkStyle()
      {
         this.ApplyTemplate();
         if (this.GetTemplateChild("offlineTextBlock") is TextBlock label)
         {
            label.Style = this.WatermarkStyle;
         }
      }

      private void ClearChar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         // Clearing raises OnTextChanged, which disables the clear button again.
         this.Clear();
      }
   }
}
