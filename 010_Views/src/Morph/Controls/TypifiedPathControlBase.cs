using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.Controls;

/// <summary>
/// What the file and folder path controls share: a type selector (a literal path, a parameter holding the path, or
/// the first value of a column), a text box for the value and a browse button (enabled for a literal path), the
/// two-way TypifiedPath property, the column names a first-value path is offered and checked against, and Validate.
/// </summary>
public abstract class TypifiedPathControlBase : UserControl
    {
    #region -- Child UI Controls

    protected readonly Grid _layout;
    protected readonly ComboBox _cboType;
    protected readonly TextBox _txtPath;
    protected readonly Button _btnBrowse;

    #endregion

    #region -- Control State

    protected IEnumerable<string> _columnNames = Enumerable.Empty<string>();
    private bool _updating;

    #endregion

    #region -- Evs

    public event EventHandler ValueChanged;
    public event EventHandler TypeChanged;

    protected virtual void OnValueChanged(EventArgs e)
        {
        ValueChanged?.Invoke(this, e);
        }

    protected virtual void OnTypeChanged(EventArgs e)
        {
        TypeChanged?.Invoke(this, e);
        }

    #endregion

    #region -- Cons

    // extraColumns: the auto-sized columns a derived control adds after the browse button.
    protected TypifiedPathControlBase(int extraColumns)
        {
        _layout = new Grid();
        WpfUtil.AddGridColumns(_layout, new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto }
            .Concat(Enumerable.Repeat(GridLength.Auto, extraColumns)).ToArray());

        _cboType = new ComboBox { Margin = new Thickness(0, 0, 4, 0), MinWidth = 90 };
        foreach (TypifiedPathType t in Enum.GetValues(typeof(TypifiedPathType))) {
            // An environment parameter path is not offered: nothing resolves one (the dependency views show it unresolved).
            if (t != TypifiedPathType.EnvironmentParameter) {
                _cboType.Items.Add(t);
                }
            }
        _cboType.SelectedItem = TypifiedPathType.Path;
        _cboType.SelectionChanged += cboType_SelectionChanged;
        Grid.SetColumn(_cboType, 0);
        _layout.Children.Add(_cboType);

        _txtPath = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        _txtPath.TextChanged += txtPath_TextChanged;
        Grid.SetColumn(_txtPath, 1);
        _layout.Children.Add(_txtPath);

        _btnBrowse = new Button { Content = "...", MinWidth = 24, Margin = new Thickness(4, 0, 0, 0) };
        _btnBrowse.Click += (sender, e) => Browse();
        Grid.SetColumn(_btnBrowse, 2);
        _layout.Children.Add(_btnBrowse);

        this.Content = _layout;
        }

    #endregion

    #region -- What a derived control gives

    // True for a folder path: a path created on the first edit is then a literal folder path.
    protected abstract bool IsFolder { get; }

    // The message for a literal path with invalid characters.
    protected abstract string InvalidPathMessage { get; }

    // Opens the dialog of the kind and puts the picked path into the text box.
    protected abstract void Browse();

    // Raise TypeChanged and ValueChanged (the events the change watchers hook); a derived control adds its own.
    protected virtual void OnPathTypeChanged() => OnTypeChanged(EventArgs.Empty);

    protected virtual void OnPathValueChanged() => OnValueChanged(EventArgs.Empty);

    // The value stored for what is typed into the box.
    protected virtual string ValueToStore(TypifiedPath path, string text) => text;

    #endregion

    #region -- Properties

    /// <summary>
    /// The project file the relative paths are taken against; empty for an unsaved project.
    /// </summary>
    public string ProjectFilePath { get; set; } = string.Empty;

    #endregion

    #region -- TypifiedPath Property

    public TypifiedPath TypifiedPath
        {
        set => SetValue(TypifiedPathProperty, value); // this triggers the callback that calls SetTypifiedPath
        get => (TypifiedPath)GetValue(TypifiedPathProperty);
        }

    private void SetTypifiedPath(TypifiedPath value)
        {
        _updating = true;
        _cboType.SelectedItem = value?.Type ?? TypifiedPathType.Path;
        _txtPath.Text = value?.Value ?? string.Empty;
        _updating = false;
        UpdateBrowseButton();
        }

    private static void TypifiedPathChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        (obj as TypifiedPathControlBase).SetTypifiedPath(args.NewValue as TypifiedPath);
        }

    public static readonly DependencyProperty TypifiedPathProperty =
        DependencyProperty.Register("TypifiedPath", typeof(TypifiedPath), typeof(TypifiedPathControlBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(TypifiedPathChangedCallback)));

    #endregion

    #region -- Event Handlers

    private void cboType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        if (_updating || !(_cboType.SelectedItem is TypifiedPathType type)) {
            return;
            }
        EnsurePath().Type = type;
        UpdateBrowseButton();
        OnPathTypeChanged();
        }

    private void txtPath_TextChanged(object sender, TextChangedEventArgs e)
        {
        if (_updating) {
            return;
            }
        var path = EnsurePath();
        path.Value = ValueToStore(path, _txtPath.Text);
        OnPathValueChanged();
        }

    #endregion

    #region -- Methods

    // The held path, created (as a literal path of the control's kind) when none was set, so that edits are not lost.

    private TypifiedPath EnsurePath()
        {
        if (TypifiedPath == null) {
            TypifiedPath = new TypifiedPath(IsFolder);
            }
        return TypifiedPath;
        }

    private void UpdateBrowseButton()
        {
        _btnBrowse.IsEnabled = (_cboType.SelectedItem as TypifiedPathType?) == TypifiedPathType.Path;
        }

    /// <summary>
    /// Sets the path, and the column names offered for (and checked against) a first-value path.
    /// </summary>
    public void SetTypifiedPathWithColumnNames(TypifiedPath path, IEnumerable<string> columnNames)
        {
        _columnNames = columnNames ?? Enumerable.Empty<string>();
        TypifiedPath = path;
        }

    public void SetTypifiedPathWithColumnNames(TypifiedPath path, MetaDataset metaDataset)
        {
        GetColumnNamesFromMetaDataset(metaDataset);
        TypifiedPath = path;
        }

    // The name most callers use.

    public void SetTypfiedPathWithColumnNames(TypifiedPath path, IEnumerable<string> columnNames) => SetTypifiedPathWithColumnNames(path, columnNames);

    public void SetTypfiedPathWithColumnNames(TypifiedPath path, MetaDataset metaDataset) => SetTypifiedPathWithColumnNames(path, metaDataset);

    /// <summary>
    /// Takes the column names for a first-value path from the dataset (none while it is not calculated).
    /// </summary>
    public void GetColumnNamesFromMetaDataset(MetaDataset metaDataset)
        {
        _columnNames = MetaDataset.IsCalculated(metaDataset)
            ? metaDataset.Dataset.FieldNames.ToList()
            : Enumerable.Empty<string>();
        }

    /// <summary>
    /// Removes the first-value choice: the path can then only be literal or given by a parameter.
    /// </summary>
    public void DisallowFirstValue()
        {
        _cboType.Items.Remove(TypifiedPathType.FirstValue);
        }

    /// <summary>
    /// Reports a missing value, a literal path with invalid characters, or a first-value column that is not among
    /// the column names; focuses the box and shows the message. checkAccess is taken but not used here.
    /// </summary>
    public bool Validate(string fieldName, object checkAccess = null)
        {
        var res = new ErrorCollection();
        var path = TypifiedPath;
        if (path == null || string.IsNullOrWhiteSpace(path.Value)) {
            res.AddError(new MissingPropertyValueError(fieldName));
            }
        else if (path.Type == TypifiedPathType.Path) {
            if (!FileTextBox.IsFileNameValid(path.Value, false)) {
                res.AddError(new InvalidPropertyValueError(fieldName, InvalidPathMessage));
                }
            }
        else if (path.Type == TypifiedPathType.FirstValue) {
            if (_columnNames.Any() && !_columnNames.Contains(path.Value)) {
                res.AddError(new MissingColumnError(path.Value, null));
                }
            }
        if (!res.IsSuccess) {
            _txtPath.Focus();
            MessageBoxHelper.ErrorMessageBox(res.ConcatMessages(), this);
            return false;
            }
        return true;
        }

    #endregion
    }
