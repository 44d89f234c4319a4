using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;
using Morph.CSContracts.Util.Contracts;
using Microsoft.Win32;
  
namespace Views {

  /// <summary>
  /// Editor for a report image.
  /// </summary>
  internal sealed partial class ReportImageEditor : EditorBase {

    /// <summary>
    /// The edited report object. Changes go through RecordForUndo, so this editor never assigns its
    /// properties directly.
    /// </summary>
    private ReportImage _image;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportImageEditor"/> class.
    /// </summary>
    /// <param name="image">The image.</param>
    public ReportImageEditor(ReportImage image) {
      InitializeComponent();
      _image = image;
      // Resizing only caps the preview at the bitmap's own size so that the window does not
      // enlarge it beyond that.
      this.SizeChanged += ReportImageWindow_SizeChanged;
    }

    /// <summary>
    /// Handles the SizeChanged event of the ReportImageEditor control. Will reduce the displayed
    /// size of the image to avoid stretching it. Whenever the win is resized
    /// it will use the real image dims as base.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">
    /// The
    /// <see cref="SizeChangedEventArgs" />
    /// instance containing the event data.
    /// </param>
    private void ReportImageWindow_SizeChanged(object sender, SizeChangedEventArgs e) {
      if (_image.Image != null) {
        // Compares the shown size with the bitmap's Width and Height. Once capped, an explicit
        // size stays set for later resizes.
        if (PreviewImage.ActualWidth > _image.Image.Width) {
          PreviewImage.Width = _image.Image.Width;
        }
        if (PreviewImage.ActualHeight > _image.Image.Height) {
          PreviewImage.Height = _image.Image.Height;
        }
      }
    }

    /// <summary>
    /// Gets the name of the edited object type.
    /// </summary>
    /// <returns>the name</returns>
    public override string GetTypeName() {
      return "Report image";
    }

    /// <summary>
    /// Gets the description of the edited object type.
    /// </summary>
    /// <returns></returns>
    public override string GetTypeTitle() {
      return "The report image can display an image inside the report.";
    }

    /// <summary>
    /// Gets the reporting object.
    /// </summary>
    /// <returns>the object</returns>
    public override ReportObject GetReportObject() {
      return _image;
    }

    /// <summary>
    /// Initializes the gui from the object.
    /// </summary>
    public override void RefreshView() {
      // Image field
      PreviewImage.Source = _image.Image;

      // Selecting the index can raise ValueChanged. That handler records undo only when the value
      // differs, so refreshing from the model adds no undo step.
      SetRenderMode(_image.RenderMode);

      // Enabled state of fields
      SetFieldsEnabledState();
    }

    /// <summary>
    /// Sets the state of the fields enabled
    /// </summary>
    private void SetFieldsEnabledState() {
      // Enable clear button
      BrowseButton.IsEnabled = (_image.Image != null);

      // Image border display, if not set
      WpfUtil.SetVisibility((_image.Image != null) ? true : false, ImageFrame);
      // Exactly one of the frame and the placeholder is visible, depending on whether an image is
      // set.
      WpfUtil.SetVisibility((_image.Image == null) ? true : false, PlaceholderText);
    }

    //~--- methods ------------------------------------------------------------

    /// <summary>
    /// Handles the Click event of the uiImageBrowse control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">
    /// The
    /// <see cref="RoutedEventArgs" />
    /// instance containing the event data.
    /// </param>
    private void uiImageBrowse_Click(object sender, RoutedEventArgs e) {
      String file = FileDialogs2.ShowOpenFileDialog("All images|*.bmp;*.jpg;*.png;*.gif", null, "Locate image", null, true, null);
      if (string.IsNullOrEmpty(file)) {
        return;
      }

      try {
        // Limit size to 1 MB
        if (FileSystemUtil.SafeGetFileSize(file) > (1024 * 1024)) {
          global::MessageService.ShowError("Sorry, images must be smaller than 1 MB.", null);
          return;
        }

        // Reload image
        System.Windows.Media.Imaging.BitmapImage newImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(file));
        // The new image reaches the model only through RecordForUndo, so RefreshView must come
        // afterwards to read the updated value.
        RecordForUndo("Image", _image.Image, newImage);
        RefreshView();
        GetReportObjectHolder().Render();
      }
      catch (Exception ex) {
        global::MessageService.ShowError("An error occurred during image loading.%br" + ex.Message, null);
      }
    }

    /// <summary>
    /// Handles the Click event of the uiClear control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">
    /// The
    /// <see cref="RoutedEventArgs" />
    /// instance containing the event data.
    /// </param>
    private void uiClear_Click(object sender, RoutedEventArgs e) {
      // Clearing with no image records nothing, so no empty undo step is added.
      if (_image.Image != null) {
        RecordForUndo("Image", _image.Image, null);
        RefreshView();
        GetReportObjectHolder().Render();
      }
    }

    /// <summary>
    /// Handles the ValueChanged event of the uiImageRenderMode control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">
    /// The
    /// <see cref="ValueChangedEventArgs" />
    /// instance containing the event data.
    /// </param>
    private void uiImageRenderMode_ValueChanged(object sender, ValueChangedEventArgs e) {
      if (GetRenderMode() != _image.RenderMode) {
        RecordForUndo("RenderMode", _image.RenderMode, GetRenderMode());
      }
    }

    //~--- get methods --------------------------------------------------------

    /// <summary>
    /// Gets the render mode of the image from the selector on the panel.
    /// </summary>
    /// <returns></returns>
    public ReportImageRenderMode GetRenderMode() {
      // The selector index is cast to the enum, so the list order must match
      // ReportImageRenderMode.
      return (ReportImageRenderMode)RenderModeSelector.SelectedIndex;
    }

    //~--- set methods --------------------------------------------------------

    /// <summary>
    /// Selects the given render mode on the panel.
    /// </summary>
    /// <param name="value">The value.</param>
    public void SetRenderMode(ReportImageRenderMode value) {
      RenderModeSelector.SelectedIndex = (int)value;
    }
  }
}
