using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Morph.CSContracts;
using PdfSharp.Drawing;
using ReportImage = Morph.CSContracts.Reporting.ReportImage;

namespace Morph.PdfReporting
{
    /// <summary>
    /// Report item that shows an image element of the report designer and draws the same image into the PDF:
    /// scaled to the element's box, or at its own size and clipped to the box (the element's RenderMode). An
    /// element without image data shows and draws nothing.
    /// </summary>
    internal sealed class ReportImageElement : ResizableReportItem
    {
        private readonly Image image;

        public ReportImageElement(ReportImage reportImage)
            : base(reportImage)
        {
            image = new Image();
            GetMoveArea().ClipToBounds = true;
            GetMoveArea().Child = image;
        }

        public ReportImage GetReportImage()
        {
            return GetReportObject() as ReportImage;
        }

        public override Task RefreshAsync()
        {
            image.Source = Morph.Wpf.Common.Mappers.ReportImageMapper.ToBitmapImage(GetReportImage());
            if (GetReportImage().RenderMode == ReportImageRenderMode.Clip)
            {
                image.Stretch = Stretch.None;
                image.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                image.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            }
            else
            {
                image.Stretch = Stretch.Fill;
                image.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                image.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            }
            return Task.CompletedTask;
        }

        public override void Draw(XGraphics gfx)
        {
            if (!HasContent())
                return;

            // The element's box on the page, converted as the other report items convert theirs.
            var box = new XRect(PageLayoutHelper.GetHeightWithMargin(GetInnerLeft(), GetPageSetup()),
                PageLayoutHelper.GetWidthWithMargin(GetInnerTop(), GetPageSetup()),
                FreeVersionNotice.ConvertWidth(GetInnerWidth()), FreeVersionNotice.ConvertHeight(GetInnerHeight()));

            using (var stream = new MemoryStream(GetReportImage().ImageData))
            using (XImage ximage = XImage.FromStream(stream))
            {
                if (GetReportImage().RenderMode == ReportImageRenderMode.Clip)
                {
                    XGraphicsState state = gfx.Save();
                    gfx.IntersectClip(box);
                    gfx.DrawImage(ximage, box.X, box.Y, ximage.PointWidth, ximage.PointHeight);
                    gfx.Restore(state);
                }
                else
                {
                    gfx.DrawImage(ximage, box);
                }
            }
        }

        public override bool HasContent()
        {
            var data = GetReportImage()?.ImageData;
            return data != null && data.Length > 0;
        }
    }
}
