using System.Windows;

namespace Editors
{
   #region class StyledButtonBase

   /// <summary>
   /// Clearable text box with a preset style from the application resources.
   /// </summary>
   internal sealed class StyledButtonBase : ClearableTextBox
   {
      public StyledButtonBase()
      {
         // The style is looked up by resource key when the control is constructed; FindResource
         // throws if the key is missing.
         Style = (Style)FindResource(ResourceStrings.ade(-272432790));
      }
   }
   #endregion
}
