/*
 * Shows one image layout object's picture and render mode, and lets the user replace the picture
 * from a file, clear it, or pick another render mode. ShowPropertiesOverride copies the model into
 * the controls and decides which controls are enabled and visible. The browse, clear and
 * render-mode handlers write through SetProperty and then redisplay. After a new or cleared
 * picture, the host is also told of the change. On each resize, the displayed picture is capped at
 * the size of the decoded bitmap.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Mappers;
using Morph.Wpf.Common.Utils;
using ReportImage = Morph.CSContracts.Reporting.ReportImage;

namespace Morph.PdfReporting
{
    /// <summary>
    /// This control displays the properties of a ReportImage.
    /// </summary>
    ///
    internal partial class ReportImagePropertiesControl : ReportObjectEditor
    {
        #region Fields

        /// <summary>
        /// The image object being edited; every handler reads or writes it, and ReportObject hands
        /// it to the base editor.
        /// </summary>
        private readonly ReportImage _reportImage;

        /// <summary>
        /// The file types the browse button offers (the images the report designer's image editors open).
        /// </summary>
        private const string ImageFileFilter = "All images|*.bmp;*.jpg;*.png;*.gif";

        #endregion

        #region Constructor

        public ReportImagePropertiesControl(ReportImage reportImage)
        {
            InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            ctlRenderMode.SetEnumOptionsExcept<ReportImageRenderMode>(null);
            _reportImage = reportImage;
            // The size cap depends on layout, so it is reapplied each time the control is resized.
            SizeChanged += control_SizeChanged;
        }

        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // With no image data nothing is displayed, so there is nothing to cap.
            if (_reportImage.ImageData == null)
            {
                return;
            }

            // Don't show the image larger than its actual size
            var bitmapImage = ReportImageMapper.ToBitmapImage(_reportImage);
            // Each dimension only ever shrinks. Example: with a 200-wide bitmap laid out 350 wide,
            // Width is set to 200; one laid out 150 wide is left as it is.
            if (imgImage.ActualWidth > bitmapImage.Width)
            {
                imgImage.Width = bitmapImage.Width;
            }
            if (imgImage.ActualHeight > bitmapImage.Height)
            {
                imgImage.Height = bitmapImage.Height;
            }
        }

        #endregion

        #region ReportObjectEditor abstract overrides

        public override string Title
        {
            get { return "Image Properties"; }
        }

        public override string MiniHelp
        {
            get
            {
                return "The properties of the image layout object " +
                       "are displayed here.";
            }
        }

        public override ReportObject ReportObject
        {
            get { return _reportImage; }
        }

        public override void ShowPropertiesOverride()
        {
            imgImage.Source = ReportImageMapper.ToBitmapImage(_reportImage);
            // Setting the index may raise ctlRenderMode_SelectionChanged, but the value then
            // equals the model's, so the load is not recorded as an edit.
            RenderMode = _reportImage.RenderMode;
            // Runs after the model is displayed, so the controls' state matches the image data
            // just shown.
            SetAvailabilityOfControls();
        }

        #endregion

        #region Private methods

        private void SetAvailabilityOfControls()
        {
            // The image border and the no-image text depend on the same test, so exactly one of
            // them is visible.
            btnClear.IsEnabled = _reportImage.ImageData != null;
            WpfUtil.SetVisibility(_reportImage.ImageData != null, bdrImage);
            WpfUtil.SetVisibility(_reportImage.ImageData == null, tbNoImage);
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var imagePath = FileDialogService.ShowOpenFile(
                "Select Image File",
                null,
                ImageFileFilter,
                null,
                true,
                Window.GetWindow(this));
            // A null or empty path means the dialog was cancelled.
            if (string.IsNullOrEmpty(imagePath))
            {
                return;
            }

            try
            {
                // Only allow selection of image files up to 1MB.
                if (FileSystemUtil.SafeGetFileSize(imagePath) > 1048576L)
                {
                    MessageDialogs.ShowError(
                        "The image file is above the maximum " +
                        "size of 1MB.", this);
                    return;
                }

                // The file is decoded as a bitmap before being turned into bytes, so an unreadable
                // or non-image file throws into the catch below.
                var imageData = WpfUtil.BitmapToByteArray(
                    new BitmapImage(new System.Uri(imagePath)));

                // The current value is passed as the old value, alongside the new bytes.
                SetProperty<ReportImage, byte[]>(_ => _.ImageData, _reportImage.ImageData, imageData);

                ShowPropertiesOverride();
                // The display is refreshed from the model first; the host is then told that a
                // property changed.
                GetHost().HandlePropertyChanged();
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError("Unable to select the image file.  " + ex.Message, this);
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing an empty image does nothing, so the host is not told of a change that did
            // not happen.
            if (_reportImage.ImageData != null)
            {
                SetProperty<ReportImage, byte[]>(_ => _.ImageData, _reportImage.ImageData, null);

                ShowPropertiesOverride();
                GetHost().HandlePropertyChanged();
            }
        }

        #endregion

        #region Public properties and methods

        private void ctlRenderMode_SelectionChanged(object sender, StringEventArgs e)
        {
            // Only a real difference is written, which keeps ShowPropertiesOverride's own index
            // change from counting as an edit.
            if (RenderMode != _reportImage.RenderMode)
            {
                SetProperty<ReportImage, ReportImageRenderMode>(_ => _.RenderMode, _reportImage.RenderMode, RenderMode);
            }
        }

        public ReportImageRenderMode RenderMode
        {
            get { return (ReportImageRenderMode)ctlRenderMode.SelectedIndex; }
            set { ctlRenderMode.SelectedIndex = (int)value; }
        }

        #endregion
    }
}
