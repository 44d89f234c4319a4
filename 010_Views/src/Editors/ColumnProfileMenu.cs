/*
 * Builds a context menu of ten items in two groups split by a separator: five view items and five
 * include-rows items, one each for numeric, integer, non-integer, date and date-time.
 * BuildMenuItems creates the items and stores them in fields. ApplyProfile reads those fields, so
 * it depends on BuildMenuItems having run first. ApplyProfile writes each ColumnProfile count into
 * the matching item headers and shows or hides the non-numeric item pairs by their counts. The two
 * numeric items open the column filter dialog. The other items show a message built from a format
 * string and ColumnName.
 */
namespace Editors
{
using Morph.CSContracts.Util;
using System.Windows.Controls;

internal sealed class ColumnProfileMenu : ColumnProfileMenuBase {
    
    /// <summary>
    /// First group of item fields (view items); each header carries the count of its value type
    /// once a profile is applied.
    /// </summary>
    private System.Windows.Controls.MenuItem ofrhViewFormatTypeNumeric;
    
    private System.Windows.Controls.MenuItem ofrhViewFormatTypeNumericInteger;
    
    private System.Windows.Controls.MenuItem ofrhViewFormatTypeNumericNonInteger;
    
    private System.Windows.Controls.MenuItem ofrhViewFormatTypeDate;
    
    private System.Windows.Controls.MenuItem ofrhViewFormatTypeDateTime;
    
    /// <summary>
    /// Second group of item fields (include-rows items); each one pairs with the view item of the
    /// same type, shares its count and is shown or hidden with it.
    /// </summary>
    private System.Windows.Controls.MenuItem ofrhFormatIncludeRowsIfColumnFormattedNumeric;
    
    private System.Windows.Controls.MenuItem ofrhFormatIncludeRowsIfColumnFormattedNumericInteger;
    
    private System.Windows.Controls.MenuItem ofrhFormatIncludeRowsIfColumnFormattedNumericNonInteger;
    
    private System.Windows.Controls.MenuItem ofrhFormatIncludeRowsIfColumnFormattedDate;
    
    private System.Windows.Controls.MenuItem ofrhFormatIncludeRowsIfColumnFormattedDateTime;
    
    public ColumnProfileMenu() {
      // In design mode the constructor returns before any string lookups or brush setup.
      if (Morph.CSContracts.Util.WpfUtil.IsDesignMode()) {
        return;
      }
      SetBeforeProfile(StringTable.Get(1647240246));
      SetAfterProfile(StringTable.Get(1647240268));
      // The header brush comes from the same number brush that ColumnProfileView exposes.
      SetHeaderBrush(ColumnProfileView.GetNumberBrush());
    }
    
    protected override void ApplyProfile(Morph.FSContracts.ColumnProfile profile) {
      SetNumericCount(profile.NumCount);
      // Headers are rebuilt from the same strings used when the items were created, plus the
      // current count, so each call replaces the previous profile's numbers.
      ofrhViewFormatTypeNumeric.Header = BuildHeader(StringTable.Get(1647240273), profile.NumCount);
      ofrhViewFormatTypeNumericInteger.Header = BuildHeader(StringTable.Get(1647240304), profile.IntegerCount);
      ofrhViewFormatTypeNumericNonInteger.Header = BuildHeader(StringTable.Get(1647240342), profile.NonIntegerCount);
      ofrhViewFormatTypeDate.Header = BuildHeader(StringTable.Get(1647240392), profile.DateCount);
      ofrhViewFormatTypeDateTime.Header = BuildHeader(StringTable.Get(1647240416), profile.DateTimeCount);
      ofrhFormatIncludeRowsIfColumnFormattedNumeric.Header = BuildHeader(StringTable.Get(1647240467), profile.NumCount);
      ofrhFormatIncludeRowsIfColumnFormattedNumericInteger.Header = BuildHeader(StringTable.Get(1647240496), profile.IntegerCount);
      ofrhFormatIncludeRowsIfColumnFormattedNumericNonInteger.Header = BuildHeader(StringTable.Get(1647240532), profile.NonIntegerCount);
      ofrhFormatIncludeRowsIfColumnFormattedDate.Header = BuildHeader(StringTable.Get(1647240588), profile.DateCount);
      ofrhFormatIncludeRowsIfColumnFormattedDateTime.Header = BuildHeader(StringTable.Get(1647240634), profile.DateTimeCount);
      // Each call toggles a view item and its include item together. For example, IntegerCount 0
      // hides both integer items and IntegerCount 5 shows both; the two numeric items are never
      // hidden here.
      WpfUtil.SetVisibility((profile.IntegerCount > 0), ofrhViewFormatTypeNumericInteger, ofrhFormatIncludeRowsIfColumnFormattedNumericInteger);
      WpfUtil.SetVisibility((profile.NonIntegerCount > 0), ofrhViewFormatTypeNumericNonInteger, ofrhFormatIncludeRowsIfColumnFormattedNumericNonInteger);
      WpfUtil.SetVisibility((profile.DateCount > 0), ofrhViewFormatTypeDate, ofrhFormatIncludeRowsIfColumnFormattedDate);
      WpfUtil.SetVisibility((profile.DateTimeCount > 0), ofrhViewFormatTypeDateTime, ofrhFormatIncludeRowsIfColumnFormattedDateTime);
    }
    
    protected override void BuildMenuItems(System.Windows.Controls.ContextMenu menu) {
      // Handlers are passed in at creation; the two trailing null arguments are the same for every
      // item.
      ofrhViewFormatTypeNumeric = ControlFactory.CreateMenuItem(StringTable.Get(1647240273), new System.Windows.RoutedEventHandler(OnViewNumericClick), null, null);
      ofrhViewFormatTypeNumericInteger = ControlFactory.CreateMenuItem(StringTable.Get(1647240304), new System.Windows.RoutedEventHandler(OnViewIntegerClick), null, null);
      ofrhViewFormatTypeNumericNonInteger = ControlFactory.CreateMenuItem(StringTable.Get(1647240342), new System.Windows.RoutedEventHandler(OnViewNonIntegerClick), null, null);
      ofrhViewFormatTypeDate = ControlFactory.CreateMenuItem(StringTable.Get(1647240392), new System.Windows.RoutedEventHandler(OnViewDateClick), null, null);
      ofrhViewFormatTypeDateTime = ControlFactory.CreateMenuItem(StringTable.Get(1647240416), new System.Windows.RoutedEventHandler(OnViewDateTimeClick), null, null);
      ofrhFormatIncludeRowsIfColumnFormattedNumeric = ControlFactory.CreateMenuItem(StringTable.Get(1647240467), new System.Windows.RoutedEventHandler(OnIncludeNumericClick), null, null);
      ofrhFormatIncludeRowsIfColumnFormattedNumericInteger = ControlFactory.CreateMenuItem(StringTable.Get(1647240496), new System.Windows.RoutedEventHandler(OnIncludeIntegerClick), null, null);
      ofrhFormatIncludeRowsIfColumnFormattedNumericNonInteger = ControlFactory.CreateMenuItem(StringTable.Get(1647240532), new System.Windows.RoutedEventHandler(OnIncludeNonIntegerClick), null, null);
      ofrhFormatIncludeRowsIfColumnFormattedDate = ControlFactory.CreateMenuItem(StringTable.Get(1647240588), new System.Windows.RoutedEventHandler(OnIncludeDateClick), null, null);
      ofrhFormatIncludeRowsIfColumnFormattedDateTime = ControlFactory.CreateMenuItem(StringTable.Get(1647240634), new System.Windows.RoutedEventHandler(OnIncludeDateTimeClick), null, null);
      // The order of the additions sets the on-screen order: view items first, then the separator,
      // then the include-rows items.
      menu.Items.Add(ofrhViewFormatTypeNumeric);
      menu.Items.Add(ofrhViewFormatTypeNumericInteger);
      menu.Items.Add(ofrhViewFormatTypeNumericNonInteger);
      menu.Items.Add(ofrhViewFormatTypeDate);
      menu.Items.Add(ofrhViewFormatTypeDateTime);
      menu.Items.Add(new System.Windows.Controls.Separator());
      menu.Items.Add(ofrhFormatIncludeRowsIfColumnFormattedNumeric);
      menu.Items.Add(ofrhFormatIncludeRowsIfColumnFormattedNumericInteger);
      menu.Items.Add(ofrhFormatIncludeRowsIfColumnFormattedNumericNonInteger);
      menu.Items.Add(ofrhFormatIncludeRowsIfColumnFormattedDate);
      menu.Items.Add(ofrhFormatIncludeRowsIfColumnFormattedDateTime);
    }
    
    private void OnViewNumericClick(object s, System.Windows.RoutedEventArgs e) {
      // Only the last flag differs from OnIncludeNumericClick: false here, true there.
      Dialogs.ShowColumnFilter(ColumnName, false, true, false, false, false, false);
    }
    
    private void OnViewIntegerClick(object s, System.Windows.RoutedEventArgs e) {
      // ColumnName is substituted into a type-specific format string, one per value type.
      Dialogs.ShowMessage(string.Format(StringTable.Get(1647299162), ColumnName));
    }
    
    private void OnViewNonIntegerClick(object s, System.Windows.RoutedEventArgs e) {
      Dialogs.ShowMessage(string.Format(StringTable.Get(1647299206), ColumnName));
    }
    
    private void OnViewDateClick(object s, System.Windows.RoutedEventArgs e) {
      Dialogs.ShowMessage(string.Format(StringTable.Get(1647299344), ColumnName));
    }
    
    private void OnViewDateTimeClick(object s, System.Windows.RoutedEventArgs e) {
      Dialogs.ShowMessage(string.Format(StringTable.Get(1647299459), ColumnName));
    }
    
    private void OnIncludeNumericClick(object s, System.Windows.RoutedEventArgs e) {
      // Same filter dialog call as the view-numeric item, but with the final flag set to true.
      Dialogs.ShowColumnFilter(ColumnName, false, true, false, false, false, true);
    }
    
    private void OnIncludeIntegerClick(object s, System.Windows.RoutedEventArgs e) {
      // Each include-rows message is the view message for the same type, prefixed with one shared
      // string.
      Dialogs.ShowMessage(StringTable.Get(1647240683) + string.Format(StringTable.Get(1647299162), ColumnName));
    }
    
    private void OnIncludeNonIntegerClick(object s, System.Windows.RoutedEventArgs e) {
      Dialogs.ShowMessage(StringTable.Get(1647240683) + string.Format(StringTable.Get(1647299206), ColumnName));
    }
    
    private void OnIncludeDateClick(object s, System.Windows.RoutedEventArgs e) {
      Dialogs.ShowMessage(StringTable.Get(1647240683) + string.Format(StringTable.Get(1647299344), ColumnName));
    }
    
    private void OnIncludeDateTimeClick(object s, System.Windows.RoutedEventArgs e) {
      Dialogs.ShowMessage(StringTable.Get(1647240683) + string.Format(StringTable.Get(1647299459), ColumnName));
    }
  }
}
