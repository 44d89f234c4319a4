/*
 * A text box for entering a file path, with a browse part that opens an open or save dialog and a
 * second part that switches the entered path between absolute and relative to a reference path.
 * The template and its parts come from resources; the browse, clear, icon and placeholder parts
 * are looked up by name, and each helper that touches them first calls ApplyTemplate. Text set
 * before the control loads is held in pendingText and applied in OnLoaded. PathChanged is raised
 * only on Enter or after a dialog returns a path, not on every keystroke.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed class FilePathTextBox:TextBox
{
	private string filter=string.Empty;

	private string defaultExtension=ResourceStrings.ResolveString(548575952);

	private bool isSaveMode;

	private string dialogTitle=ResourceStrings.ResolveString(548664338);

	private bool allowWildcards;

	private bool checkExists=true;

	private bool allowNewFile=true;

	private string defaultPath=string.Empty;

	private readonly ImageSource absolutePathIcon=ResourceLoader.GetImage(ResourceStrings.ResolveString(548575990));

	private readonly ImageSource relativePathIcon=ResourceLoader.GetImage(ResourceStrings.ResolveString(548575971));

	private Border browseButton;

	private Border clearButton;

	/// <summary>
	/// While true, OnTextChanged skips the base call, so the TextChanged event is not raised;
	/// OnLoaded sets it around applying pendingText.
	/// </summary>
	private bool suppressTextChanged;

	/// <summary>
	/// Path that relative paths are resolved against; its directory, not the path itself, is
	/// combined with relative text.
	/// </summary>
	private string referencePath=string.Empty;

	/// <summary>
	/// Holds text passed to SetPathText before IsLoaded is true; emptied once OnLoaded applies it.
	/// </summary>
	private string pendingText=string.Empty;

	private bool showClearButton=true;

	public FilePathTextBox()
	{Template=(ControlTemplate)FindResource(ResourceStrings.ResolveString(548575888));Loaded+=OnLoaded;}

	public string Filter
	{get
	{return filter;}

	set
	{filter=value;}
	}

	public string DefaultExtension
	{get
	{return defaultExtension;}

	set
	{defaultExtension=value;}
	}

	public bool IsSaveMode
	{get
	{return isSaveMode;}

	set
	{isSaveMode=value;}
	}

	public string DialogTitle
	{get
	{return dialogTitle;}

	set
	{dialogTitle=value;}
	}

	public bool GetAllowWildcards()
	{return allowWildcards;}

	public void SetAllowWildcards(bool value)
	{allowWildcards=value;}

	public bool GetCheckExists()
	{return checkExists;}

	public void SetCheckExists(bool value)
	{checkExists=value;}

	public bool GetAllowNewFile()
	{return allowNewFile;}

	public void SetAllowNewFile(bool value)
	{allowNewFile=value;}

	public string GetDefaultPath()
	{return defaultPath;}

	public void SetDefaultPath(string value)
	{defaultPath=value;}

	/// <summary>
	/// The pending text is written with TextChanged suppressed, so listeners do not see the initial
	/// value as a user edit.
	/// </summary>
	private void OnLoaded(object sender,RoutedEventArgs e)
	{if(!string.IsNullOrEmpty(pendingText))
	{suppressTextChanged=true;base.Text=pendingText;suppressTextChanged=false;pendingText=string.Empty;}
	}

	/// <summary>
	/// Either part may be missing from the template; each handler and tooltip is attached only when
	/// GetTemplateChild finds it.
	/// </summary>
	public override void OnApplyTemplate()
	{browseButton=(Border)GetTemplateChild(ResourceStrings.ResolveString(548575929));if(browseButton!=null)
	{browseButton.MouseLeftButtonUp+=BrowseButton_MouseLeftButtonUp;browseButton.ToolTip=ResourceStrings.ResolveString(548575904);}
	clearButton=(Border)GetTemplateChild(ResourceStrings.ResolveString(548575811));if(clearButton!=null)
	{clearButton.MouseLeftButtonUp+=ClearButton_MouseLeftButtonUp;clearButton.ToolTip=ResourceStrings.ResolveString(548575850);}
	UpdatePathIcon();UpdatePlaceholder();base.OnApplyTemplate();}

	/// <summary>
	/// The hint the box shows while it holds no text, in the template's placeholder part over the text.
	/// </summary>
	public string PlaceholderText
	{get{return placeholderText;}set{placeholderText=value??string.Empty;UpdatePlaceholder();}}

	private string placeholderText=string.Empty;

	/// <summary>
	/// The hint is visible only when the box is empty and the placeholder is non-empty.
	/// </summary>
	private void UpdatePlaceholder()
	{if(GetTemplateChild("PART_Placeholder") is TextBlock hint)
	{hint.Text=placeholderText;hint.Visibility=string.IsNullOrEmpty(Text)&&placeholderText.Length>0?Visibility.Visible:Visibility.Collapsed;}
	}

	/// <summary>
	/// F4 acts like the browse part unless the box is read-only; Return raises PathChanged. Both
	/// keys still reach the base handler.
	/// </summary>
	protected override void OnKeyDown(KeyEventArgs e)
	{switch(e.Key)
	{case Key.F4:
	if(!IsReadOnly)ChoosePath();break;case Key.Return:
	RaisePathChanged(EventArgs.Empty);break;}

	base.OnKeyDown(e);}

	protected override void OnTextChanged(TextChangedEventArgs e)
	{UpdatePathIcon();UpdatePlaceholder();if(!suppressTextChanged)
	{base.OnTextChanged(e);}
	}

	/// <summary>
	/// An empty box opens the dialog at the default path. A cancelled dialog returns an empty
	/// result, and the text and PathChanged are left untouched.
	/// </summary>
	public void ChoosePath()
	{string path=((string.IsNullOrEmpty(GetTrimmedText()))?GetDefaultPath():GetTrimmedText());string text=ShowFileDialog(isSaveMode,ShowClearButton,GetReferencePath(),filter,defaultExtension,path,checkExists,allowNewFile,dialogTitle,Window.GetWindow(this));if(!string.IsNullOrEmpty(text))
	{SetPathText(text);RaisePathChanged(EventArgs.Empty);}
	}

	/// <summary>
	/// Converts the text in place. Rooted text becomes relative only when both paths share a drive.
	/// Relative text is combined with the reference directory and normalised through Uri; for
	/// example, reference C:\proj\a.cfg and text data\x.txt give C:\proj\data\x.txt. Empty text, a
	/// text with a particular prefix, and any failed check leave the text unchanged.
	/// </summary>
	private void TogglePathMode()
	{if(string.IsNullOrEmpty(GetTrimmedText()))
	{return;}

	if(string.IsNullOrEmpty(GetReferencePath()))
	{MessageDialogs.ShowError(ResourceStrings.ResolveString(548575750),this);return;}

	if(FileSystemUtil.PathIsUNC(GetTrimmedText())||FileSystemUtil.PathIsUNC(GetReferencePath()))
	{MessageDialogs.ShowError(ResourceStrings.ResolveString(548575728),this);return;}

	if(!IsValidPath(GetTrimmedText(),GetAllowWildcards()))
	{MessageDialogs.ShowError(ResourceStrings.ResolveString(548575673),this);return;}

	if(GetTrimmedText().StartsWith(ResourceStrings.ResolveString(548575564)))
	{return;}

	try
	{if(Path.IsPathRooted(GetTrimmedText()))
	{string drivePath=FileSystemUtil.GetDrivePath(GetReferencePath());string drivePath2=FileSystemUtil.GetDrivePath(GetTrimmedText());if(!StringUtil.AreStringsEqualCaseInsensitive(drivePath,drivePath2))
	{MessageDialogs.ShowError(ResourceStrings.ResolveString(548575555),this);return;}

	SetPathText(PathRelativizer.ComputeRelativePath(GetTrimmedText(),GetReferencePath()));}
	else
	{Uri uri=new Uri(Path.Combine(Path.GetDirectoryName(GetReferencePath()),GetTrimmedText()));string value=Uri.UnescapeDataString(uri.AbsolutePath);SetPathText(value.Replace('/','\\'));}
	}

	catch(UriFormatException)
	{MessageDialogs.ShowError(ResourceStrings.ResolveString(548575453),this);}

	catch(Exception ex)
	{MessageDialogs.ShowError(ex.Message,this);}
	}

	public string GetReferencePath()
	{return referencePath;}

	public void SetReferencePath(string value)
	{referencePath=value;UpdatePathIcon();}

	public string GetTrimmedText()
	{return base.Text.Trim();}

	public void SetPathText(string value)
	{if(base.IsLoaded)
	{base.Text=value;}

	else
	{pendingText=value;}
	}

	public bool ShowClearButton
	{get
	{return showClearButton;}

	set
	{showClearButton=value;UpdateClearButton();}
	}

	/// <summary>
	/// The relative icon shows only when a reference path is set and the text is non-empty, valid
	/// and not rooted; every other case shows the absolute icon.
	/// </summary>
	private void UpdatePathIcon()
	{ImageSource source=((string.IsNullOrEmpty(GetReferencePath())||string.IsNullOrEmpty(GetTrimmedText())||!IsValidPath(GetTrimmedText(),GetAllowWildcards())||Path.IsPathRooted(GetTrimmedText()))?absolutePathIcon:relativePathIcon);ApplyTemplate();Image image=(Image)GetTemplateChild(ResourceStrings.ResolveString(548575469));if(image!=null)
	{image.Source=source;}
	}

	/// <summary>
	/// The clear part stays hidden in read-only mode even when ShowClearButton is true.
	/// </summary>
	private void UpdateClearButton()
	{ApplyTemplate();if(clearButton!=null)
	{WpfUtil.SetVisibility(ShowClearButton&&!base.IsReadOnly,clearButton);}
	}

	/// <summary>
	/// Empty text passes when not required, because IsValidPath accepts an empty string. On failure
	/// the callback runs first, then focus moves here and the error is shown.
	/// </summary>
	public bool ValidateInput(bool required,Action onInvalid)
	{if(required&&string.IsNullOrEmpty(GetTrimmedText()))
	{onInvalid?.Invoke();Focus();MessageDialogs.ShowError(ResourceStrings.ResolveString(548634586),this);return false;}

	if(!IsValidPath(GetTrimmedText(),GetAllowWildcards()))
	{onInvalid?.Invoke();Focus();MessageDialogs.ShowError(ResourceStrings.ResolveString(548575372),this);return false;}

	return true;}

	public bool GetReadOnly()
	{return base.IsReadOnly;}

	/// <summary>
	/// The browse and clear parts follow the read-only state. The clear part also respects
	/// showClearButton.
	/// </summary>
	public void SetReadOnly(bool value)
	{base.IsReadOnly=value;ApplyTemplate();if(browseButton!=null)
	{WpfUtil.SetVisibility(!value,browseButton);}
	if(clearButton!=null)
	{WpfUtil.SetVisibility(!value&&showClearButton,clearButton);}
	}

	public void SetBackgroundBrush(Brush brush)
	{ApplyTemplate();if(GetTemplateChild(ResourceStrings.ResolveString(548572697))is Border border)
	{border.Background=brush;}
	}

	public event EventHandler PathChanged;

	protected void RaisePathChanged(EventArgs e)
	{PathChanged?.Invoke(this,e);}

	/// <summary>
	/// With makeRelative, a relative start path is first resolved against basePath's directory so
	/// the dialog opens at the real location. Any error there is ignored and the path is passed on
	/// as given. The chosen file is then converted back with TryGetRelativePath.
	/// </summary>
	public static string ShowFileDialog(bool saveMode,bool makeRelative,string basePath,string fileFilter,string extension,string path,bool mustExist,bool canCreateNew,string title,Window owner)
	{if(makeRelative&&!string.IsNullOrEmpty(path)&&!string.IsNullOrEmpty(basePath))
	{try
	{if(IsValidPath(path,false)&&!Path.IsPathRooted(path)&&!FileSystemUtil.PathIsUNC(path)&&!FileSystemUtil.PathIsUNC(basePath)&&!path.StartsWith(ResourceStrings.ResolveString(548575564)))
	{Uri uri=new Uri(Path.Combine(Path.GetDirectoryName(basePath),path));path=Uri.UnescapeDataString(uri.AbsolutePath);path=path.Replace('/','\\');}
	}

	catch(Exception)
	{}
	}

	string text=((saveMode)?FileDialogService.ShowSaveFile(title,fileFilter,extension,path,canCreateNew,owner):FileDialogService.ShowOpenFile(title,fileFilter,extension,path,mustExist,owner));if(!string.IsNullOrEmpty(text)&makeRelative)
	{text=PathRelativizer.TryGetRelativePath(text,basePath);}

	return text;}

	/// <summary>
	/// '?' is always rejected; '*' only when wildcards are not allowed. For example, *.txt is valid
	/// only with wildcardsAllowed true.
	/// </summary>
	public static bool IsValidPath(string path,bool wildcardsAllowed)
	{bool flag=path.IndexOfAny(Path.GetInvalidPathChars())<0&&path.IndexOf('?')<0;if(flag&&!wildcardsAllowed)
	{flag=path.IndexOf('*')<0;}

	return flag;}

	private void BrowseButton_MouseLeftButtonUp(object sender,MouseButtonEventArgs e)
	{ChoosePath();}

	/// <summary>
	/// The clear part does not empty the box; it runs TogglePathMode.
	/// </summary>
	private void ClearButton_MouseLeftButtonUp(object sender,MouseButtonEventArgs e)
	{TogglePathMode();}
}
