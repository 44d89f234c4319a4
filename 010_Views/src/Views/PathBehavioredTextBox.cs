using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Util;
using System.IO;
using System;

namespace Views
{
  internal sealed class PathBehavioredTextBox : TextBox
  {
    //
    // Constructor
    //

    public PathBehavioredTextBox() : base()
    {
      // The template is set in the constructor, so the template parts looked up by name exist
      // whenever the template is applied.
      Template = (ControlTemplate)FindResource("JitBehavioredTextBoxControlTemplate");
      Loaded += This_Loaded;
    }

    /// <summary>
    /// Our behaviors.
    /// </summary>
    
    public string DialogTitle { get; set; } = string.Empty;
    public string DialogFilter { get; set; } = "All files (*.*)|*.*";

    /// <summary>
    /// Chooses between the save dialog and the open dialog in ShowPathDialog.
    /// </summary>
    public bool IsSaveMode { get; set; } = false;
    public string DefaultExtension { get; set; } = string.Empty;

    public bool GetAllowWildcards()
    {
      return allowWildcards;
    }
    public void SetAllowWildcards(bool b)
    {
      allowWildcards = b;
    }

    public bool GetAllowFiles()
    {
      return allowFiles;
    }
    public void SetAllowFiles(bool b)
    {
      allowFiles = b;
    }

    public bool GetAllowFolders()
    {
      return allowFolders;
    }
    public void SetAllowFolders(bool b)
    {
      allowFolders = b;
    }

    public string GetDefaultPath()
    {
      return defaultPath;
    }
    public void SetDefaultPath(string s)
    {
      defaultPath = s;
    }


    private bool allowWildcards = false;
    private bool allowFiles = true;
    private bool allowFolders = true;
    private string defaultPath = string.Empty;

    private Border browseButton;
    private Border clearButton;

    // The Image control we use as a "typified image" shows whether or not the text
    // holds a path relative to the base directory.
    private readonly ImageSource _UncImage = ImageResources.GetImage("uncfile.ico");
    private readonly ImageSource _NotFoundImage = ImageResources.GetImage("uncfilenotfound.ico");

    private void This_Loaded(object sender, RoutedEventArgs e)
    {
      // Text set before loading is held back and applied here; markLoading suppresses the base
      // text-changed event for that assignment.
      if (!string.IsNullOrEmpty(deferredText))
      {
        markLoading = true;
        Text = deferredText;
        markLoading = false;
      }
    }

    /// <summary>
    /// Called when the template's tree is generated.
    /// </summary>
    public override void OnApplyTemplate()
    {
      // The template parts are optional; a missing part is null and simply gets no handler or
      // tooltip.
      browseButton = (Border)GetTemplateChild("DialogButtonsDockPanel");
      if(browseButton!=null)
      {
        browseButton.MouseLeftButtonUp+=DialogButtonsDockPanel_MouseLeftButtonUp;
        browseButton.ToolTip = "Browse for a file";
      }
      clearButton = (Border)GetTemplateChild("CleanupButtonBorder");
      if (clearButton != null)
      {
        clearButton.MouseLeftButtonUp += CleanupButtonBorder_MouseLeftButtonUp;
        clearButton.ToolTip = "Clear the path";
      }


      // The image is refreshed here because the text or base directory may have been set before
      // the template existed.
      UpdateTypifiedImage();

      base.OnApplyTemplate();
    }

    // Apply custom logic before calling the base event handler for "key down".
    protected override void OnKeyDown(KeyEventArgs e)
    {
      if (e.Key == Key.F4 && !IsReadOnly)
      {
        BrowseForPath();
      }
      else if (e.Key == Key.Return)
      {
        OnEnterPressed(EventArgs.Empty);
      }

      // F4 and Return run their custom handling, then still reach the base handler.
      base.OnKeyDown(e);
    }

    // Apply custom logic before calling the base event handler for "text changed".
    protected override void OnTextChanged(TextChangedEventArgs e)
    {
      // The icon updates on every change, including the deferred load, while the text-changed
      // event is suppressed during loading.
      UpdateTypifiedImage();
      if(!markLoading)
      {
        base.OnTextChanged(e);
      }
    }



    /// <summary>
    /// Present the dialog to select a file. If the user makes a selection, update the textbox.
    /// </summary>
    public void BrowseForPath()
    {
      // An empty box opens the dialog at the default path instead.
      string fileName = string.IsNullOrEmpty(GetTrimmedText()) ? GetDefaultPath() : GetTrimmedText();

      string result = ShowPathDialog(
        IsSaveMode, 
        ShowBrowseButton, 
        GetBaseDirectory(), 
        DialogTitle,
        DialogFilter, 
        fileName, 
        GetAllowFiles(), 
        GetAllowFolders(), 
        DefaultExtension, 
        Window.GetWindow(this)
      );

      // Update the controls after the dialog returns, if they haven't canceled
      if (!string.IsNullOrEmpty(result))
      {
        SetResolvedText(result);
        // A confirmed choice is treated like pressing Enter so listeners commit the new path.
        OnEnterPressed(EventArgs.Empty);
      }
    }

    private void CleanPath()
    {
      if (string.IsNullOrEmpty(GetTrimmedText())) return;

      if (string.IsNullOrEmpty(GetBaseDirectory()))
      {
        ErrorDisplay.SetMessageText("There is no matching root path so the relative path cannot be cleaned.", this);
        return;
      }
      if (FileSystemUtil.PathIsUNC(GetTrimmedText()) || FileSystemUtil.PathIsUNC(GetBaseDirectory()))
      {
        ErrorDisplay.SetMessageText("Cannot clean the path because one of the paths is a UNC path. Only drive letter paths are supported.", this);
        return;
      }
      if (!IsValidPath(GetTrimmedText(), GetAllowWildcards()))
      {
        ErrorDisplay.SetMessageText("Cannot clean the path because the path cannot be made valid. Use a simpler path.", this);
        return;
      }

      // Text starting with "{" is left untouched.
      if (GetTrimmedText().StartsWith("{"))
      {
        return;
      }

      try
      {
        if (Path.IsPathRooted(GetTrimmedText()))
        {
          // A rooted path can be made relative only when it is on the same drive as the base
          // directory, compared case-insensitively, so C:\a and c:\b qualify.
          string thisDrive = FileSystemUtil.GetDrivePath(GetBaseDirectory());
          string otherDrive = FileSystemUtil.GetDrivePath(GetTrimmedText());
          if (!StringUtil.AreStringsEqualCaseInsensitive(thisDrive, otherDrive))
          {
            ErrorDisplay.SetMessageText("Cannot clean the path because the absolute path points to a file with a different root. Cannot make the path relative.", this);
            return;
          }

          SetResolvedText(PathHelper.MakePathRelativeTo(GetTrimmedText(), GetBaseDirectory()));
        }
        else
        {
          // Replace forward slashes with back slashes. Works when things like '\..' exist embedded in the path.
          // after GetFullPath, hence Uri addition
          Uri destinationUri = new Uri(Path.Combine(Path.GetDirectoryName(GetBaseDirectory()), GetTrimmedText()));
          // The Uri step collapses "..", e.g. base C:\data\cfg.xml with text ..\in\f.csv gives
          // C:\in\f.csv; the absolute path is unescaped from %20 and forward slashes are turned
          // into backslashes.
          string result = Uri.UnescapeDataString(destinationUri.AbsolutePath);
          result = result.Replace('/', '\\');
          SetResolvedText(result);
        }
      }
      catch (UriFormatException)
      {
        ErrorDisplay.SetMessageText("Cannot clean the path because the relative path is not valid.", this);
      }
      catch (Exception ex)
      {
        ErrorDisplay.SetMessageText(ex.Message, this);
      }
    }


    private string baseDirectory = string.Empty;
    public string GetBaseDirectory()
    {
      return baseDirectory;
    }
    public void SetBaseDirectory(string s)
    {
      baseDirectory = s;
      UpdateTypifiedImage();
    }

    /// <summary>
    /// Returns the text in the (final) text box.
    /// </summary>
    public string GetTrimmedText()
    {
      return Text.Trim();
    }
    /// <summary>
    /// Sets the text in the (final) textbox.
    /// </summary>
    public void SetResolvedText(string s)
    {
      // Before loading, the text goes to deferredText and is applied by This_Loaded.
      if (IsLoaded)
      {
        Text = s;
        return;
      }
      deferredText = s;
    }

    private bool showBrowseButton = true;
    public bool ShowBrowseButton { 
      get 
      { 
        return showBrowseButton;
      } 
      set 
      { 
        showBrowseButton = value; 
        UpdateClearButtonVisibility(); 
      } 
    }

    //
    // Private methods.
    //

    void UpdateTypifiedImage()
    {
      bool showRelativeDescriptorIcon =
        !(
        string.IsNullOrEmpty(GetBaseDirectory())
        || string.IsNullOrEmpty(GetTrimmedText())
        || !IsValidPath(GetTrimmedText(), GetAllowWildcards())
        || Path.IsPathRooted(GetTrimmedText())
        );

      // The not-found icon marks a valid relative path when a base directory is set; everything
      // else gets the UNC icon.
      ImageSource sourceToUse = showRelativeDescriptorIcon ? _NotFoundImage : _UncImage;

      // Forces the template so the image part can be found even during initialization.
      ApplyTemplate();//controls may not be applied yet; as we are initializing, but we need them now
      var typImage = (System.Windows.Controls.Image)GetTemplateChild("TypifiedImage");
      if (typImage != null)
      {
        typImage.Source = sourceToUse;
      }
    }

    void UpdateClearButtonVisibility()
    {
      ApplyTemplate();
      if (clearButton != null)
      {
        WpfUtil.SetVisibility(ShowBrowseButton, clearButton);
      }
    }

    /// <summary>
    /// Makes sure the text box passes basic validation rules for having a valid path. Notifies the user
    /// of any issues in a dialog box prior to returning.
    /// </summary>
    public bool ValidatePath(bool isRequired, Action onFailureAction)
    {
      // Validate all the the control parameters.
      if (isRequired && string.IsNullOrEmpty(GetTrimmedText()))
      {
        onFailureAction?.Invoke();
        Focus();
        ErrorDisplay.SetMessageText("You must enter an absolute path or a relative path and there must be a non-bare filename in the path!", this);
        return false;
      }
      if (!IsValidPath(GetTrimmedText(), GetAllowWildcards()))
      {
        onFailureAction?.Invoke();
        Focus();
        ErrorDisplay.SetMessageText("This path is not valid!", this);
        return false;
      }

      return true;
    }

    public bool GetReadOnlyState()
    {
      return IsReadOnly;
    }
    public void SetReadOnlyState(bool b)
    {
      IsReadOnly = b;

      ApplyTemplate();
      if (browseButton != null)
      {
        WpfUtil.SetVisibility(!b, browseButton);
      }

      if (clearButton != null)
      {
        // The clear button shows only when the box is editable and the browse button is enabled.
        WpfUtil.SetVisibility(!b && showBrowseButton, clearButton);
      }
    }

    public void SetBackgroundBrush(Brush br)
    {
      ApplyTemplate();
      var tb = GetTemplateChild("RelativeIndicatorTypifiedImageBorder") as Border;
      if (tb != null)
      {
        tb.Background = br;
      }
    }

    public event EventHandler EnterPressed;
    protected void OnEnterPressed(EventArgs e)
    {
      EnterPressed?.Invoke(this, e);
    }

    public static string ShowPathDialog(bool isSaveMode, bool resolveRelativePath, string baseDirectory, string dialogTitle,
      string dialogFilter, string path, bool allowFiles, bool allowFolders, string defaultExtension, Window owner)
    {
      // Turn a path relative to the base directory into an absolute one before showing the dialog.
      if (resolveRelativePath && !string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(baseDirectory))
      {
        try
        {
          // Only valid, non-rooted, non-UNC paths that do not start with "{" are resolved against
          // the directory that holds baseDirectory.
          if (IsValidPath(path, false) && !Path.IsPathRooted(path) && !FileSystemUtil.PathIsUNC(path) && !FileSystemUtil.PathIsUNC(baseDirectory) && !path.StartsWith("{"))
          {
            Uri destinationUri = new Uri(Path.Combine(Path.GetDirectoryName(baseDirectory), path));
            path = Uri.UnescapeDataString(destinationUri.AbsolutePath);
            path = path.Replace('/', '\\');
          }
        }
        catch (Exception)
        {
          // The path might have illegal chars, just use it as it is.
        }
      }

      string result = isSaveMode
        ? FileDialogService2.ShowSaveDialog(defaultExtension, dialogTitle, dialogFilter, path, allowFolders, owner)
        : FileDialogService2.ShowOpenDialog(defaultExtension, dialogTitle, dialogFilter, path, allowFiles, owner);
      // The chosen path is turned back into a relative one where possible, so the box keeps
      // relative form.
      if (!string.IsNullOrEmpty(result) && resolveRelativePath)
      {
        result = PathHelper.MakeRelativeIfPossible(result, baseDirectory);
      }

      return result;
    }

    // Path validity information

    public static bool IsValidPath(string s, bool allowWildcards)
    {
      // '?' is always rejected; '*' is allowed only with wildcards, so "*.csv" passes only when
      // allowWildcards is true.
      bool result = (s.IndexOfAny(Path.GetInvalidPathChars()) < 0) && (s.IndexOf('?')<0);
      if (result && !allowWildcards)
      {
        result = s.IndexOf('*') < 0; //File names cannot contain file masks
      }
      return result;
    }

    private void DialogButtonsDockPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      BrowseForPath();
    }

    private void CleanupButtonBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      CleanPath();
    }

    string deferredText = string.Empty;
    bool markLoading = false;
  }
}
