/*
 * Configures a 24-pixel square button showing 16-pixel images, with a validation tooltip naming
 * Ctrl+B.
 */
using System.Windows;
using Morph.Controls;

namespace Views
{
  internal sealed class ValidateButton : MultiImageButton
  {
    public ValidateButton()
    {
      Width = 24;
      Height = 24;
      ImageMargin = 1;
      ImageWidth = 16;
      ImageHeight = 16;
      // Adds four images to the list in a fixed order; the execute image is set as the default
      // rather than added to this list.
      GetImages().Add(AppContext.LoadImage("01 Infrastructure.16.Build.Go.gif"));
      GetImages().Add(AppContext.LoadImage("01 Infrastructure.16.Build.Stop.gif"));
      GetImages().Add(AppContext.LoadImage("02 Common.Actions.Build.gif"));
      GetImages().Add(AppContext.LoadImage("02 Common.Actions.Canvas.gif"));
      SetDefaultImage(AppContext.LoadImage("02 Common.Actions.Execute.gif"));
      ToolTipText = "Validate the pipeline (Ctrl+B)";
    }
  }
}
