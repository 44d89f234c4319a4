/*
 * A modal dialog that edits an InsertionPoint: a target, a side and an index. ShowSettings stores
 * the settings and the owner before ShowDialog. Window_Loaded then copies the settings into the
 * controls. OK validates the value box, writes all three values back through GetSettings() and
 * sets DialogResult. ShowSettings returns the settings only when the dialog result is true, and
 * null otherwise. The labels on the side buttons follow the selected target. They are set once in
 * the constructor and again on every mode change.
 */
using System;
using System.Windows;

namespace Views;

/// <summary>
/// Interaction logic for ConfigDialog.xaml
/// </summary>
internal sealed partial class ConfigDialog : DialogWindowBase
{
    #region Fields

    InsertionPoint _settings = new();
    #endregion

    #region Ctor

    public ConfigDialog()
    {
        InitializeComponent();
        // The page gives these boxes no options; they take the enums' members in order, as their selected indexes are cast to the enums.
        modeSelector.AddItems(System.Enum.GetNames(typeof(InsertionPoint.InsertionTarget)));
        positionSelector.AddItems(System.Enum.GetNames(typeof(InsertionPoint.InsertionSide)));
        UpdatePositionLabels();
    }
    #endregion

    #region Methods

    public InsertionPoint GetSettings()
    {
        return _settings;
    }

    void SetSettings(InsertionPoint value)
    {
        _settings = value;
    }

    void Window_Loaded(object sender, RoutedEventArgs e)
    {
        LoadValues();
    }

    void ModeSelector_SelectionChanged(object sender, EventArgs e)
    {
        UpdatePositionLabels();
    }

    void OkButton_Click(object sender, RoutedEventArgs e)
    {
        if (SaveValues())
        {
            DialogResult = true;
        }
    }

    void LoadValues()
    {
        SetIndexValue(GetSettings().GetIndex());
        SetSelectedTarget(GetSettings().GetTarget());
        SetSelectedSide(GetSettings().Position);
    }

    bool SaveValues()
    {
        // A failed validation leaves DialogResult unset, so the dialog stays open and no values
        // are written.
        if (!valueInput.Validate(ResourceStrings.ResolveString(548628981), null))
        {
            return false;
        }
        GetSettings().SetIndex(GetIndexValue());
        GetSettings().SetTarget(GetSelectedTarget());
        GetSettings().Position = GetSelectedSide();
        return true;
    }

    void UpdatePositionLabels()
    {
        // Only buttons 0 and 1 are relabelled. Columns gets one pair of labels, and every other
        // target gets the other pair.
        if (GetSelectedTarget() == InsertionPoint.InsertionTarget.Columns)
        {
            positionSelector.SetButtonContent(0, ResourceStrings.ResolveString(548470847));
            positionSelector.SetButtonContent(1, ResourceStrings.ResolveString(548470835));
            return;
        }
        positionSelector.SetButtonContent(0, ResourceStrings.ResolveString(548470823));
        positionSelector.SetButtonContent(1, ResourceStrings.ResolveString(548472796));
    }

    int GetIndexValue()
    {
        // Value throws if the box holds no integer. SaveValues only gets here after Validate has
        // passed.
        return valueInput.GetValueAsInt().Value;
    }

    void SetIndexValue(int value)
    {
        valueInput.Value = value;
    }

    InsertionPoint.InsertionTarget GetSelectedTarget()
    {
        // An index of -1, meaning no selection, casts to a value that is not a member of the enum.
        return (InsertionPoint.InsertionTarget)modeSelector.SelectedIndex;
    }

    void SetSelectedTarget(InsertionPoint.InsertionTarget value)
    {
        modeSelector.SelectedIndex = (int)value;
    }

    InsertionPoint.InsertionSide GetSelectedSide()
    {
        return (InsertionPoint.InsertionSide)positionSelector.SelectedIndex;
    }

    void SetSelectedSide(InsertionPoint.InsertionSide value)
    {
        positionSelector.SelectedIndex = (int)value;
    }

    public static InsertionPoint? ShowSettings(InsertionPoint settings, Window owner)
    {
        var dialog = new ConfigDialog();
        dialog.SetSettings(settings);
        dialog.Owner = owner;
        // ShowDialog returns bool?, so both false and null, such as a window closed without OK,
        // give null.
        if (dialog.ShowDialog() == true)
        {
            return dialog.GetSettings();
        }
        return null;
    }

    #endregion
}
