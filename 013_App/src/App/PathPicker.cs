/*
 * A text box for file paths whose template adds a browse button and a button that switches the
 * path between absolute form and a form relative to a base path. Text set before the control is
 * loaded is held back and written on Loaded without raising TextChanged. Browsing and pressing
 * Enter raise Submitted. An image part shows whether the current text counts as relative to the
 * base path, and it is refreshed whenever the text or the base path changes. The static
 * ShowFileDialog and IsValidPathText helpers need no instance.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace App;

internal sealed class PathPicker : TextBox {
  private bool isSaveMode;
  private bool allowWildcards;
  private Border browseButton;
  private Border toggleRelativeButton;
  /// <summary>
  /// True only while PathPicker_Loaded writes the pending text, so listeners of TextChanged do not
  /// see that initial fill as a user edit.
  /// </summary>
  private bool suppressTextChanged;
  private string dialogTitle = string.Empty;
  private string fileFilter = ResourceText.Get(1453151920);
  private string fileTypeLabel = ResourceText.Get(1453152086);
  private bool requireExistingFile = true;
  private bool allowNewFile = true;
  private string defaultPath = string.Empty;
  private readonly ImageSource absolutePathImage = ImageLoader.Load(ResourceText.Get(1453152093));
  private readonly ImageSource relativePathImage = ImageLoader.Load(ResourceText.Get(1453152104));
  private string basePath = string.Empty;
  /// <summary>
  /// Holds a value passed to SetPath before the control is loaded, until PathPicker_Loaded writes
  /// it into Text.
  /// </summary>
  private string pendingText = string.Empty;
  private bool showValidateButton = true;

  public PathPicker() {
    // The template is assigned in the constructor so its parts exist by the time OnApplyTemplate
    // looks them up.
    this.Template = (ControlTemplate)this.FindResource((object) ResourceText.Get(1453152007));
    this.Loaded += new RoutedEventHandler(this.PathPicker_Loaded);
  }

  public string DialogTitle
  {
    get => this.dialogTitle;
    set => this.dialogTitle = value;
  }

  public string FileFilter
  {
    get => this.fileFilter;
    set => this.fileFilter = value;
  }

  public bool GetIsSaveMode() => this.isSaveMode;

  public void SetIsSaveMode(bool value) => this.isSaveMode = value;

  public string GetFileTypeLabel() => this.fileTypeLabel;

  public void SetFileTypeLabel(string value) => this.fileTypeLabel = value;

  public bool GetAllowWildcards() => this.allowWildcards;

  public void SetAllowWildcards(bool value) => this.allowWildcards = value;

  public bool GetRequireExistingFile() => this.requireExistingFile;

  public void SetRequireExistingFile(bool value) => this.requireExistingFile = value;

  public bool GetAllowNewFile() => this.allowNewFile;

  public void SetAllowNewFile(bool value) => this.allowNewFile = value;

  public string GetDefaultPath() => this.defaultPath;

  public void SetDefaultPath(string value) => this.defaultPath = value;

  private void PathPicker_Loaded(object sender, RoutedEventArgs e) {
    if (string.IsNullOrEmpty(this.pendingText))
      return;
    this.suppressTextChanged = true;
    this.Text = this.pendingText;
    this.pendingText = string.Empty;
    this.suppressTextChanged = false;
  }

  public override void OnApplyTemplate() {
    // A template part may be missing, so its handler and tooltip are attached only when it is
    // found.
    this.browseButton = this.GetTemplateChild(ResourceText.Get(1453152030)) as Border;
    if (this.browseButton != null) {
      this.browseButton.MouseLeftButtonUp += new MouseButtonEventHandler(this.BrowseButton_MouseLeftButtonUp);
      this.browseButton.ToolTip = (object) ResourceText.Get(1453152055);
    }
    this.toggleRelativeButton = this.GetTemplateChild(ResourceText.Get(1453152200)) as Border;
    if (this.toggleRelativeButton != null) {
      this.toggleRelativeButton.MouseLeftButtonUp += new MouseButtonEventHandler(this.ToggleRelativeButton_MouseLeftButtonUp);
      this.toggleRelativeButton.ToolTip = (object) ResourceText.Get(1453152225);
    }
    this.UpdatePathTypeImage();
    base.OnApplyTemplate();
  }

  protected override void OnKeyDown(KeyEventArgs e) {
    // F4 opens the file dialog unless the box is read-only, and Enter raises Submitted; in both
    // cases the key still goes on to the base TextBox.
    if (e.Key == Key.F4 && !IsReadOnly)
      this.Browse();
    else if (e.Key == Key.Return)
      this.OnSubmitted(EventArgs.Empty);
    base.OnKeyDown(e);
  }

  protected override void OnTextChanged(TextChangedEventArgs e) {
    // The image is updated even while events are suppressed, so the icon matches text written on
    // load.
    this.UpdatePathTypeImage();
    if (this.suppressTextChanged)
      return;
    base.OnTextChanged(e);
  }

  public void Browse() {
    // The dialog starts from the current path, or from the default path when the box is empty.
    string str = string.IsNullOrEmpty(this.GetPath()) ? this.GetDefaultPath() : this.GetPath();
    string selectedPath = PathPicker.ShowFileDialog(this.GetIsSaveMode(), this.ShowValidateButton, this.GetBasePath(), this.DialogTitle, this.FileFilter, str, this.GetRequireExistingFile(), this.GetAllowNewFile(), this.GetFileTypeLabel(), Window.GetWindow((DependencyObject) this));
    // An empty result means the dialog was cancelled, so the path stays as it was and Submitted is
    // not raised.
    if (string.IsNullOrEmpty(selectedPath))
      return;
    this.SetPath(selectedPath);
    this.OnSubmitted(EventArgs.Empty);
  }

  private void ToggleRelativePath() {
    // The checks run in order: an empty path does nothing, and a missing base path, a UNC path or
    // invalid characters each show an error. Text that starts with the resource prefix is left as
    // it is.
    if (string.IsNullOrEmpty(this.GetPath()))
      return;
    if (string.IsNullOrEmpty(this.GetBasePath()))
    {
      MessageDialogs.ShowError(ResourceText.Get(1453152141), (DependencyObject) this);
    }
    else
    {
      if (FileSystemUtil.PathIsUNC(this.GetPath()) || FileSystemUtil.PathIsUNC(this.GetBasePath()))
      {
        MessageDialogs.ShowError(ResourceText.Get(1453151335), (DependencyObject) this);
      }
      else
      {
        if (!PathPicker.IsValidPathText(this.GetPath(), this.GetAllowWildcards()))
        {
          MessageDialogs.ShowError(ResourceText.Get(1453151262), (DependencyObject) this);
        }
        else
        {
          if (this.GetPath().StartsWith(ResourceText.Get(1453151427)))
            return;
          try
          {
            if (Path.IsPathRooted(this.GetPath()))
            {
              string drivePath1 = FileSystemUtil.GetDrivePath(this.GetBasePath());
              string drivePath2 = FileSystemUtil.GetDrivePath(this.GetPath());
              // Drive names are compared ignoring case, and a path on another drive cannot be made
              // relative, so it gets an error instead.
              if (!StringUtil.AreStringsEqualCaseInsensitive(drivePath1, drivePath2))
                MessageDialogs.ShowError(ResourceText.Get(1453151432), (DependencyObject) this);
              else
                this.SetPath(PathUtil.GetRelativePath(this.GetPath(), this.GetBasePath()));
            }
            else
            {
              // A relative path is resolved against the base path's folder through a file Uri,
              // then unescaped and given backslashes; e.g. base C:\proj\a.cfg with data\x.txt
              // becomes C:\proj\data\x.txt.
              Uri uri = new Uri(Path.Combine(Path.GetDirectoryName(this.GetBasePath()), this.GetPath()));
              string s = Uri.UnescapeDataString(uri.AbsolutePath);
              this.SetPath(s.Replace('/', '\\'));
            }
          }
          catch (UriFormatException)
          {
            // A malformed combined path gets its own message, and any other exception shows the
            // exception's message.
            MessageDialogs.ShowError(ResourceText.Get(1453151410), (DependencyObject) this);
          }
          catch (Exception ex)
          {
            MessageDialogs.ShowError(ex.Message, (DependencyObject) this);
          }
        }
      }
    }
  }

  public string GetBasePath() => this.basePath;

  public void SetBasePath(string value)
  {
    this.basePath = value;
    this.UpdatePathTypeImage();
  }

  /// <summary>
  /// Leading and trailing whitespace is ignored for every path check, but Text itself is not
  /// trimmed.
  /// </summary>
  public string GetPath() => this.Text.Trim();

  public void SetPath(string value)
  {
    // Before load the value only goes to pendingText, so GetPath keeps returning the old text
    // until Loaded runs.
    if (this.IsLoaded)
      this.Text = value;
    else
      this.pendingText = value;
  }

  public bool ShowValidateButton
  {
    get => this.showValidateButton;
    set
    {
      this.showValidateButton = value;
      this.UpdateValidateButtonVisibility();
    }
  }

  private void UpdatePathTypeImage()
  {
    // The relative icon shows only when the base path and the path are both non-empty, the path
    // passes IsValidPathText and it is not rooted; every other case shows the absolute icon.
    ImageSource imageSource = string.IsNullOrEmpty(this.GetBasePath()) || string.IsNullOrEmpty(this.GetPath()) || !PathPicker.IsValidPathText(this.GetPath(), this.GetAllowWildcards()) || Path.IsPathRooted(this.GetPath()) ? this.absolutePathImage : this.relativePathImage;
    // Makes sure the template parts exist even when this runs before the control is shown, for
    // example from SetBasePath.
    this.ApplyTemplate();
    if (this.GetTemplateChild(ResourceText.Get(1453151586)) is Image templateChild)
      templateChild.Source = imageSource;
  }

  private void UpdateValidateButtonVisibility()
  {
    this.ApplyTemplate();
    if (this.toggleRelativeButton == null)
      return;
    // The relative-path button is visible only when ShowValidateButton is true and the box is not
    // read-only.
    WpfUtil.SetVisibility(this.ShowValidateButton && !this.IsReadOnly, this.toggleRelativeButton);
  }

  public bool ValidatePathState(bool isRequired, Action onInvalid)
  {
    // An empty path fails only when a value is required, because IsValidPathText accepts an empty
    // string. Each failure runs the callback first, then focuses the box and shows the error.
    if (isRequired && string.IsNullOrEmpty(this.GetPath()))
    {
      if (onInvalid != null)
        onInvalid();
      this.Focus();
      MessageDialogs.ShowError(ResourceText.Get(1453151491), (DependencyObject) this);
      return false;
    }
    if (PathPicker.IsValidPathText(this.GetPath(), this.GetAllowWildcards()))
      return true;
    if (onInvalid != null)
      onInvalid();
    this.Focus();
    MessageDialogs.ShowError(ResourceText.Get(1453151527), (DependencyObject) this);
    return false;
  }

  public bool GetIsReadOnly() => this.IsReadOnly;

  public void SetReadOnlyState(bool value)
  {
    this.IsReadOnly = value;
    this.ApplyTemplate();
    // Read-only hides the browse button, and the relative-path button also stays hidden while
    // showValidateButton is false.
    if (this.browseButton != null)
      WpfUtil.SetVisibility(!value, this.browseButton);
    if (this.toggleRelativeButton == null)
      return;
    WpfUtil.SetVisibility(!value && this.showValidateButton, this.toggleRelativeButton);
  }

  public void SetBackgroundBrush(Brush background)
  {
    this.ApplyTemplate();
    if (!(this.GetTemplateChild(ResourceText.Get(1453154213)) is Border templateChild))
      return;
    templateChild.Background = background;
  }

  public event EventHandler Submitted;

  protected void OnSubmitted(EventArgs e)
  {
    // The handler is copied to a local so the null check and the call use the same delegate.
    EventHandler handler = this.Submitted;
    if (handler == null)
      return;
    handler((object) this, e);
  }

  public static string ShowFileDialog(
    bool isSaveMode,
    bool allowRelativePath,
    string basePath,
    string dialogTitle,
    string fileFilter,
    string initialPath,
    bool requireExistingFile,
    bool allowNewFile,
    string fileTypeLabel,
    Window owner)
  {
    // A relative starting path is resolved against the base path's folder so the dialog opens in
    // the right place. If resolving throws, the path is passed on as given.
    if (allowRelativePath && !string.IsNullOrEmpty(initialPath) && !string.IsNullOrEmpty(basePath))
    {
      try
      {
        if (PathPicker.IsValidPathText(initialPath, false) && !Path.IsPathRooted(initialPath) && !FileSystemUtil.PathIsUNC(initialPath) && !FileSystemUtil.PathIsUNC(basePath) && !initialPath.StartsWith(ResourceText.Get(1453151427)))
        {
          Uri uri = new Uri(Path.Combine(Path.GetDirectoryName(basePath), initialPath));
          string s = Uri.UnescapeDataString(uri.AbsolutePath);
          initialPath = s.Replace('/', '\\');
        }
      }
      catch (Exception)
      {
      }
    }
    string selectedPath = isSaveMode
      ? FileDialogFactory.ShowSaveDialog(fileTypeLabel, dialogTitle, fileFilter, initialPath, allowNewFile, owner)
      : FileDialogFactory.ShowOpenDialog(fileTypeLabel, dialogTitle, fileFilter, initialPath, requireExistingFile, owner);
    // When relative paths are allowed, the chosen file is converted to a path relative to basePath
    // before it is returned.
    if (!string.IsNullOrEmpty(selectedPath) & allowRelativePath)
      selectedPath = PathUtil.MakeRelativePath(selectedPath, basePath);
    return selectedPath;
  }

  /// <summary>
  /// A path is valid when it has no invalid path characters and no '?', and it may contain '*' only
  /// when wildcards are allowed; e.g. "*.txt" passes with true and fails with false.
  /// </summary>
  public static bool IsValidPathText(string filePath, bool allowWildCards) => filePath.IndexOfAny(Path.GetInvalidPathChars()) < 0 && filePath.IndexOf('?') < 0 && (allowWildCards || filePath.IndexOf('*') < 0);

  private void BrowseButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => this.Browse();

  private void ToggleRelativeButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => this.ToggleRelativePath();
}
