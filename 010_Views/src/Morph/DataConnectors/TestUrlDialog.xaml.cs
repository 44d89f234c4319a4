namespace Morph.DataConnectors
{
   using System;
   using System.Windows;

   using Morph.CSContracts.Util;
   using Morph.Wpf.Common.Utils;

   /// <summary>
   /// Interaction logic for TestUrlDialog.xaml
   /// </summary>
   internal partial class TestUrlDialog
   {
      /// <summary>
      /// Initializes a new instance of the TestUrlDialog class.
      /// </summary>
      public TestUrlDialog()
      {
         this.InitializeComponent();
      }

      /// <summary>
      /// Raises the <see cref="E:System.Windows.Window.Initialized" /> event.
      /// </summary>
      /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
      protected override void OnInitialized(EventArgs e)
      {
         base.OnInitialized(e);
         // Width follows the content on first show while the grip still allows resizing; the
         // column widths are then recomputed on every size change.
         this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
         this.SizeToContent = System.Windows.SizeToContent.Width;
      }

      private void window_Loaded(object sender, RoutedEventArgs e)
      {
         this.ApplyStyles<System.Windows.Controls.Button>(ResourceStrings.ResolveString(548643164), Array.Empty<string>());
      }

      private void window_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         // Subtracts both side borders to get the usable client width.
         var dlgWidth = e.NewSize.Width - SystemParameters.ResizeFrameVerticalBorderWidth * 2;

         // Adjust the column widths so a long baseurl shows up properly
         var baseUrlWidth = Morph.CSContracts.Util.WpfUtil.FormatText(this.tbBaseUrl.Text, this.tbBaseUrl.FontFamily.ToString(), this.tbBaseUrl.FontSize, false, this.tbBaseUrl.Foreground).Width
                          + this.tbBaseUrl.Margin.Left + this.tbBaseUrl.Margin.Right;

         // The base url column is kept between 10 and half the dialog, so a very long url is cut
         // by the ellipsis block instead of squeezing the segment box. Example: a 600 wide dialog
         // caps it at 300.
         NumberUtil.MakeBetween(ref baseUrlWidth, 10, dlgWidth / 2);
         this.colBaseUrl.Width = new GridLength(baseUrlWidth);

         var colTestUrlSegmentWidth = dlgWidth - baseUrlWidth;

         // The extra 10 keeps the segment box inside the window edge; with a 600 wide client and a
         // 300 base url the box gets 290.
         this.colTestUrlSegment.Width = new GridLength(colTestUrlSegmentWidth - 10);
      }

      private void btnTest_Click(object sender, RoutedEventArgs e)
      {
         this.DialogResult = true;
      }

      /// <summary>
      /// Gets/sets the TestUrlSegment to show on screen
      /// </summary>
      public string TestUrlSegment
      {
         get { return this.txtTestUrlSegment.Text.Trim(); }
         set { this.txtTestUrlSegment.Text = value; }
      }
      
      /// <summary>
      /// Gets/sets the BaseUrl to show on screen
      /// </summary>
      public string BaseUrl
      {
         get { return this.tbBaseUrl.Text; }
         // A trailing slash is added when missing so the base and segment read as one address,
         // e.g. "api" shows as "api/".
         set { this.tbBaseUrl.Text = value.AppendIfNotEndsWith("/", false); }
      }

      /// <summary>
      /// Shows the TestUrlDialog as a modal with the content passed, returns 
      /// true if OK is pressed
      /// </summary>
      /// <param name="baseUrl">The base url to show on screen</param>
      /// <param name="testUrlSegment">The test url segment to return if OK is clicked. Also this segment is shown initially</param>
      /// <param name="owner">The owner. May be null</param>
      /// <returns>Returns true if OK is clicked</returns>
      public static bool ShowDialog(string baseUrl, ref string testUrlSegment, Window owner = null)
      {
         var win = new TestUrlDialog() { BaseUrl = baseUrl, TestUrlSegment = testUrlSegment, Owner = owner };
         // Value is safe to read because a modal ShowDialog always returns true or false after
         // closing.
         var result = win.ShowDialog().Value;
         // The caller's segment is only replaced when the test is confirmed; cancel leaves it
         // unchanged.
         if (result) { testUrlSegment = win.TestUrlSegment; }
         return result;
      }
   }
}
