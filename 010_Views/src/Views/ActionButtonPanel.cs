/*
 * Shows action items as a vertical stack of badges, each carrying its item in its Tag. Clicking
 * one collapses the actions pane, builds a new instance of the item's action type and adds it to
 * the workflow view at the snapped drop position.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using System.Windows.Controls;

using Morph.CSContracts.Transformations;

namespace Views {
internal sealed class ActionButtonPanel:
StackPanel {
bool populated = false;

public ActionButtonPanel() {
this.Orientation = Orientation.Vertical;
}

public bool
IsPopulated() {
return this.populated;
}

void
SetPopulated(bool e) {
this.populated = e;
}

public void
SetActions(List<ActionItem> thms) {
this.Children.Clear();

foreach (var thm in thms) {
var btn = new StatusBadge();

btn.Subtitle = thm.GetDescription();
btn.Title = thm.DisplayName;
btn.Image = thm.Image;
btn.Tag = thm;

btn.Margin = new Thickness(0, 5, 0, 0);
btn.Padding = new Thickness(3);

btn.Click += this.OnActionButtonClick;

this.Children.Add(btn);
}
this.SetPopulated(true);
}

void OnActionButtonClick(object e, RoutedEventArgs v) {
AppServices.GetActionsPane(). Collapse(true);

// The Tag set in SetActions supplies the type; the cast throws unless it derives from ActionBase.
var tf = (ActionBase) Activator.CreateInstance(((ActionItem)((Button)e).Tag).GetActionType());

var rp = AppServices.GetWorkflowView().
GetDropPosition();

AppServices.GetWorkflowView().
AddAction(tf, ActionStyles.SnapPosition(rp, null), null, true, false, true);
}
}}
