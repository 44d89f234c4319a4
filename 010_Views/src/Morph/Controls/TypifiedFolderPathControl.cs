using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.Controls;

/// <summary>
/// Edits a folder <see cref="TypifiedPath"/>: a type selector (a literal path, a parameter holding the path, or the
/// first value of a column), a text box for the value and a browse button that opens the folder dialog. A folder
/// picked inside the project's folder is stored relative to ProjectFilePath.
/// </summary>
public class TypifiedFolderPathControl : UserControl
    {
    #region -- Child UI Controls

    private readonly ComboBox _cboType;
    private readonly TextBox _txtPath;
    private readonly Button _btnBrowse;

    #endregion

    #region -- Control State

    private IEnumerable<string> _columnNames = Enumerable.Empty<string>();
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

    public TypifiedFolderPathControl()
        {
        var layout = new Grid();
        WpfUtil.AddGridColumns(layout, new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto });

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

        this.Content = layout;
        }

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
        (obj as TypifiedFolderPathControl).SetTypifiedPath(args.NewValue as TypifiedPath);
        }

    public static readonly DependencyProperty TypifiedPathProperty =
        DependencyProperty.Register("TypifiedPath", typeof(TypifiedPath), typeof(TypifiedFolderPathControl),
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
        OnTypeChanged(EventArgs.Empty);
        }

    private void txtPath_TextChanged(object sender, TextChangedEventArgs e)
        {
        if (_updating) {
            return;
            }
        EnsurePath().Value = _txtPath.Text;
        OnValueChanged(EventArgs.Empty);
        }

    private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
        // A relative folder opens the dialog at its place below the project's folder.
        string initialPath = _txtPath.Text.Trim();
        if (initialPath.Length > 0 && !Path.IsPathRooted(initialPath) && !initialPath.StartsWith("//") && !string.IsNullOrEmpty(ProjectFilePath)) {
            try {
                initialPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ProjectFilePath), initialPath));
                }
            catch (Exception) {
                // The dialog opens at its default place.
                }
            }
        string folder = FileDialogHelper.ShowFolderBrowserDialog("Select folder", initialPath, Window.GetWindow(this));
        if (!string.IsNullOrEmpty(folder)) {
            _txtPath.Text = RelativePathHelper.ConvertToRelativePathIfInProjectDirectory(folder, ProjectFilePath); // raises ValueChanged
            }
        }

    #endregion

    #region -- Methods

    // The held path, created (as a literal folder path) when none was set, so that edits are not lost.

    private TypifiedPath EnsurePath()
        {
        if (TypifiedPath == null) {
            TypifiedPath = new TypifiedPath(true);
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
        _columnNames = MetaDataset.IsCalculated(metaDataset)
            ? metaDataset.Dataset.FieldNames.ToList()
            : Enumerable.Empty<string>();
        TypifiedPath = path;
        }

    // The name most callers use.

    public void SetTypfiedPathWithColumnNames(TypifiedPath path, IEnumerable<string> columnNames) => SetTypifiedPathWithColumnNames(path, columnNames);

    public void SetTypfiedPathWithColumnNames(TypifiedPath path, MetaDataset metaDataset) => SetTypifiedPathWithColumnNames(path, metaDataset);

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
                res.AddError(new InvalidPropertyValueError(fieldName, "Please enter a valid folder name."));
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
