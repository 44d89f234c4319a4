using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.Controls;

/// <summary>
/// Edits a file <see cref="TypifiedPath"/> (see <see cref="TypifiedPathControlBase"/>); the browse button opens the
/// open-file dialog with Filter, DefaultExt and DialogTitle. A path picked inside the project's folder is stored
/// relative to ProjectFilePath. ShowOpenButton adds a button that opens the file.
/// </summary>
public class TypifiedFilePathControl : TypifiedPathControlBase
    {
    #region -- Child UI Controls

    private readonly Button _btnOpen;

    #endregion

    #region -- Control State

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

    public TypifiedFilePathControl() : base(1)
        {
        _btnOpen = new Button { Content = "Open", Margin = new Thickness(4, 0, 0, 0), Visibility = Visibility.Collapsed };
        _btnOpen.Click += btnOpen_Click;
        Grid.SetColumn(_btnOpen, 3);
        _layout.Children.Add(_btnOpen);
        }

    #endregion

    #region -- Properties

    public string Filter { get; set; } = "All files (*.*)|*.*";

    public string DialogTitle { get; set; } = "Open";

    public string DefaultExt { get; set; } = string.Empty;

    /// <summary>
    /// When set, the browse button opens the save-file dialog instead of the open-file dialog (as FileTextBox.UseSaveDialog).
    /// </summary>
    public bool UseSaveDialog { get; set; }

    /// <summary>
    /// The folder the browse dialog starts in while the box is empty (the play-sound editor gives the system sounds folder).
    /// </summary>
    public string DefaultInitialPath { get; set; } = string.Empty;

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

    #region -- TypifiedPathControlBase

    protected override bool IsFolder => false;

    protected override string InvalidPathMessage => "Please enter a valid file name.";

    protected override void OnPathTypeChanged()
        {
        base.OnPathTypeChanged();
        OnTypifiedPathChanged(EventArgs.Empty);
        }

    protected override void OnPathValueChanged()
        {
        base.OnPathValueChanged();
        OnTypifiedPathChanged(EventArgs.Empty);
        }

    protected override string ValueToStore(TypifiedPath path, string text) =>
        AllowAutoFormat && path.Type == TypifiedPathType.Path ? text.Trim() : text;

    protected override void Browse()
        {
        string initialPath = _txtPath.Text.Trim();
        if (string.IsNullOrEmpty(initialPath)) {
            initialPath = DefaultInitialPath;
            }
        string file = FileTextBox.ShowFileDialog(UseSaveDialog, true, ProjectFilePath, DefaultExt, Filter, initialPath, true, true, DialogTitle, Window.GetWindow(this));
        if (!string.IsNullOrEmpty(file)) {
            _txtPath.Text = file; // raises the change through txtPath_TextChanged
            }
        }

    #endregion

    #region -- Event Handlers

    private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
        _openCallback?.Invoke(_openProject, _openModule?.Parameters);
        Open?.Invoke(this, e);
        }

    #endregion

    #region -- Methods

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
    /// Shows the file of a literal path in the system's file browser; a relative path is taken from the project's folder.
    /// </summary>
    public void OpenFileLocation()
        {
        var path = TypifiedPath;
        if (path == null || path.Type != TypifiedPathType.Path || string.IsNullOrWhiteSpace(path.Value)) {
            return;
            }
        string file = path.Value.Trim();
        if (!Path.IsPathRooted(file) && !string.IsNullOrEmpty(ProjectFilePath)) {
            file = Path.Combine(Path.GetDirectoryName(ProjectFilePath), file);
            }
        file.ExploreFile();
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
