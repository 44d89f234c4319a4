/*
 * Edits a list of CommandParameter rows shown by the ioSetup items control, with the
 * CommandParameterCollection held in its ItemsSource. Callers pass in three string lists and two
 * flags. Each time row containers are generated, those lists and flags set up each row's name
 * combo and value editor. The add, delete and reorder buttons change that collection directly.
 * Each user change raises the CommandsChanged event through OnChanged. UpdateButtons enables or
 * disables the add and remove buttons from the row count. Validate checks each row's controls,
 * then checks that parameter names are unique.
 */
using Morph.Controls;
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views;

internal sealed partial class ParameterListEditor : UserControl
{
    /// <summary>
    /// Multicast handler built by AddChanged and RemoveChanged and raised by OnChanged; it is null
    /// while no handler is attached.
    /// </summary>
    private EventHandler? CommandsChanged;

    /// <summary>
    /// Lists returned by GetOptions, GetParameterNames and GetValues. Rows read them only when
    /// containers are generated, so a new list reaches existing rows only on the next generation,
    /// and setting names does not re-run UpdateButtons.
    /// </summary>
    private IEnumerable<string>? databaseTypeNames;
    private IEnumerable<string>? catalogNames;
    private IEnumerable<string>? schemaNames;

    /// <summary>
    /// Flags behind IsAddAllowed and IsRemoveAllowed; both start as true and, like the lists, reach
    /// rows only when containers are generated.
    /// </summary>
    private bool showValueTypeColumn = true;
    private bool displaySubcommands = true;

    public ParameterListEditor()
    {
        InitializeComponent();
        ioSetup.ItemContainerGenerator.StatusChanged += StackPanel_StatusChanged;
        ((INotifyCollectionChanged)ioSetup.Items).CollectionChanged += IoSetup_ItemsChanged;
    }

    public IEnumerable<string>? GetOptions()
    {
        return databaseTypeNames;
    }

    public void SetOptions(IEnumerable<string>? names)
    {
        databaseTypeNames = names;
    }

    public IEnumerable<string>? GetParameterNames()
    {
        return catalogNames;
    }

    public void SetParameterNames(IEnumerable<string>? names)
    {
        catalogNames = names;
    }

    public IEnumerable<string>? GetValues()
    {
        return schemaNames;
    }

    public void SetValues(IEnumerable<string>? names)
    {
        schemaNames = names;
    }

    private void StackPanel_StatusChanged(object? sender, EventArgs e)
    {
        // Acts only once the containers exist, since the row controls looked up below live inside
        // the generated containers.
        if (ioSetup.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
        {
            foreach (var row in ioSetup.Items.Cast<CommandParameter>())
            {
                var nameCombo = WpfUtil.FindItemControl<MissableItemComboBox>(ioSetup, row, "nameCombo", true);
                nameCombo.LoadItemsFromStrings(GetParameterNames(), row.ParameterName, false);

                var valueControl = WpfUtil.FindItemControl<CommandParameterEditor>(ioSetup, row, "value", true);
                // If removal is not allowed, the alternative option is hidden instead of being
                // given the GetValues choices; likewise, a false add flag hides the text option
                // instead of loading the picker items.
                if (!IsRemoveAllowed())
                {
                    valueControl.HideAltOption();
                }
                else
                {
                    valueControl.SetChoices(GetValues());
                }

                if (!IsAddAllowed())
                {
                    valueControl.HideTextOption();
                }
                else
                {
                    valueControl.SetPickerItems(GetOptions());
                }
            }
        }
    }

    private void IoSetup_ItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Replace and Move are ignored, as they keep the row count; SetParameters and Refresh
        // call UpdateButtons themselves.
        if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Reset)
        {
            UpdateButtons();
        }
    }

    private void ReorderSetupButton_Click(object sender, RoutedEventArgs e)
    {
        // The change event is raised only when Reorder returns true.
        if (ReorderSetupParameters())
        {
            OnChanged(System.EventArgs.Empty);
        }
    }

    private void AddSetupButton_Click(object sender, RoutedEventArgs e)
    {
        AddSetupParameter();
        OnChanged(System.EventArgs.Empty);
    }

    private void DeleteSetupButton_Click(object sender, RoutedEventArgs e)
    {
        // Each delete button's Tag must hold its row's CommandParameter, or the cast throws.
        var cp = (CommandParameter)((ImageButton)sender).Tag;
        RemoveSetupParameter(cp);
        OnChanged(System.EventArgs.Empty);
    }

    private void IoDataCombobox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        OnChanged(System.EventArgs.Empty);
    }

    private void Item_Changed(object? sender, EventArgs e)
    {
        OnChanged(System.EventArgs.Empty);
    }

    /// <summary>
    /// Lookup passed to ValidateUnique: maps a name to the name combo of the first row with that
    /// name, or returns null when no row has it.
    /// </summary>
    private Control? GetControl(string name)
    {
        var parameters = GetParameters();
        var cp = parameters.FirstOrDefault(s => s.ParameterName == name);
        if (cp != null)
        {
            return WpfUtil.FindItemControl<MissableItemComboBox>(ioSetup, cp, "nameCombo", false);
        }
        return null;
    }

    public void UpdateButtons()
    {
        // With four parameter names and three rows, Add stays enabled; a fourth row disables it,
        // and a null name list always disables it. Remove needs at least two rows, so the last row
        // cannot be removed.
        AddButton.IsEnabled = GetParameterNames() != null && (ioSetup.Items.Count < GetParameterNames()!.Count());
        RemoveButton.IsEnabled = ioSetup.Items.Count > 1;
    }

    public bool Validate(Action takeFocus)
    {
        // Checks rows in order and stops at the first failed name or value check; uniqueness is
        // checked only after every row passes. takeFocus is handed on so the failing control can
        // take focus.
        foreach (var item in GetParameters())
        {
            var nameCombo = WpfUtil.FindItemControl<MissableItemComboBox>(ioSetup, item, "nameCombo", false);
            if (!nameCombo.ValidateRequired(ResourceStrings.ResolveString(548569540), takeFocus))
                return false;

            var valueControl = WpfUtil.FindItemControl<CommandParameterEditor>(ioSetup, item, "value", false);
            if (!valueControl.ValidateValue(takeFocus))
                return false;
        }

        if (!ValidationHelper.ValidateUnique(GetParameters().Select(s => s.ParameterName).ToList(), GetControl, Localizer.Localize(ResourceStrings.ResolveString(548569492)), Localizer.Localize(ResourceStrings.ResolveString(548616523)), takeFocus))
            return false;

        return true;
    }

    public CommandParameterCollection GetParameters()
    {
        // Throws if ItemsSource holds another type; SetParameters must run before parameters are
        // added, removed or validated.
        return (CommandParameterCollection)ioSetup.ItemsSource;
    }

    public void SetParameters(CommandParameterCollection value)
    {
        // Clearing first makes the control rebind even when the same collection instance is passed
        // again.
        ioSetup.ItemsSource = null;
        ioSetup.ItemsSource = value;
        UpdateButtons();
    }

    public string? GetValueText()
    {
        return setupFile.Text;
    }

    public void SetValueText(string? value)
    {
        setupFile.Text = value;
    }

    public bool IsAddAllowed()
    {
        return showValueTypeColumn;
    }

    public void SetAddAllowed(bool value)
    {
        showValueTypeColumn = value;
    }

    public bool IsRemoveAllowed()
    {
        return displaySubcommands;
    }

    public void SetRemoveAllowed(bool value)
    {
        displaySubcommands = value;
    }

    private CommandParameter AddSetupParameter()
    {
        // New rows start with a Subcommand value when adding is allowed, and a Text value
        // otherwise.
        var result = new CommandParameter(IsAddAllowed() ? CommandParameterValueType.Subcommand : CommandParameterValueType.Text);
        GetParameters().Add(result);
        return result;
    }

    private void RemoveSetupParameter(CommandParameter cp)
    {
        GetParameters().Remove(cp);
    }

    private bool ReorderSetupParameters()
    {
        return ListReorderDialog<CommandParameter>.Reorder(GetParameters(), ResourceStrings.ResolveString(548617134), null, ResourceStrings.ResolveString(548617050), null, null, Window.GetWindow(this));
    }

    public void Refresh()
    {
        WpfUtil.RefreshItemsControl(ioSetup);
        UpdateButtons();
    }

    public void AddChanged(EventHandler value)
    {
        CommandsChanged = (EventHandler?)Delegate.Combine(CommandsChanged, value);
    }

    public void RemoveChanged(EventHandler value)
    {
        CommandsChanged = (EventHandler?)Delegate.Remove(CommandsChanged, value);
    }

    private void OnChanged(EventArgs e)
    {
        // Copying to a local stops the handler from becoming null between the check and the call
        // if it is removed in between.
        var handler = CommandsChanged;
        handler?.Invoke(this, e);
    }
}
