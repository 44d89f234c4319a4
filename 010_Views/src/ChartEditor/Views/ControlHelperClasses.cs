/*
 * Two small WPF controls. ThumbTooltipSlider is a slider with a fixed style whose thumb tooltip
 * can be read and set once its template is applied. IconLabel builds, in code, a border holding a
 * grid with a 16 by 16 icon in an auto-width column and text in a star-width column. Its helpers
 * add a button in a new row below or in an extra column to the right, and AddCopyButton uses the
 * column helper to copy the label text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
namespace ChartEditor.Views
{
    internal sealed class ThumbTooltipSlider : Slider
    {
        public ThumbTooltipSlider()
        {
            // FindResource throws when no resource with this key can be found from here, so the
            // style has to be defined where it is reachable.
            Style = (Style)FindResource("SimpleSlider");
        }

        #region Control Specific

        /// <summary>
        /// Set only by OnApplyTemplate; until then the tooltip getter returns null and the setter
        /// does nothing.
        /// </summary>
        private Track _track;

        public override void OnApplyTemplate()
        {
            _track = (Track)GetTemplateChild("PART_Track");
            base.OnApplyTemplate();
        }

        public object GetThumbToolTip()
        {
            return _track?.Thumb.ToolTip;
        }

        public void SetThumbToolTip(object value)
        {
            if (_track != null) _track.Thumb.ToolTip = value;
        }

        #endregion
    }

    internal class IconLabel : UserControl
    {
        #region Controls 

        private readonly Image mImage;
        private readonly TextBlock mTextBlock;

        protected Grid contentGrid;
        protected Border contentBorder;

        #endregion

        /// <summary>
        /// Icon goes in column 0 and text in column 1, both in the grid's single implicit row.
        /// </summary>
        public IconLabel()
        {
            contentBorder = new Border();

            contentGrid = new Grid();
            WpfUtil.AddGridColumns(contentGrid,
                GridLength.Auto,
                new GridLength(1, GridUnitType.Star));

            mTextBlock = ControlFactory.CreateTextBlock(string.Empty, new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true, false, null);
            mTextBlock.MaxHeight = 200;

            mImage = ControlFactory.CreateImage(null, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);

            WpfUtil.AddToGrid(mImage, contentGrid, 0, 0, 1, 1);
            WpfUtil.AddToGrid(mTextBlock, contentGrid, 1, 0, 1, 1);

            contentBorder.Child = contentGrid;

            Content = contentBorder;
        }

        #region Properties

        public virtual string Text
        {
            get => mTextBlock.Text;
            set => mTextBlock.Text = value;
        }

        public InlineCollection GetInlines()
        {
            return mTextBlock.Inlines;
        }

        public ImageSource Image
        {
            get => mImage.Source;
            set => mImage.Source = value;
        }

        public double IconWidth
        {
            get => mImage.Width;
            set => mImage.Width = value;
        }

        public double IconHeight
        {
            get => mImage.Height;
            set => mImage.Height = value;
        }

        public HorizontalAlignment GridHorizontalAlignment
        {
            get =>  contentGrid.HorizontalAlignment;
            set => contentGrid.HorizontalAlignment = value;
        }

        #endregion 

        #region Helpers

        /// <summary>
        /// Adds two auto rows so the icon and text stay in row 0 while the button goes in row 1,
        /// starting at column 0 and spanning both columns; the button is 24 high with a margin of
        /// 5.
        /// </summary>
        public Button AddButtonRow(string command, double size, HorizontalAlignment horizontalAlignment, RoutedEventHandler OnClick)
        {
            WpfUtil.AddGridRows(contentGrid,
               GridLength.Auto,
               GridLength.Auto);
            
            var button = ControlFactory.CreateButton(command, size, 24, new Thickness(5), null, horizontalAlignment, VerticalAlignment.Center, OnClick);

            WpfUtil.AddToGrid(button, contentGrid, 0, 1, 2, 1);

            return button;
        }

        /// <summary>
        /// Appends a third auto-width column and puts a right-aligned, 24-high button in column 2.
        /// </summary>
        public Button AddButtonColumn(string command, double size, RoutedEventHandler OnClick)
        {
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var button = ControlFactory.CreateButton(command, size, 24, new Thickness(5), null, HorizontalAlignment.Right, VerticalAlignment.Center, OnClick);

            WpfUtil.AddToGrid(button, contentGrid, 2, 0, 1, 1);

            return button;
        }

        /// <summary>
        /// Like AddButtonColumn but with an image button, passing the two given dimensions, a 16 by
        /// 16 image size, a margin of 5 and the optional image padding.
        /// </summary>
        public ImageButton AddImageButtonColumn(ImageSource image, string desc, double dimensions, double dimensions2, Thickness? imagePadding, RoutedEventHandler OnClick)
        {
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var imgButton = ControlFactory.CreateImageButton(image, desc, dimensions, dimensions2, 16, 16, new Thickness(5), imagePadding, HorizontalAlignment.Right, VerticalAlignment.Center, null, null, OnClick);
            
            WpfUtil.AddToGrid(imgButton, contentGrid, 2, 0, 1, 1);

            return imgButton;
        } 

        /// <summary>
        /// The click handler reads Text when clicked, so it copies the label's current text rather
        /// than the text present when the button was added.
        /// </summary>
        public void AddCopyButton()
        {
            AddImageButtonColumn(ImageDictionary.Copy, StringsUI.CopyToClipboard, 24, 24, new Thickness(0), (_, __) =>
            {
                ClipboardExportHelper.CopyToClipboard(Text);
            });
        }

        #endregion

        /// <summary>
        /// False for both null and empty text.
        /// </summary>
        public bool HasText()
        {
            return !string.IsNullOrEmpty(Text);
        }
    }
}
