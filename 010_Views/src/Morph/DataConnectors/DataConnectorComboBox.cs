using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.Util;

namespace Morph.DataConnectors;

/// <summary>
/// A missable combo box of the data connectors a field can use: those of the project and the shared ones of
/// the repository (<see cref="DataConnectorRepositoryManager"/>), of the connector class given to Initialize
/// (every class when it is empty), that pass <see cref="ExternalIsMatchCallback"/>. A selected connector that
/// no longer exists stays listed, marked as not found. Unless <see cref="HideCommands"/> was called, the last
/// item creates a new connector: picking it opens the add dialog with the connector kinds that pass
/// <see cref="ExternalMappingIsMatchCallback"/> (without the capsule kinds that are not editable when Initialize
/// was asked to filter them out); the created connector is listed and selected.
/// </summary>
internal class DataConnectorComboBox : MissableComboBox
{
    private static readonly IEqualityComparer<DataConnectorComboBoxItem> ItemComparer = EqualityComparer<DataConnectorComboBoxItem>.Default;

    private string _className = string.Empty;
    private Project _project;
    private bool _filterOutNonEditableCapsuleMappings;
    private bool _showCommands = true;
    private MissableListItem<DataConnectorComboBoxItem> _newConnectorItem;
    private int _lastSelectedIndex = -1;
    private DataConnectorComboBoxItem _originalItem;
    private bool _restoringSelection;

    /// <summary>
    /// The message shown when the shared connectors cannot be retrieved (the repository error follows it).
    /// </summary>
    public static string MsgRetrievalError => Localizer.Localize("Could not retrieve the shared data connectors");

    /// <summary>
    /// Raised by Initialize and Reload when the repository is faulted, with the repository error.
    /// </summary>
    public event ErrorOccurredHandler ErrorOccurred;

    /// <summary>
    /// Raised by Initialize and Reload when the repository is not faulted.
    /// </summary>
    public event EventHandler ErrorCleared;

    /// <summary>
    /// Decides whether a connector is listed; null lists every connector of the class.
    /// </summary>
    public Func<DataConnectorBase, bool> ExternalIsMatchCallback { get; set; }

    /// <summary>
    /// Decides whether a connector kind is offered by the new-connector item; null offers every editable kind.
    /// </summary>
    public Func<ConnectorDefinition, bool> ExternalMappingIsMatchCallback { get; set; }

    /// <summary>
    /// Lists the connectors of the class for the project and selects the given one (nothing when the name is
    /// empty).
    /// </summary>
    public void Initialize(string className, Project project, string name, bool isShared, bool filterOutNonEditableCapsuleMappings)
    {
        _className = className ?? string.Empty;
        _project = project;
        _filterOutNonEditableCapsuleMappings = filterOutNonEditableCapsuleMappings;
        Fill(string.IsNullOrEmpty(name) ? null : new DataConnectorComboBoxItem(name, isShared));
        _originalItem = DataConnectorItem;
    }

    /// <summary>
    /// The connector selected when the list was initialized (the same item while the selection is unchanged);
    /// null when none was.
    /// </summary>
    public DataConnectorComboBoxItem GetOriginalItem() => _originalItem;

    /// <summary>
    /// Lists the connectors again, keeping the selection.
    /// </summary>
    public void Reload()
    {
        Fill(DataConnectorItem);
    }

    /// <summary>
    /// Leaves the new-connector item out of the list.
    /// </summary>
    public void HideCommands()
    {
        _showCommands = false;
        if (_newConnectorItem != null)
        {
            Items.Remove(_newConnectorItem);
            _newConnectorItem = null;
        }
    }

    public void ClearItems()
    {
        Clear();
        _newConnectorItem = null;
        _lastSelectedIndex = -1;
    }

    /// <summary>
    /// The listed connectors (without the new-connector item).
    /// </summary>
    public List<DataConnectorComboBoxItem> GetItems()
    {
        return Items.OfType<MissableListItem<DataConnectorComboBoxItem>>()
            .Where(item => item != _newConnectorItem)
            .Select(item => item.Value)
            .ToList();
    }

    public void SetSelectedIndex(int index)
    {
        SelectedIndex = index;
    }

    /// <summary>
    /// The selected connector; null when nothing is selected.
    /// </summary>
    public DataConnectorComboBoxItem GetSelected() => DataConnectorItem;

    public DataConnectorComboBoxItem GetSelectedItem() => DataConnectorItem;

    /// <summary>
    /// Gets or sets the selected connector.
    /// </summary>
    public DataConnectorComboBoxItem DataConnectorItem
    {
        get => SelectedItem is MissableListItem<DataConnectorComboBoxItem> item && item != _newConnectorItem ? item.Value : null;
        set => SetSelectedValue(value, ItemComparer);
    }

    /// <summary>
    /// Opens the list, so that the user can pick a connector or create one.
    /// </summary>
    public void ShowEmptyMenu()
    {
        Focus();
        IsDropDownOpen = true;
    }

    /// <summary>
    /// False, with the message that the field is not specified, when no connector is selected; onInvalid runs
    /// before the message.
    /// </summary>
    public bool ValidateRequired(string fieldName, Action onInvalid)
    {
        return DesktopValidationUtil.ValidateRequiredComboBox(this, fieldName, onInvalid);
    }

    public bool ValidateSelection(string fieldName, Action onInvalid)
    {
        return ValidateRequired(fieldName, onInvalid);
    }

    /// <summary>
    /// The selected connector, from the shared repository or the project; null when nothing is selected or
    /// the connector stands nowhere any more.
    /// </summary>
    public DataConnectorBase GetDataConnector()
    {
        DataConnectorComboBoxItem item = DataConnectorItem;
        if (item == null)
        {
            return null;
        }
        DataConnectorCollection connectors = item.IsShared ? DataConnectorRepositoryManager.SafeGetDataConnectorCollection() : _project?.DataConnectors;
        return connectors?.FindByKey(item.Name);
    }

    public T GetDataConnector<T>() where T : DataConnectorBase
    {
        return GetDataConnector() as T;
    }

    private void Fill(DataConnectorComboBoxItem selected)
    {
        ReportRepositoryState();

        List<DataConnectorComboBoxItem> items = new List<DataConnectorComboBoxItem>();
        if (_project?.DataConnectors != null)
        {
            items.AddRange(_project.DataConnectors.Where(IsMatch).Select(dc => new DataConnectorComboBoxItem(dc.Name, false)));
        }
        items.AddRange(DataConnectorRepositoryManager.SafeGetDataConnectorCollection().Where(IsMatch)
            .Select(dc => new DataConnectorComboBoxItem(dc.Name, true)));

        _restoringSelection = true;
        Initialize(items, selected, ItemComparer);
        _newConnectorItem = null;
        if (_showCommands)
        {
            _newConnectorItem = new MissableListItem<DataConnectorComboBoxItem>(new DataConnectorComboBoxItem(Localizer.Localize("New data connector"), true));
            Items.Add(_newConnectorItem);
        }
        _lastSelectedIndex = SelectedIndex;
        _restoringSelection = false;
    }

    // The callers name the kind either by the connector's class (XDataConnector.ClassName) or by its type name
    // (nameof(XDataConnector), as the command hosts do): either matches.
    private bool IsMatch(DataConnectorBase dataConnector)
    {
        return (_className.Length == 0 || dataConnector.Class == _className || dataConnector.GetType().Name == _className) &&
               (ExternalIsMatchCallback == null || ExternalIsMatchCallback(dataConnector));
    }

    private bool IsMatch(ConnectorDefinition mapping)
    {
        return !(_filterOutNonEditableCapsuleMappings && mapping.GetIsReadOnly() && !mapping.IsEditable) &&
               (_className.Length == 0 || mapping.GetTypeName() == _className || mapping.DataConnectorType?.Name == _className) &&
               (ExternalMappingIsMatchCallback == null || ExternalMappingIsMatchCallback(mapping));
    }

    private void ReportRepositoryState()
    {
        if (DataConnectorRepositoryManager.IsError)
        {
            ErrorOccurred?.Invoke(this, new global::ExceptionEventArgs(new Exception(MsgRetrievalError, DataConnectorRepositoryManager.Exception)));
        }
        else
        {
            ErrorCleared?.Invoke(this, EventArgs.Empty);
        }
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        if (_restoringSelection)
        {
            return;
        }
        if (_newConnectorItem == null || SelectedItem != _newConnectorItem)
        {
            _lastSelectedIndex = SelectedIndex;
            base.OnSelectionChanged(e);
            return;
        }

        _restoringSelection = true;
        SelectedIndex = _lastSelectedIndex;
        _restoringSelection = false;

        DataConnectorBase created = AddDataConnectorDialog.ShowDialog(
            (global::DataConnectorRegistry.GetEditableConnectors() ?? new List<ConnectorDefinition>()).Where(IsMatch).ToList(),
            string.Empty, Window.GetWindow(this));
        if (created != null)
        {
            Fill(new DataConnectorComboBoxItem(created.Name, true));
            base.OnSelectionChanged(e);
        }
    }
}
