namespace Morph.DataConnectors
{
   using System.Windows;
   using System.Windows.Controls;
   using Morph.CSContracts;

   /// <summary>
   /// Stubb for Capsule Editors we do not support
   /// </summary>
   internal sealed class UnsupportedCapsuleEditorControl : DataConnectorEditor
   {
      /// <summary>
      /// Initializes a new instance of the UnsupportedCapsuleEditorControl class.
      /// </summary>
      public UnsupportedCapsuleEditorControl()
      {
         var tb = new TextBlock();

         // Wrap text
         tb.TextWrapping = TextWrapping.Wrap;
         // Wrapping plus a margin keeps the notice readable at any editor width.
         tb.Margin = new System.Windows.Thickness(10, 10, 10, 10);
         tb.Text = Strings.Info_CannotEditProperties;
         this.Content = tb;
      }

      /// <summary>
      /// Shows the properties of the connection on screen
      /// </summary>
      public override void ShowProperties()
      {
      }

      /// <summary>
      /// Validates the connection. Returns true if it is valid, false if not
      /// </summary>
      /// <returns>Returns true if it is valid, false if not</returns>
      public override bool Validate()
      {
         // Always invalid, so properties of an unsupported editor can never be accepted, and Apply
         // is empty because nothing can be edited.
         return false;
      }

      /// <summary>
      /// Applies the changes on screen to the property
      /// </summary>
      public override void Apply()
      {
      }
   }
}
