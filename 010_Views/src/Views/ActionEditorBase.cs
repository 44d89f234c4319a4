using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Views {
/// <summary>
/// Common user control for viewing and/or editing non-modal properties of an action. The actual property editor is provided by the specific subclasses.
/// </summary>
internal abstract class ActionEditorBase : UserControl, IDisposable {
protected ActionEditorBase() {
}

private ActionContainer container;
public virtual ActionContainer Container
{
    get { return container; }
    set { container = value; }
}

private ActionBase action;
public virtual ActionBase Action
{
    get { return action; }
    set { action = value; }
}

private AppControlWatcher eventMapper;
private EventHandler propertyChanged;

/// <summary>
/// Returns the (first) input dataset associated with the action.
/// </summary>
protected MetaDataset GetFirstInput() {
return Action?.FirstInput;
}

protected bool isRefreshing = false;
/// <summary>
/// Reloads the properties into the UI while change notifications are suspended.
/// </summary>
public void RefreshProperties() {
// This flag also makes CollectPropertyChanges ignore calls made during the refresh. It is not
// reset if ShowPropertiesOverride throws.
isRefreshing = true;
UnsubscribePropertyChanged();
ShowPropertiesOverride();
SubscribePropertyChanged();
isRefreshing = false;
}

/// <summary>
/// Collects the changes made by the user, unless the properties are being refreshed.
/// </summary>
public void CollectPropertyChanges(NamedItemCollection changes) {
if (isRefreshing) {
    return;
}
// The collection is tagged with the action so consumers know which action the changes belong to.
changes.Tag = Action;
GetPropertyChangesOverride(changes);
// The editors that record into a PropertyChangeList hand their changes on in the same collection.
var list = new PropertyChangeList(Action);
GetPropertyChangesOverride(list);
foreach (ChangeItem item in list) {
    changes.AddItem(item.Target, item.PropertyName, item.OldValue, item.NewValue);
}
}

/// <summary>
/// Populates the UI with property defaults - i.e. configures the initial side to reflect the properties defined by the Action instance.
/// </summary>
public virtual void ShowPropertiesOverride() {
}

public virtual void BeforeShowProperties() {
}

public virtual void AfterShowProperties() {
}

public virtual void Apply() {
}

/// <summary>
/// Gets the changes applied by the user using the property editor.
/// </summary>
public virtual void GetPropertyChangesOverride(NamedItemCollection changes) {
}

/// <summary>
/// Gets the changes applied by the user, recorded into a PropertyChangeList.
/// </summary>
public virtual void GetPropertyChangesOverride(PropertyChangeList changes) {
}

/// <summary>
/// Checks, before the changes are applied, that everything in the editor is okay.
/// </summary>
public virtual bool Validate() {
return true;
}

/// <summary>
/// Checks the input and output paths that are only valid in a data connector if they are relative.
/// </summary>
public virtual bool ValidateRelativePath() {
return true;
}

/// <summary>
/// Whether the editor shows the "Use Data Connectors" choice.
/// </summary>
public virtual bool UsesDataConnectors {
    get { return false; }
}

public virtual void Revert() {
}

public virtual void BeforeApply() {
}

/// <summary>
/// Sets initial Focus to the UI property that will be shown when the action is selected.
/// </summary>
public virtual void SetInitialFocus() {
}

/// <summary>
/// Only the control watchers are detached; propertyChanged subscribers are kept.
/// </summary>
public virtual void Dispose() {
    UnsubscribePropertyChanged();
}

/// <summary>
/// If true, another button will be shown next to the Apply button that triggers ShowExtender.
/// </summary>
public virtual bool HasExtender {
    get { return false; }
}

/// <summary>
/// Shows an extended dialog or property tab.
/// </summary>
public virtual void ShowExtender(bool extend) {
}

public virtual string ShowExtenderText {
    get { return Localize(ResourceStrings.ResolveString(548614035)); }
}

public virtual string HideExtenderText {
    get { return Localize(ResourceStrings.ResolveString(548614024)); }
}

/// <summary>
/// Returns the width of the extender button. May be overriden to return different width depending on what the button text is set to.
/// </summary>
public virtual int ExtenderButtonWidth {
    get { return (int)Localizer.LocalizeDouble(ResourceStrings.ResolveString(548614077), 100); }
}

/// <summary>
/// Subscribes on change events from all Controls in the user interface, so that the action container is notified whenever the user changes a property etc.
/// </summary>
protected virtual void SubscribePropertyChanged() {
// Only a Panel content is watched. Any other content type means no change notifications are
// raised.
if (Content is Panel panel) {
    // Each subscribe creates a new watcher. The previous one is only detached, not kept.
    eventMapper = new AppControlWatcher(panel.Children, RaisePropertyChanged, Array.Empty<string>());
    eventMapper.Attach();
}
}

/// <summary>
/// Unsubscribes all control changed event handlers.
/// </summary>
protected virtual void UnsubscribePropertyChanged() {
eventMapper?.Detach();
}

/// <summary>
/// Caption shown for the action.
/// </summary>
public virtual string Title {
    // These members read Action directly and throw if no action has been assigned yet.
    get { return ContractsUtil.GetDisplayName(Action.GetType()); }
}

public virtual System.Windows.Media.ImageSource Image {
    get { return ActionRegistry.GetActionImageByType(Action.GetType()); }
}

public virtual string MiniHelp {
    get { return ActionRegistry.GetActionMiniHelp(Action); }
}

public virtual string HelpTopic {
    get { return ActionRegistry.GetActionCategory(Action); }
}

public Project GetProject() {
return Container.GetProject();
}

public Module GetModule() {
return Container.GetModule();
}

/// <summary>
/// Convenience function - invokes Localize with 'this' as the owning object for localization
/// </summary>
protected string Localize(string path) {
return Localizer.Localize(this, path);
}

/// <summary>
/// Returns the known column names of Action.FirstInput
/// </summary>
protected IEnumerable<string> GetKnownColumns(string filterType) {
return MetaDataset.GetKnownColumnNames(Action.FirstInput, filterType);
}

protected void BindItemsControl(ItemsControl owner, object value, string chosenItem) {
WpfHelpers.BindItemsControl(owner, value, chosenItem);
}

protected void BindItemsControl(ItemsControl owner, int value, string chosenItem) {
WpfHelpers.BindItemsControl(owner, value, chosenItem);
}

/// <summary>
/// Subscribe/unsubscribe of PropertyChanged event
/// </summary>
public void AddPropertyChangedHandler(EventHandler value) {
var oldEvent = propertyChanged;
EventHandler newEvent;
// Lock-free add: the retry loop runs again if another thread replaced the delegate between the
// read and the CompareExchange.
do {
newEvent = oldEvent;
var eventHandler = (EventHandler)System.Delegate.Combine(newEvent, value);
oldEvent = System.Threading.Interlocked.CompareExchange(ref propertyChanged, eventHandler, newEvent);
} while (oldEvent != newEvent);
}

public void RemovePropertyChangedHandler(EventHandler value) {
var oldEvent = propertyChanged;
EventHandler newEvent;
do {
newEvent = oldEvent;
var eventHandler = (EventHandler)System.Delegate.Remove(newEvent, value);
oldEvent = System.Threading.Interlocked.CompareExchange(ref propertyChanged, eventHandler, newEvent);
} while (oldEvent != newEvent);
}

/// <summary>
/// Called when e.g. a combobox value changed
/// </summary>
protected virtual void RaisePropertyChanged(EventArgs e) {
propertyChanged?.Invoke(this, e);
}
}
}
