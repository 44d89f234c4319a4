using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.Controls;

/// <summary>
/// Edits a file <see cref="TypifiedPath"/>: a type selector (a literal path, a parameter holding the path, or the
/// first value of a column), a text box for the value and a browse button that opens the open-file dialog with
/// Filter, DefaultExt and DialogTitle. A path picked inside the project's folder is stored relative to
/// ProjectFilePath. ShowOpenButton adds a button that opens the file.
/// </summary>
public class TypifiedFilePathControl : UserControl
    {
    #region -- Child UI Controls

    private readonly ComboBox _cboType;
    private readonly TextBox _txtPath;
    private readonly Button _btnBrowse;
    private readonly Button _btnOpen;

    #endregion

    #region -- Control State

    private IEnumerable<string> _columnNames = Enumerable.Empty<string>();
    private bool _updating;

    private Project _openProject;
    private Module _openModule;
    private Action<Project, ParameterCollection> _openCallback;

    #endregion

    #region -- Evs

    // Raised on every change of the path's value or type, under each of the names the pages listen to.

    public event EventHandler TypifiedPathChanged;
    public event EventHandler PathChanged;
    public event EventHandler Changed;
    public event EventHandler ValueOrTypeChanged;

    // Raised when the open button (see ShowOpenButton) is clicked.

    public event RoutedEventHandler Open;

    protected virtual void OnTypifiedPathChanged(EventArgs e)
        {
        TypifiedPathChanged?.Invoke(this, e);
        PathChanged?.Invoke(this, e);
        Changed?.Invoke(this, e);
        ValueOrTypeChanged?.Invoke(this, e);
        }

    #endregion

    #region -- Cons

    public TypifiedFilePathControl()
        {
        var layout = new Grid();
        WpfUtil.AddGridColumns(layout, new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto });

        _cboType = new ComboBox { Margin = new Thickness(0, 0, 4, 0), MinWidth = 90 };
        foreach (TypifiedPathType t in Enum.GetValues(typeof(TypifiedPathType))) {
            _cboType.Items.Add(t);
            }
        _cboType.SelectedItem = TypifiedPathType.Path;
        _cboType.SelectionChanged += cboType_SelectionChanged;
        Grid.SetColumn(_cboType, 0);
        layout.Children.Add(_cboType);

        _txtPath = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        _txtPath.TextChanged += txtPath_TextChanged;
        Grid.SetColumn(_txtPath, 1);
        layout.Children.Add(_txtPath);

        _btnBrowse = new Button { Content = "...", MinWidth = 24, Margin = new Thickness(4, 0, 0, 0) };
        _btnBrowse.Click += btnBrowse_Click;
        Grid.SetColumn(_btnBrowse, 2);
        layout.Children.Add(_btnBrowse);

        _btnOpen = new Button { Content = "Open", Margin = new Thickness(4, 0, 0, 0), Visibility = Visibility.Collapsed };
        _btnOpen.Click += btnOpen_Click;
        Grid.SetColumn(_btnOpen, 3);
        layout.Children.Add(_btnOpen);

        this.Content = layout;
        }

    #endregion

    #region -- Properties

    public string Filter { get; set; } = "All files (*.*)|*.*";

    public string DialogTitle { get; set; } = "Open";

    public string DefaultExt { get; set; } = string.Empty;

    /// <summary>
    /// The project file the relative paths are taken against; empty for an unsaved project.
    /// </summary>
    public string ProjectFilePath { get; set; } = string.Empty;

    /// <summary>
    /// The name offered for a new parameter when the path is given by a parameter.
    /// </summary>
    public string NewParameterName { get; set; }

    /// <summary>
    /// When set, a literal path typed into the box is tidied (trimmed) as it is stored.
    /// </summary>
    public bool AllowAutoFormat { get; set; } = true;

    public HorizontalAlignment PathTextBoxHorizontalAlignment
        {
        get => _txtPath.HorizontalAlignment;
        set => _txtPath.HorizontalAlignment = value;
        }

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
        (obj as TypifiedFilePathControl).SetTypifiedPath(args.NewValue as TypifiedPath);
        }

    public static readonly DependencyProperty TypifiedPathProperty =
        DependencyProperty.Register("TypifiedPath", typeof(TypifiedPath), typeof(TypifiedFilePathControl),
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
        OnTypifiedPathChanged(EventArgs.Empty);
        }

    private void txtPath_TextChanged(object sender, TextChangedEventArgs e)
        {
        if (_updating) {
            return;
            }
        var path = EnsurePath();
        path.Value = AllowAutoFormat && path.Type == TypifiedPathType.Path ? _txtPath.Text.Trim() : _txtPath.Text;
        OnTypifiedPathChanged(EventArgs.Empty);
        }

    private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
        string file = FileTextBox.ShowFileDialog(false, true, ProjectFilePath, DefaultExt, Filter, _txtPath.Text.Trim(), true, true, DialogTitle, Window.GetWindow(this));
        if (!string.IsNullOrEmpty(file)) {
            _txtPath.Text = file; // raises the change through txtPath_TextChanged
            }
        }

    private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
        _openCallback?.Invoke(_openProject, _openModule?.Parameters);
        Open?.Invoke(this, e);
        }

    #endregion

    #region -- Methods

    // The held path, created (as a literal file path) when none was set, so that edits are not lost.

    private TypifiedPath EnsurePath()
        {
        if (TypifiedPath == null) {
            TypifiedPath = new TypifiedPath(false);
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
    /// Shows the open button; a click passes the project and the module's parameters to openCallback and raises Open.
    /// </summary>
    public void ShowOpenButton(string toolTip, Project project, Module module, MetaDataset metaDataset, Action<Project, ParameterCollection> openCallback)
        {
        _openProject = project;
        _openModule = module;
        GetColumnNamesFromMetaDataset(metaDataset);
        _openCallback = openCallback;
        _btnOpen.ToolTip = toolTip;
        _btnOpen.Visibility = Visibility.Visible;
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
                res.AddError(new InvalidPropertyValueError(fieldName, "Please enter a valid file name."));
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

    /// <summary>
    /// A relative literal path needs a saved project to be resolved against.
    /// </summary>
    public bool ValidateRelativePath()
        {
        var path = TypifiedPath;
        if (path == null || path.Type != TypifiedPathType.Path || string.IsNullOrWhiteSpace(path.Value)) {
            return true;
            }
        if (!Path.IsPathRooted(path.Value) && !path.Value.StartsWith("//") && string.IsNullOrEmpty(ProjectFilePath)) {
            _txtPath.Focus();
            MessageBoxHelper.ErrorMessageBox("You're using a relative path in an unsaved project. Please save the project first, or use an absolute path.", this);
            return false;
            }
        return true;
        }

    #endregion
    }
