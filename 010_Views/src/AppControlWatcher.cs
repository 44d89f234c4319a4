/*
 * Subscribes one callback to the change events of every recognised control in a WPF element tree,
 * and later removes those subscriptions. Attach and Detach each hand the root collection to a
 * recursive walk. The walk keeps only FrameworkElements, skips any whose Name is listed as
 * ignored, and dispatches on the element's type. Editor controls get their change events wired to
 * small forwarding handlers, while containers such as panels, borders, tab controls and user
 * controls are descended into. Every forwarding handler drops its sender and arguments and calls
 * the stored callback with EventArgs.Empty. The two walks list the same cases in the same order,
 * so Detach reaches the controls Attach reached as long as the tree has not changed in between.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.Actions;
using Morph.Actions.AdvancedDataTypes;
using Morph.Commands;
using Morph.Controls;
using Morph.Controls.CellSelectors;
using Morph.Controls.NameSelector;
using Morph.CrossTables;
using Morph.CSContracts;
using Morph.DataConnectors;
using Morph.Parameters;
using Views;
using Editors;

/// <summary>
/// The collection given here is the root of the walk and is enumerated afresh on each Attach and
/// Detach, so its contents at those moments decide which controls are reached. The collection
/// itself must not be null, because the walk enumerates it behind the null-forgiving operator; null
/// or non-FrameworkElement items inside it are simply skipped. Each element's Name is compared with
/// ignoredControlNames, and a match skips that element together with everything beneath it.
/// </summary>
internal sealed class AppControlWatcher(IEnumerable? control, Action<EventArgs> changedEventHandler, params string[] ignoredControlNames)
{
    /// <summary>
    /// Wraps a single root in a one-item ArrayList so it can share the collection-based walk. A
    /// null control gives a list holding only null, which the OfType filter drops, so Attach and
    /// Detach then do nothing.
    /// </summary>
    public AppControlWatcher(object? control, Action<EventArgs> changedEventHandler, params string[] ignoredControlNames) : this(new ArrayList { control }, changedEventHandler, ignoredControlNames) {}

    /// <summary>
    /// Nothing records whether Attach has already run. Calls should alternate with Detach: a second
    /// Attach adds a second subscription to delegate-backed events, so the callback then fires
    /// twice per change until Detach has also run twice.
    /// </summary>
    public void Attach()
    {
        GrabControlSubscribe(control);
    }

    /// <summary>
    /// Removal works because a delegate made from the same method group on this same instance
    /// compares equal to the one added in Attach, so Detach must be called on the watcher that
    /// attached. Both walks look at the tree only as it is when they run. Children added after
    /// Attach were never subscribed, and children removed since then are not visited and keep their
    /// handlers.
    /// </summary>
    public void Detach()
    {
        GrabControlUnsubscribe(control);
    }

    /// <summary>
    /// The switch takes the first case whose type matches, so each element is handled at most once.
    /// A case listed below the case for its base type would never be reached, which is why ComboBox
    /// and TabControl stand above the general ItemsControl case. Elements that match no case are
    /// left alone, and so is the content of any container not listed.
    /// </summary>
    private void GrabControlSubscribe(IEnumerable? wpfControl)
    {
        // OfType both casts and filters, so nulls, UIElements that are not FrameworkElements, and
        // non-visual content such as a plain string are passed over without error.
        foreach (FrameworkElement element in wpfControl!.OfType<FrameworkElement>())
        {
            // The ignore check runs before the type dispatch, so naming a container here also
            // keeps every control inside it from being wired.
            if (ignoredControlNames.Contains(element.Name))
                continue;

            switch (element)
            {
                // Every tab's Content is walked whether or not that tab is selected, so edits on
                // hidden tabs also reach the callback.
                case TabControl tc:
                    // The foreach casts each item to TabItem, so the tab control's items must be
                    // TabItem objects for the walk to get through.
                    foreach (TabItem ti in tc.Items)
                    {
                        // Wrapping the content in a one-element array lets the same
                        // collection-based walk handle it; content that is not a FrameworkElement
                        // is then dropped by OfType.
                        GrabControlSubscribe(new[] {ti.Content});
                    }
                    break;
                case ParameterComboBox pcb:
                    pcb.SelectionChanged += ValueChanged;
                    break;
                // This binds to the SelectionChangedEventArgs overload of ValueChanged. Adding or
                // removing items without changing the selection reports nothing here, unlike the
                // ItemsControl case below.
                case ComboBox cb:
                    cb.SelectionChanged += ValueChanged;
                    break;
                case ExpressionTextBox etb:
                    etb.ExpressionChanged += ValueChanged;
                    break;
                case Views.NumericTextBox ntb:
                    ntb.TextChanged += TextValueChanged;
                    break;
                // TextChanged fires for every edit, including assignments to Text, so typing five
                // characters runs the callback five times.
                case TextBox textBox:
                    textBox.TextChanged += TextValueChanged;
                    break;
                case DatePicker datePicker:
                    datePicker.SelectedDateChanged += ValueChanged;
                    break;
                // PasswordBox does not derive from TextBox, so it needs its own case;
                // PasswordChanged binds to the RoutedEventArgs overload.
                case PasswordBox pb:
                    pb.PasswordChanged += ValueChanged;
                    break;
                // Both Checked and Unchecked are wired, so a toggle in either direction is
                // reported.
                case CheckBox cb:
                    cb.Checked += ValueChanged;
                    cb.Unchecked += ValueChanged;
                    break;
                // Checking one RadioButton in a group unchecks the previously checked one, so when
                // both are watched a single click reports twice, once from each button.
                case RadioButton rb:
                    rb.Checked += ValueChanged;
                    rb.Unchecked += ValueChanged;
                    break;
                // Slider.ValueChanged carries RoutedPropertyChangedEventArgs<double>, which is why
                // ValueChanged has an overload for that type. It fires for each intermediate value
                // while the thumb is dragged.
                case Slider slider:
                    slider.ValueChanged += ValueChanged;
                    break;
                // Both events carry StringEventArgs and go through StringValueChanged, which
                // discards the string.
                case CheckListControl clc:
                    clc.ItemActivated += StringValueChanged;
                    clc.ItemToggled += StringValueChanged;
                    break;
                case RadioButtonGroup rbg:
                    rbg.SelectionChanged += StringValueChanged;
                    break;
                // A paste into the selector is reported through SelectionPasted, which discards
                // the pasted list like every other argument.
                case NameSelector nameSelector:
                    nameSelector.SelectionChanged += ValueChanged;
                    nameSelector.SelectionPasted += SelectionPasted;
                    break;
                case CellsSelector cellsSelector:
                    cellsSelector.SelectionChanged += ValueChanged;
                    break;
                case AddReplaceColumnControl arcc:
                    arcc.SelectionChanged += ValueChanged;
                    arcc.ColumnNameChanged += StringValueChanged;
                    break;
                case TypifiedExpressionControl tec:
                    tec.ValueChanged += ValueChanged;
                    tec.TypeChanged += ValueChanged;
                    break;
                case TypifiedPathControlBase tpc:
                    tpc.ValueChanged += ValueChanged;
                    tpc.TypeChanged += ValueChanged;
                    break;
                case TypifiedDateEditor tde:
                    tde.ValueChanged += ValueChanged;
                    tde.TypeChanged += ValueChanged;
                    break;
                case TypifiedValueEditor tve:
                    tve.ValueChanged += ValueChanged;
                    tve.TypeChanged += ValueChanged;
                    break;
                // Both ValueChanged and Changed are wired, so an edit that raises both runs the
                // callback twice.
                case Views.ParameterEditor2 pe:
                    pe.ValueChanged += ValueChanged;
                    pe.Changed += ValueChanged;
                    break;
                case SelectionOptionControl soc:
                    soc.SelectionChanged += ValueChanged;
                    break;
                case ExportColumnsControl ecc:
                    ecc.DataChanged += ValueChanged;
                    break;
                case ExportPowerBiColumnsControl ecc:
                    ecc.DataChanged += ValueChanged;
                    break;
                case AdvancedColumnsControl acc:
                    acc.DataChanged += ValueChanged;
                    break;
                // Subscription goes through an Add method instead of an event, and the unsubscribe
                // walk must pass the same method group to the matching Remove method.
                case ColumnMappingControl cmpc:
                    cmpc.AddMappingChangedHandler(ValueChanged);
                    break;
                case CrossTableMetricsControl cmc:
                    cmc.PropertyChanged += ValueChanged;
                    cmc.CollectionChanged += ValueChanged;
                    break;
                // The discard pattern has already proved the type, so the explicit cast on the
                // next line cannot fail; the effect is the same as a typed pattern.
                case CrossTableRowsColumnsControl _:
                    CrossTableRowsColumnsControl ctrcc = (CrossTableRowsColumnsControl)element;
                    ctrcc.PropertyChanged += ValueChanged;
                    ctrcc.CollectionChanged += ValueChanged;
                    break;
                // Reached only by ItemsControls that no earlier case claimed. ItemCollection
                // implements INotifyCollectionChanged, so the cast holds. Adding, removing, moving
                // or replacing items, or a reset, reports a change, while selection changes and
                // edits inside an item do not. The items themselves are not walked.
                case ItemsControl _:
                    ItemsControl ic = (ItemsControl)element;
                    ((INotifyCollectionChanged)ic.Items).CollectionChanged += ValueCollectionChanged;
                    break;
                case CalendarDateRangeControl cdrc:
                    cdrc.PropertyChanged += ValueChanged;
                    break;
                case ColumnPositionRuleControl cprc:
                    cprc.PropertyChanged += ValueChanged;
                    break;
                case ToggleGroup tg:
                    tg.SelectionChanged += ValueChanged;
                    break;
                // No event of the panel itself is wired; its Content is walked instead.
                case DataPanelBase dpb:
                    GrabControlSubscribe(new[] {dpb.Content});
                    break;
                case MatchingColumnsControl mcc:
                    mcc.PropertyChanged += ValueChanged;
                    break;
                case MatchingDbColumnsControl mdbcc:
                    mdbcc.PropertyChanged += ValueChanged;
                    break;
                case CallParametersControl cpc:
                    cpc.PropertyChanged += ValueChanged;
                    break;
                case CatalogParametersControl cpc:
                    cpc.PropertyChanged += ValueChanged;
                    break;
                case TableauFlowParametersControl tcfpc:
                    tcfpc.PropertyChanged += ValueChanged;
                    break;
                case TableSourceSelector tss:
                    tss.ValueChanged += ValueChanged;
                    break;
                case DataConnectorSelector dcs:
                    dcs.SelectionChanged += ValueChanged;
                    break;
                case FilteredItemComboBox ficb:
                    ficb.SelectionChanged += ValueChanged;
                    break;
                case MissableItemComboBox micb:
                    micb.SelectionChanged += ValueChanged;
                    break;
                case CallableUnitDefinitionControl cudc:
                    cudc.PropertyChanged += ValueChanged;
                    break;
                case TextSeparatorEditor tse:
                    tse.ValueChanged += ValueChanged;
                    break;
                case TextEncodingControl tec:
                    tec.PropertyChanged += ValueChanged;
                    break;
                case CharsetDefinitionControl cdc:
                    cdc.PropertyChanged += ValueChanged;
                    break;
                case ReplaceSetControl rc:
                    rc.PropertyChanged += ValueChanged;
                    break;
                case TableauTaskList ttl:
                    ttl.SelectedItemChanged += ValueChanged;
                    break;
                case TableListModel tlm:
                    tlm.SelectedItemChanged += ValueChanged;
                    break;
                case QlikCloudAppSelector qcas:
                    qcas.SelectionChanged += ValueChanged;
                    break;
                case PasteListEditor ple:
                    ple.AddItemsChangedHandler(ValueChanged);
                    ple.ItemRemoved += ValueChanged;
                    break;
                case FieldListEditor fle:
                    fle.AddValueChangedHandler(ValueChanged);
                    fle.AddItemsChangedHandler(ValueChanged);
                    break;
                case PartitionSelector ps:
                    ps.SelectionChanged += ValueChanged;
                    break;
                case AmazonS3CommandControl asc:
                    asc.PropertyChanged += ValueChanged;
                    break;
                case TypifiedTextListEditor ttle:
                    ttle.AddChangedListener(ValueChanged);
                    break;
                case TypifiedTextPairCollectionControl ttpcc:
                    ttpcc.PropertyChanged += ValueChanged;
                    break;
                case NameTextPairCollectionControl nomtcc:
                    nomtcc.PropertyChanged += ValueChanged;
                    break;
                case HttpHeaderCollectionControl hhcc:
                    hhcc.PropertyChanged += ValueChanged;
                    break;
                case ExtractJsonColumnsEditor ejce:
                    ejce.AddColumnsChanged(ValueChanged);
                    break;
                case KeyValuePairCollectionEditor kvpcc:
                    kvpcc.PropertyChanged += ValueChanged;
                    break;
                case ParameterizedTextControl ptc:
                    ptc.TextChanged += TextValueChanged;
                    break;
                case ImportODataEditor iode:
                    iode.AddStateChanged(ValueChanged);
                    break;
                case PowerBiWorkspaceEditor pbwe:
                    pbwe.WorkspaceChanged += ValueChanged;
                    break;
                case DatasetControl dsc:
                    dsc.DatasetChanged += ValueChanged;
                    break;
                case PowerBiImportView pbiv:
                    pbiv.AddChangedHandler(ValueChanged);
                    break;
                case SalesforceQueryPage sqp:
                    sqp.QueryChanged += ValueChanged;
                    break;
                case ColumnMappingView cmv:
                    cmv.AddMappingChanged(ValueChanged);
                    break;
                case CatalogAssetEditor cae:
                    cae.ValueChanged += ValueChanged;
                    cae.TypeChanged += ValueChanged;
                    break;
                case TeamsBotChannelEditor tbce:
                    tbce.AddValueChangedHandler(ValueChanged);
                    tbce.AddTargetTypeChangedHandler(ValueChanged);
                    break;
                case SlackChannelSelectionControl scsc:
                    scsc.AddChannelSelectionChanged(ValueChanged);
                    scsc.AddSelectionTypeChanged(ValueChanged);
                    break;
                // The verdict change is reported, and if Content is a Border, that Border's Child
                // is walked as well. Content of any other type is not descended into. The walk
                // starts at the Child, so the Border itself and any Name it carries are not
                // checked against the ignore list.
                case ActionEditorBase2 aeb:
                    aeb.AddVerdictChangedHandler(ValueChanged);
                    if (aeb.Content is Border ctlncntnr)
                        GrabControlSubscribe(new[] {ctlncntnr.Child});
                    break;
                case ParameterListEditor prle:
                    prle.AddChanged(ValueChanged);
                    break;
                // The input file box reports every change of its definition, the multi-file
                // dialog's result among them, so its own controls are not walked.
                case Views.InputFileDefinitionEditor ifde:
                    ifde.ValueChanged += ValueChanged;
                    break;
                // Children is already enumerable, so it is passed on without wrapping. This case
                // covers Grid, StackPanel, Canvas and every other Panel subclass.
                case Panel panel:
                    GrabControlSubscribe(panel.Children);
                    break;
                case Border border:
                    GrabControlSubscribe(new[] {border.Child});
                    break;
                case ScrollViewer scrollViewer:
                    GrabControlSubscribe(new[] {scrollViewer.Content});
                    break;
                // The switch takes the first match, so a control with its own case above is never
                // walked here even if it is a UserControl. Only other user controls have their
                // Content walked, and only when that Content is a FrameworkElement.
                case UserControl userControl:
                    if (userControl.Content is FrameworkElement userContent)
                        GrabControlSubscribe(new[] {userContent});
                    break;
            }
        }
    }

    /// <summary>
    /// Bound to an ItemCollection's CollectionChanged; the kind of change, such as add, remove or
    /// reset, is dropped.
    /// </summary>
    private void ValueCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => changedEventHandler(EventArgs.Empty);

    private void StringValueChanged(object? sender, StringEventArgs e) => changedEventHandler(EventArgs.Empty);

    /// <summary>
    /// This overload also serves events whose handler type takes a more specific argument, such as
    /// PropertyChanged, because a method group converts to a delegate whose parameter types derive
    /// from its own. Where a closer overload below exists, that one is picked instead. All
    /// overloads forward the same way.
    /// </summary>
    private void ValueChanged(object? sender, EventArgs e) => changedEventHandler(EventArgs.Empty);

    /// <summary>
    /// Picked for Slider.ValueChanged.
    /// </summary>
    private void ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => changedEventHandler(EventArgs.Empty);

    /// <summary>
    /// Picked for RoutedEventHandler events such as Checked, Unchecked and PasswordChanged.
    /// </summary>
    private void ValueChanged(object sender, RoutedEventArgs e) => changedEventHandler(EventArgs.Empty);

    /// <summary>
    /// Picked for handlers taking SelectionChangedEventArgs, among them ComboBox.SelectionChanged
    /// and DatePicker.SelectedDateChanged.
    /// </summary>
    private void ValueChanged(object sender, SelectionChangedEventArgs e) => changedEventHandler(EventArgs.Empty);

    /// <summary>
    /// Picked for TextChanged; the change list in the arguments is ignored.
    /// </summary>
    private void TextValueChanged(object sender, TextChangedEventArgs e) => changedEventHandler(EventArgs.Empty);

    /// <summary>
    /// Only the fact of a paste is passed on; the list of pasted strings is not.
    /// </summary>
    private void SelectionPasted(object? sender, ObjectEventArgs<List<string>> e) => changedEventHandler(EventArgs.Empty);

    /// <summary>
    /// Mirrors the subscribe walk. The cases must keep the same order, events and handler
    /// overloads, because -= removes only a delegate equal to the one added. A case changed on one
    /// side only would leave handlers attached, or try to remove handlers that were never added.
    /// For delegate-backed events, removing a handler that was never added changes nothing, so
    /// Detach before Attach has no effect on them.
    /// </summary>
    private void GrabControlUnsubscribe(IEnumerable? wpfControl)
    {
        foreach (FrameworkElement element in wpfControl!.OfType<FrameworkElement>())
        {
            // The same ignore list applies here, so any subscriptions on a skipped control are
            // never touched by this watcher.
            if (ignoredControlNames.Contains(element.Name))
                continue;

            switch (element)
            {
                case TabControl tc:
                    // Each item is cast to TabItem, as on attach, so the same rule about the tab
                    // control's items holds here.
                    foreach (TabItem ti in tc.Items)
                    {
                        GrabControlUnsubscribe(new[] {ti.Content});
                    }
                    break;
                case ParameterComboBox pcb:
                    pcb.SelectionChanged -= ValueChanged;
                    break;
                case ComboBox cb:
                    cb.SelectionChanged -= ValueChanged;
                    break;
                case ExpressionTextBox etb:
                    etb.ExpressionChanged -= ValueChanged;
                    break;
                case Views.NumericTextBox ntb:
                    ntb.TextChanged -= TextValueChanged;
                    break;
                case TextBox textBox:
                    textBox.TextChanged -= TextValueChanged;
                    break;
                case DatePicker datePicker:
                    datePicker.SelectedDateChanged -= ValueChanged;
                    break;
                case PasswordBox pb:
                    pb.PasswordChanged -= ValueChanged;
                    break;
                case CheckBox cb:
                    cb.Checked -= ValueChanged;
                    cb.Unchecked -= ValueChanged;
                    break;
                case RadioButton rb:
                    rb.Checked -= ValueChanged;
                    rb.Unchecked -= ValueChanged;
                    break;
                case Slider slider:
                    slider.ValueChanged -= ValueChanged;
                    break;
                case CheckListControl clc:
                    clc.ItemActivated -= StringValueChanged;
                    clc.ItemToggled -= StringValueChanged;
                    break;
                case RadioButtonGroup rbg:
                    rbg.SelectionChanged -= StringValueChanged;
                    break;
                case NameSelector nameSelector:
                    nameSelector.SelectionChanged -= ValueChanged;
                    nameSelector.SelectionPasted -= SelectionPasted;
                    break;
                case CellsSelector cellsSelector:
                    cellsSelector.SelectionChanged -= ValueChanged;
                    break;
                case AddReplaceColumnControl arcc:
                    arcc.SelectionChanged -= ValueChanged;
                    arcc.ColumnNameChanged -= StringValueChanged;
                    break;
                case TypifiedExpressionControl tec:
                    tec.ValueChanged -= ValueChanged;
                    tec.TypeChanged -= ValueChanged;
                    break;
                case TypifiedPathControlBase tpc:
                    tpc.ValueChanged -= ValueChanged;
                    tpc.TypeChanged -= ValueChanged;
                    break;
                case TypifiedDateEditor tde:
                    tde.ValueChanged -= ValueChanged;
                    tde.TypeChanged -= ValueChanged;
                    break;
                case TypifiedValueEditor tve:
                    tve.ValueChanged -= ValueChanged;
                    tve.TypeChanged -= ValueChanged;
                    break;
                case Views.ParameterEditor2 pe:
                    pe.ValueChanged -= ValueChanged;
                    pe.Changed -= ValueChanged;
                    break;
                case SelectionOptionControl soc:
                    soc.SelectionChanged -= ValueChanged;
                    break;
                case ExportColumnsControl ecc:
                    ecc.DataChanged -= ValueChanged;
                    break;
                case ExportPowerBiColumnsControl ecc:
                    ecc.DataChanged -= ValueChanged;
                    break;
                case AdvancedColumnsControl acc:
                    acc.DataChanged -= ValueChanged;
                    break;
                case ColumnMappingControl cmpc:
                    cmpc.RemoveMappingChangedHandler(ValueChanged);
                    break;
                case CrossTableMetricsControl cmc:
                    cmc.PropertyChanged -= ValueChanged;
                    cmc.CollectionChanged -= ValueChanged;
                    break;
                case CrossTableRowsColumnsControl _:
                    CrossTableRowsColumnsControl ctrcc = (CrossTableRowsColumnsControl)element;
                    ctrcc.PropertyChanged -= ValueChanged;
                    ctrcc.CollectionChanged -= ValueChanged;
                    break;
                // Uses the same cast to INotifyCollectionChanged as on attach and removes
                // ValueCollectionChanged from the Items collection.
                case ItemsControl _:
                    ItemsControl ic = (ItemsControl)element;
                    ((INotifyCollectionChanged)ic.Items).CollectionChanged -= ValueCollectionChanged;
                    break;
                case CalendarDateRangeControl cdrc:
                    cdrc.PropertyChanged -= ValueChanged;
                    break;
                case ColumnPositionRuleControl cprc:
                    cprc.PropertyChanged -= ValueChanged;
                    break;
                case ToggleGroup tg:
                    tg.SelectionChanged -= ValueChanged;
                    break;
                case DataPanelBase dpb:
                    GrabControlUnsubscribe(new[] {dpb.Content});
                    break;
                case MatchingColumnsControl mcc:
                    mcc.PropertyChanged -= ValueChanged;
                    break;
                case MatchingDbColumnsControl mdbcc:
                    mdbcc.PropertyChanged -= ValueChanged;
                    break;
                case CallParametersControl cpc:
                    cpc.PropertyChanged -= ValueChanged;
                    break;
                case CatalogParametersControl cpc:
                    cpc.PropertyChanged -= ValueChanged;
                    break;
                case TableauFlowParametersControl tcfpc:
                    tcfpc.PropertyChanged -= ValueChanged;
                    break;
                case TableSourceSelector tss:
                    tss.ValueChanged -= ValueChanged;
                    break;
                case DataConnectorSelector dcs:
                    dcs.SelectionChanged -= ValueChanged;
                    break;
                case FilteredItemComboBox ficb:
                    ficb.SelectionChanged -= ValueChanged;
                    break;
                case MissableItemComboBox micb:
                    micb.SelectionChanged -= ValueChanged;
                    break;
                case CallableUnitDefinitionControl cudc:
                    cudc.PropertyChanged -= ValueChanged;
                    break;
                case TextSeparatorEditor tse:
                    tse.ValueChanged -= ValueChanged;
                    break;
                case TextEncodingControl url:
                    url.PropertyChanged -= ValueChanged;
                    break;
                case CharsetDefinitionControl cdc:
                    cdc.PropertyChanged -= ValueChanged;
                    break;
                case ReplaceSetControl rc:
                    rc.PropertyChanged -= ValueChanged;
                    break;
                case TableauTaskList ttl:
                    ttl.SelectedItemChanged -= ValueChanged;
                    break;
                case TableListModel tlm:
                    tlm.SelectedItemChanged -= ValueChanged;
                    break;
                case QlikCloudAppSelector qcas:
                    qcas.SelectionChanged -= ValueChanged;
                    break;
                case PasteListEditor ple:
                    ple.RemoveItemsChangedHandler(ValueChanged);
                    ple.ItemRemoved -= ValueChanged;
                    break;
                case FieldListEditor fle:
                    fle.RemoveValueChangedHandler(ValueChanged);
                    fle.RemoveItemsChangedHandler(ValueChanged);
                    break;
                case PartitionSelector ps:
                    ps.SelectionChanged -= ValueChanged;
                    break;
                case AmazonS3CommandControl asc:
                    asc.PropertyChanged -= ValueChanged;
                    break;
                case TypifiedTextListEditor ttle:
                    ttle.RemoveChangedListener(ValueChanged);
                    break;
                case TypifiedTextPairCollectionControl ttpcc:
                    ttpcc.PropertyChanged -= ValueChanged;
                    break;
                case NameTextPairCollectionControl nomtcc:
                    nomtcc.PropertyChanged -= ValueChanged;
                    break;
                case HttpHeaderCollectionControl hhcc:
                    hhcc.PropertyChanged -= ValueChanged;
                    break;
                case ExtractJsonColumnsEditor ejce:
                    ejce.RemoveColumnsChanged(ValueChanged);
                    break;
                case KeyValuePairCollectionEditor kvpcc:
                    kvpcc.PropertyChanged -= ValueChanged;
                    break;
                case ParameterizedTextControl ptc:
                    ptc.TextChanged -= TextValueChanged;
                    break;
                case ImportODataEditor iode:
                    iode.RemoveStateChanged(ValueChanged);
                    break;
                case PowerBiWorkspaceEditor pbwe:
                    pbwe.WorkspaceChanged -= ValueChanged;
                    break;
                case DatasetControl dsc:
                    dsc.DatasetChanged -= ValueChanged;
                    break;
                case PowerBiImportView pbiv:
                    pbiv.RemoveChangedHandler(ValueChanged);
                    break;
                case SalesforceQueryPage sqp:
                    sqp.QueryChanged -= ValueChanged;
                    break;
                case ColumnMappingView cmv:
                    cmv.RemoveMappingChanged(ValueChanged);
                    break;
                case CatalogAssetEditor cae:
                    cae.ValueChanged -= ValueChanged;
                    cae.TypeChanged -= ValueChanged;
                    break;
                case TeamsBotChannelEditor tbce:
                    tbce.RemoveValueChangedHandler(ValueChanged);
                    tbce.RemoveTargetTypeChangedHandler(ValueChanged);
                    break;
                case SlackChannelSelectionControl scsc:
                    scsc.RemoveChannelSelectionChanged(ValueChanged);
                    scsc.RemoveSelectionTypeChanged(ValueChanged);
                    break;
                // Descends only through a Border, as on attach, so controls under any other
                // content were never subscribed and need no removal here.
                case ActionEditorBase2 aeb:
                    aeb.RemoveVerdictChangedHandler(ValueChanged);
                    if (aeb.Content is Border ctlncntnr)
                        GrabControlUnsubscribe(new[] {ctlncntnr.Child});
                    break;
                case ParameterListEditor prle:
                    prle.RemoveChanged(ValueChanged);
                    break;
                // Its inner controls were not walked on attach, so only its own ValueChanged
                // subscription is removed.
                case Views.InputFileDefinitionEditor ifde:
                    ifde.ValueChanged -= ValueChanged;
                    break;
                // Children is read again now, so children added since Attach are visited too; for
                // delegate-backed events, removing handlers they never had leaves them unchanged.
                case Panel panel:
                    GrabControlUnsubscribe(panel.Children);
                    break;
                case Border border:
                    GrabControlUnsubscribe(new[] {border.Child});
                    break;
                case ScrollViewer scrollViewer:
                    GrabControlUnsubscribe(new[] {scrollViewer.Content});
                    break;
                case UserControl userControl:
                    if (userControl.Content is FrameworkElement userContent)
                        GrabControlUnsubscribe(new[] {userContent});
                    break;
            }
        }
    }
}
