/*
 * Panel that edits chart-wide settings of the assigned ChartCore, which must be set before any
 * public method runs. ShowProperties copies the core's values into the controls,
 * HasPropertyChanges compares the controls against the core, and Apply writes them back. Between
 * those calls the controls alone hold the edited values.
 */
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Charting;

namespace Morph.Charting
{
   /// <summary>
   ///
   /// </summary>
   partial class ChartSettingsControl
   {
      public ChartSettingsControl()
      {
         InitializeComponent();

         // ChartStyle casts ctlStyle.SelectedIndex to the enum, so button order must follow
         // ChartStyle's numbering.
         this.ctlStyle.AddImageButton(ChartStyle.Vertical.ToString(), null, null, null, null, null, true, Orientation.Vertical, null);
         this.ctlStyle.AddImageButton(ChartStyle.Horizontal.ToString(), null, null, null, null, null, true, Orientation.Vertical, null);
      }

      public ChartCore ChartCore { get; set; }

      public void ShowProperties()
      {
         this.ChartStyle = ChartCore.Style;
         this.BarCompositionType = ChartCore.BarCompositionType;
         this.YAxisIncludes0 = ChartCore.YAxisIncludes0;
         this.AutoScroll = ChartCore.AutoScroll;
         this.MinPointDistance = ChartCore.MinPointDistance;

         // Sets the slider's enabled state from the AutoScroll value just loaded.
         SetAvailabilityOfControls();
      }

      public bool HasPropertyChanges()
      {
         return    this.ChartStyle != ChartCore.Style
                || this.BarCompositionType != ChartCore.BarCompositionType
                || this.YAxisIncludes0 != ChartCore.YAxisIncludes0
                || this.AutoScroll != ChartCore.AutoScroll
                || this.MinPointDistance != ChartCore.MinPointDistance;
      }

      public void Apply()
      {
         ChartCore.Style = this.ChartStyle;
         ChartCore.BarCompositionType = this.BarCompositionType;
         ChartCore.YAxisIncludes0 = this.YAxisIncludes0;
         ChartCore.AutoScroll = this.AutoScroll;
         ChartCore.MinPointDistance = this.MinPointDistance;
      }

      private void sldMinPointDistance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         this.tbMinPointDistance.Text = this.sldMinPointDistance.Value.ToString();
      }

      private void chkAutoScroll_CheckedUnchecked(object sender, RoutedEventArgs e)
      {
         SetAvailabilityOfControls();
      }

      private void SetAvailabilityOfControls()
      {
         // The slider can be edited only while auto-scroll is checked, but its value is still
         // loaded, compared and applied when it is disabled.
         this.sldMinPointDistance.IsEnabled = this.AutoScroll;
      }

      public ChartStyle ChartStyle { get { return (ChartStyle)this.ctlStyle.SelectedIndex; } set { this.ctlStyle.SelectedIndex = (int)value; } }

      public BarCompositionType BarCompositionType { get { return this.cboBarCompositionType.SelectedEnumValue<BarCompositionType>(); } set { this.cboBarCompositionType.Initialize(value, null); } }

      /// <summary>
      /// IsChecked.Value throws if a box is ever indeterminate, so these check boxes must stay
      /// two-state.
      /// </summary>
      private bool YAxisIncludes0 { get { return this.chkYAxisIncludes0.IsChecked.Value; } set { this.chkYAxisIncludes0.IsChecked = value; } }

      private bool AutoScroll { get { return this.chkAutoScroll.IsChecked.Value; } set { this.chkAutoScroll.IsChecked = value; } }

      /// <summary>
      /// The slider's double is truncated, so 12.7 reads as 12, and both HasPropertyChanges and
      /// Apply see that whole number.
      /// </summary>
      private int MinPointDistance { get { return (int)this.sldMinPointDistance.Value; } set { this.sldMinPointDistance.Value = value; } }
   }
}
