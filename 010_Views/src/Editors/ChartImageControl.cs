/*
 * Image label whose icon image is a ChartImageHost that it can switch between two views.
 */
using System.Windows.Controls;

namespace Editors
{
  internal sealed class ChartImageControl : ImageLabel
  {
    private ChartImageHost chartImage;

    public ChartImageControl()
    {
    }

    /// <summary>
    /// ShowFirstView and ShowSecondView forward to the host created here.
    /// </summary>
    protected override Image CreateIconImage()
    {
      this.chartImage = new ChartImageHost();
      return (Image) this.chartImage;
    }

    public void ShowFirstView()
    {
      this.chartImage.ShowFirstView();
    }

    public void ShowSecondView()
    {
      this.chartImage.ShowSecondView();
    }
  }
}
