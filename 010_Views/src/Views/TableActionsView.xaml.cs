using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph;
using Morph.Catalog.FieldControls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;


#nullable disable
namespace Views
{
  /// <summary>Interaction logic for TableActionsView.xaml</summary>
  internal sealed partial class TableActionsView : UserControl
  {
    /// <summary>Holds the table for this view.</summary>
    public static readonly DependencyProperty TableProperty = DependencyProperty.Register(nameof (Table), typeof (Table), typeof (TableActionsView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public TableActionsView()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Shows the given state on the control associated with the given action.
    /// </summary>
    public void ApplyActionState(ActionBase action, ActionStatus msgType)
    {
      if (!this.IsLoaded || action == null)
        return;
      ActionIconView actionIconView = WpfUtil.FindItemControl<ActionIconView>(this.actionList, action, "Action", true);
      if (actionIconView == null)
        return;
      actionIconView.SetIconState(msgType);
    }

    /// <summary>
    /// Highlights the control associated with the given action.
    /// </summary>
    public void HighlightAction(ActionBase action)
    {
      if (!this.IsLoaded || action == null)
        return;
      ActionIconView actionIconView = WpfUtil.FindItemControl<ActionIconView>(this.actionList, action, "Action", true);
      if (actionIconView == null)
        return;
      actionIconView.SetHighlighted(true);
    }

    /// <summary>Gets or sets the table.</summary>
    public Table Table
    {
      get => (Table) this.GetValue(TableActionsView.TableProperty);
      set => this.SetValue(TableActionsView.TableProperty, value);
    }
  }
}
