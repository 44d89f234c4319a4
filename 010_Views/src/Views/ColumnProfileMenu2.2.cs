/*
 * Builds a context menu of number and date filters for one column profile and keeps its entries in
 * step with that profile's counts. BuildMenu creates ten items, five above a separator and five
 * below, and keeps them in fields. RefreshCounts later rewrites their headers and shows or hides
 * them from the counts of a ColumnProfile, so BuildMenu must run first. Clicking an item queues a
 * filter action for the current ColumnName, either a type filter or an expression filter.
 */
using System.Windows;
using System.Windows.Controls;

using Morph;
using Morph.FSContracts;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Morph.Workflow;
using Morph.Workflow.FilterProfileColumn;

namespace Views;

internal sealed class ColumnProfileMenu2 
  : ColumnProfileMenuBase
{  
  /// <summary>
  /// Each item is created once in BuildMenu and reused by RefreshCounts. The names ending in 2 are
  /// the matching entries of the group below the separator.
  /// </summary>
  private MenuItem numberItem;
  private MenuItem integerItem;
  private MenuItem nonIntegerItem;
  private MenuItem dateItem;
  private MenuItem dateTimeItem;
  private MenuItem numberItem2;
  private MenuItem integerItem2;
  private MenuItem nonIntegerItem2;
  private MenuItem dateItem2;
  private MenuItem dateTimeItem2;

  public ColumnProfileMenu2()
  {
    SetIconKey( LocalizedText.GetString(-1439048446) );
    SetCaptionKey( LocalizedText.GetString(-1439048440) );
    SetCountBrush( ColumnProfileControl.NumberCountBrush );
  }

  /// <summary>
  /// Fills in the headers from the profile counts and hides the sub-type entries that have nothing
  /// to filter. The number entries are never hidden here.
  /// </summary>
  protected override void RefreshCounts( ColumnProfile profile )
  {
    ShowColumnRarity( profile.NumCount );
      numberItem.Header = CreateLabelText( nameof(ColumnProfile.NumCount), profile.NumCount );
      integerItem.Header = CreateLabelText( nameof(ColumnProfile.IntegerCount), profile.IntegerCount );
      nonIntegerItem.Header = CreateLabelText( nameof(ColumnProfile.NonIntegerCount), profile.NonIntegerCount );
      dateItem.Header = CreateLabelText( nameof(ColumnProfile.DateCount), profile.DateCount );
      dateTimeItem.Header = CreateLabelText( nameof(ColumnProfile.DateTimeCount), profile.DateTimeCount );
    // The lower group shows the same counts as the upper group, but its labels come from localized
    // strings rather than from the property names.
    numberItem2.Header = CreateLabelText( LocalizedText.GetString(-1439110509), profile.NumCount );
      integerItem2.Header = CreateLabelText( LocalizedText.GetString(-1439110416), profile.IntegerCount );
      nonIntegerItem2.Header = CreateLabelText( LocalizedText.GetString(-1439110436), profile.NonIntegerCount );
      dateItem2.Header = CreateLabelText( LocalizedText.GetString(-1439110396), profile.DateCount );
      dateTimeItem2.Header = CreateLabelText( LocalizedText.GetString(-1439110294), profile.DateTimeCount );    
    // Each pair is shown only for a count above zero, and both groups move together. For example,
    // with IntegerCount 0 and NonIntegerCount 3, both integer items are hidden and both
    // non-integer items are shown.
    WpfUtil.SetVisibility( profile.IntegerCount > 0, integerItem, integerItem2 );
    WpfUtil.SetVisibility( profile.NonIntegerCount > 0, nonIntegerItem, nonIntegerItem2 );
    WpfUtil.SetVisibility( profile.DateCount > 0, dateItem, dateItem2 );
    WpfUtil.SetVisibility( profile.DateTimeCount > 0, dateTimeItem, dateTimeItem2 );
  }

  protected override void BuildMenu( ContextMenu menu )
  {
    // ColumnName is read inside each handler, so a click uses the column name current at that
    // moment, not the one at build time.
    numberItem = ControlFactory.CreateMenuItem( nameof(ColumnProfile.NumCount), ( object sender, RoutedEventArgs e ) =>
    {
      // These flags match the lower-group number item except for the last one, which is false here
      // and true there.
      ActionAccelerator.AddFilterByTypeAction( ColumnName, false, true, false, false, false, false );
    }, null, null, null );
    integerItem = ControlFactory.CreateMenuItem( nameof(ColumnProfile.IntegerCount), ( object sender, RoutedEventArgs e ) =>
    {
      // Keeps non-blank cells where TRYINT of the cell is at least 0. The non-integer item below
      // uses the same test with < 0.
      ActionAccelerator.AddExpressionFilterAction( string.Format("\"[{0}]\" != BLANK() AND TRYINT(\"[{0}]\") >= 0", ColumnName) );
    }, null, null, null );
    nonIntegerItem = ControlFactory.CreateMenuItem( nameof(ColumnProfile.NonIntegerCount), ( object sender, RoutedEventArgs e ) =>
    {
      ActionAccelerator.AddExpressionFilterAction( string.Format("\"[{0}]\" != BLANK() AND TRYINT(\"[{0}]\") < 0", ColumnName) );
    }, null, null, null );
    dateItem = ControlFactory.CreateMenuItem( nameof(ColumnProfile.DateCount), ( object sender, RoutedEventArgs e ) =>
    {
      // Bounds the parsed date from "01/01/0001" up to Today. The date-time item uses the same
      // shape with TRYPARSEDATETIME, built by concatenation instead of string.Format.
      ActionAccelerator.AddExpressionFilterAction( string.Format("TRYPARSEDATE(\"[{0}]\") >= \"01/01/0001\" AND TRYPARSEDATE(\"[{0}]\") <= Today", ColumnName) );
    }, null, null, null );
    dateTimeItem = ControlFactory.CreateMenuItem( nameof(ColumnProfile.DateTimeCount), ( object sender, RoutedEventArgs e ) =>
    {
      ActionAccelerator.AddExpressionFilterAction( "TRYPARSEDATETIME(\"[" + ColumnName + "]\") >= \"01/01/0001\" AND TRYPARSEDATETIME(\"[" + ColumnName + "]\") <= Today" );
    }, null, null, null );
    numberItem2 = ControlFactory.CreateMenuItem( LocalizedText.GetString(-1439110509), ( object sender, RoutedEventArgs e ) =>
    {
      ActionAccelerator.AddFilterByTypeAction( ColumnName, false, true, false, false, false, true );
    }, null, null, null );
    integerItem2 = ControlFactory.CreateMenuItem( LocalizedText.GetString(-1439110416), ( object sender, RoutedEventArgs e ) =>
    {
      // The lower group's expression filters put the same localized string in front of the upper
      // group's expressions.
      ActionAccelerator.AddExpressionFilterAction( LocalizedText.GetString(-1439110032) + string.Format("\"[{0}]\" != BLANK() AND TRYINT(\"[{0}]\") >= 0", ColumnName) );
    }, null, null, null );
    nonIntegerItem2 = ControlFactory.CreateMenuItem( LocalizedText.GetString(-1439110436), ( object sender, RoutedEventArgs e ) =>
    {
      ActionAccelerator.AddExpressionFilterAction( LocalizedText.GetString(-1439110032) + string.Format("\"[{0}]\" != BLANK() AND TRYINT(\"[{0}]\") < 0", ColumnName) );
    }, null, null, null );
    dateItem2 = ControlFactory.CreateMenuItem( LocalizedText.GetString(-1439110396), ( object sender, RoutedEventArgs e ) =>
    {
      ActionAccelerator.AddExpressionFilterAction( LocalizedText.GetString(-1439110032) + string.Format("TRYPARSEDATE(\"[{0}]\") >= \"01/01/0001\" AND TRYPARSEDATE(\"[{0}]\") <= Today", ColumnName) );
    }, null, null, null );
    dateTimeItem2 = ControlFactory.CreateMenuItem( LocalizedText.GetString(-1439110294), ( object sender, RoutedEventArgs e ) =>
    {
      ActionAccelerator.AddExpressionFilterAction( LocalizedText.GetString(-1439110032) + string.Format("TRYPARSEDATETIME(\"[{0}]\") >= \"01/01/0001\" AND TRYPARSEDATETIME(\"[{0}]\") <= Today", ColumnName) );
    }, null, null, null );
    // The order added here is the on-screen order: the five upper items, then the separator, then
    // the lower group in the same sequence.
    menu.Items.Add( numberItem );
    menu.Items.Add( integerItem );
    menu.Items.Add( nonIntegerItem );
    menu.Items.Add( dateItem );
    menu.Items.Add( dateTimeItem );
    menu.Items.Add( new Separator() );
    menu.Items.Add( numberItem2 );
    menu.Items.Add( integerItem2 );
    menu.Items.Add( nonIntegerItem2 );
    menu.Items.Add( dateItem2 );
    menu.Items.Add( dateTimeItem2 );
  }
}
