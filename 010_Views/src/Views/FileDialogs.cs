using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Views
{
	/// <summary>
	/// A FilePath TextBox, with options to "browse" for a location.
	/// Is also Morph Project Path aware, and will resolve relative paths. Will refuse to continue if FilePath is invalid, with error alerts
	/// </summary>
	internal sealed class FileDialogs : TextBox
	{
		private string defaultExtension = string.Empty;
		private string extensionsFilter = Localization.TextOk;
		private bool isSaveDialog;
		private string browseTitle = Localization.TextOk;
		private bool allowWildcards;
		private bool checkExists = true;
		private bool relativePaths = true;
		private Project myProject;
		ImageSource myOkImage = ImageLoader.FromRelativePath("RedButton.png");
		ImageSource myErrorImage = ImageLoader.FromRelativePath("RedButtonExclam.png");
		/// <summary>
		/// ctor
		/// </summary>
		public FileDialogs()
		{
			this.Template = (ControlTemplate) this.FindResource("morphTextBox");
		}
		/// <summary>
		/// The default extension if none is entered
		/// </summary>
		public string DefaultExtension
		{
			get { return defaultExtension; }
			set { defaultExtension = value; }
		}
		/// <summary>
		/// The extensions to filter
		/// </summary>
		public string ExtensionsFilter
		{
			get { return extensionsFilter; }
			set { extensionsFilter = value; }
		}
		/// <summary>
		/// Should the save dialog be used when browsing - choose a file/folder to save
		/// </summary>
		public bool IsSaveDialog
		{
			get { return isSaveDialog; }
			set { isSaveDialog = value; }
		}
		/// <summary>
		/// The title to use when browsing
		/// </summary>
		public string BrowseTitle
		{
			get { return browseTitle; }
			set { browseTitle = value; }
		}
		/// <summary>
		/// Are wildcards ('*') allowed in the path
		/// </summary>
		public bool AllowWildcards()
		{
			return allowWildcards;
		}
		public void SetAllowWildcards(bool v)
		{
			allowWildcards = v;
		}
		/// <summary>
		/// Is passed to the open dialog when browsing
		/// </summary>
		public bool CheckExists()
		{
			return checkExists;
		}
		public void SetCheckExists(bool v)
		{
			checkExists = v;
		}
		/// <summary>
		/// The template parts may be missing. Each handler is wired only when its border exists, so
		/// a template without them still works.
		/// </summary>
		public override void OnApplyTemplate()
		{
			Border browseBorder = (Border)this.GetTemplateChild(ResourceStrings.Lookup(1419658239));
			if (browseBorder != null)
			{
				browseBorder.MouseLeftButtonUp += (s, e) => Browse();
				browseBorder.ToolTip = ResourceStrings.Lookup(1419658134);
			}
			Border convertBorder = (Border)this.GetTemplateChild(ResourceStrings.Lookup(1419658161));
			if (convertBorder != null)
			{
				convertBorder.MouseLeftButtonUp += ConvertBorder_MouseLeftButtonUp;
				convertBorder.ToolTip = ResourceStrings.Lookup(1419658312);
			}
			// Sets the image once the template is applied; later updates happen through
			// OnTextChanged and SetProject.
			updateButtonImage();
			base.OnApplyTemplate();
		}
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// F4 opens the browse dialog. Return raises PathCheckFinished without validating the
			// path.
			if (e.Key == Key.F4)
			{
				Browse();
			}
			else if (e.Key == Key.Return)
			{
				OnPathCheckFinished(EventArgs.Empty);
			}
			base.OnKeyDown(e);
		}
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			updateButtonImage();
			base.OnTextChanged(e);
		}
		/// <summary>
		/// Shows the open or save dialog and takes over the chosen path
		/// </summary>
		public void Browse()
		{
			// An empty or cancelled result leaves the text unchanged and raises no event.
			string path = BrowseForPath(IsSaveDialog, RelativePaths, ProjectFilePath(), DefaultExtension, ExtensionsFilter, TextValue(), CheckExists(), BrowseTitle);
			if (!string.IsNullOrEmpty(path))
			{
				SetTextValue(path);
				OnPathCheckFinished(EventArgs.Empty);
			}
		}
		/// <summary>
		/// Switches the path between its relative and its absolute form
		/// </summary>
		private void ConvertPath()
		{
			// Each check below returns before any conversion. Empty text does nothing. A missing
			// project shows an error, because relative paths need a base. UNC paths on either side
			// are left as they are.
			if (string.IsNullOrEmpty(TextValue()))
			{
				return;
			}
			if (string.IsNullOrEmpty(ProjectFilePath()))
			{
				MessageService.ShowError(ResourceStrings.Lookup(1419658348), null);
				return;
			}
			if (FileSystemUtil.PathIsUNC(TextValue()) || FileSystemUtil.PathIsUNC(ProjectFilePath()))
			{
				return;
			}
			if (!IsValidPath(TextValue(), AllowWildcards()))
			{
				MessageService.ShowError(ResourceStrings.Lookup(1419658438), null);
				return;
			}
			// Text with this prefix is left as entered and never converted.
			if (TextValue().StartsWith(ResourceStrings.Lookup(1419658481)))
			{
				return;
			}
			try
			{
				// Toggles the form. A rooted path becomes relative to the project file, and
				// anything else is resolved against the project's directory. For example, with the
				// project at C:\p\a.prj, "data\x.csv" becomes C:/p/data/x.csv.
				if (Path.IsPathRooted(TextValue()))
				{
					SetTextValue(PathUtil.ToRelative(TextValue(), ProjectFilePath()));
				}
				else
				{
					// Uri collapses ".." segments. AbsolutePath is percent-escaped and uses
					// forward slashes, so it is unescaped to give back spaces and similar
					// characters.
					Uri absolute = new Uri(Path.Combine(Path.GetDirectoryName(ProjectFilePath()), TextValue()));
					SetTextValue(Uri.UnescapeDataString(absolute.AbsolutePath));
				}
			}
			catch (UriFormatException)
			{
				MessageService.ShowError(ResourceStrings.Lookup(1419658488), null);
			}
			catch (Exception ex)
			{
				MessageService.ShowError(ex.Message, null);
			}
		}
		/// <summary>
		/// The project whose file path relative paths are resolved against
		/// </summary>
		public Project GetProject()
		{
			return myProject;
		}
		public void SetProject(Project value)
		{
			myProject = value;
			updateButtonImage();
		}
		/// <summary>
		/// The file path of the project, or an empty string if there is no project
		/// </summary>
		public string ProjectFilePath()
		{
			if (myProject == null)
			{
				return string.Empty;
			}
			return myProject.FilePath;
		}
		/// <summary>
		/// The text value of the 'norm' text ie. what's on the screen
		/// </summary>
		public string TextValue()
		{
			// Leading and trailing whitespace is ignored by every check and conversion here.
			return Text.Trim();
		}
		/// <summary>
		/// Set the text value of the 'norm' which is what's edited on the screen
		/// </summary>
		/// <param name="v"></param>
		public void SetTextValue(string v)
		{
			Text = v;
		}
		/// <summary>
		/// Are browsed paths made relative to the project, and is the relative/absolute switch shown
		/// </summary>
		public bool RelativePaths
		{
			get { return relativePaths; }
			set { relativePaths = value; updateConvertButtonVisibility(); }
		}
		/// <summary>
		/// Occurs when a path is confirmed with Enter or picked by browsing
		/// </summary>
		public event EventHandler PathCheckFinished;
		/// <summary>
		/// The second image is shown only when a project is set and the text is a valid, non-rooted
		/// path. Every other case, including empty text, shows the first image.
		/// </summary>
		void updateButtonImage()
		{
			ImageSource newSource = string.IsNullOrEmpty(ProjectFilePath()) || string.IsNullOrEmpty(TextValue()) || !IsValidPath(TextValue(), AllowWildcards()) || Path.IsPathRooted(TextValue()) ?
				myOkImage :
				myErrorImage;
			// Forces the template to be applied so the image part exists even before the control
			// is first laid out.
			this.ApplyTemplate();
			Image i = (Image)GetTemplateChild("warningImageControl");
			if (i != null)
			{
				i.Source = newSource;
			}
		}
		void updateConvertButtonVisibility()
		{
			this.ApplyTemplate();
			Border b = (Border)GetTemplateChild(ResourceStrings.Lookup(1419658161));
			if (b != null)
			{
				WpfUtil.SetVisibility(RelativePaths, new UIElement[] { b });
			}
		}
		/// <summary>
		/// With verifyVisibility false, empty text passes the first check and is then judged by
		/// IsValidPath alone. actionOnError runs before focus moves and before the error is shown.
		/// </summary>
		public bool VerifyReferencesExistence(bool verifyVisibility, Action actionOnError)
		{
			if (verifyVisibility && string.IsNullOrEmpty(this.TextValue()))
			{
				if (actionOnError!=null)
				{
					actionOnError();
				}
				this.Focus();
				MessageService.ShowError(Localization.TextCap(Strings.ID_PathBoxEmpty), null);
				return false;
			}
			if (!IsValidPath(TextValue(), AllowWildcards()))
			{
				if (actionOnError != null)
				{
					actionOnError();
				}
				this.Focus();
				MessageService.ShowError(Localization.TextCap(Strings.ID_PathBoxIncorrectFormatNotResolved), null);
				return false;
			}
			return true;
		}
		private void OnPathCheckFinished(EventArgs e)
		{
			PathCheckFinished?.Invoke(this, e);
		}
		/// <summary>
		/// Shows the open or save dialog, optionally resolving the current relative path first and making the result relative to the project
		/// </summary>
		public static string BrowseForPath(bool isSaveDialog, bool relativePaths, string projectPath, string defaultExtension, string extensionsFilter, string currentPath, bool checkExists, string browseTitle)
		{
			string result = null;
			if (isSaveDialog)
			{
				// The save dialog ignores the current path.
				result = FileDialogs2.ShowSave(browseTitle, defaultExtension, extensionsFilter, null, true, null);
			}
			else
			{
				// Resolves a relative current path to an absolute one so the open dialog starts in
				// the right place. Any failure is swallowed and the dialog gets the unresolved
				// path.
				if (relativePaths && !string.IsNullOrEmpty(currentPath) && !string.IsNullOrEmpty(projectPath))
				{
					try
					{
						if (IsValidPath(currentPath, false) && !Path.IsPathRooted(currentPath) && !FileSystemUtil.PathIsUNC(currentPath) && !FileSystemUtil.PathIsUNC(projectPath) && !currentPath.StartsWith(ResourceStrings.Lookup(1419658481)))
						{
							Uri absolute = new Uri(Path.Combine(Path.GetDirectoryName(projectPath), currentPath));
							currentPath = Uri.UnescapeDataString(absolute.AbsolutePath);
						}
					}
					catch (Exception)
					{
					}
				}
				result = FileDialogs2.ShowOpen(browseTitle, defaultExtension, extensionsFilter, currentPath, checkExists, null);
			}
			if (!string.IsNullOrEmpty(result) & relativePaths)
			{
				// A chosen path is made relative only when it lies inside the project; otherwise
				// it stays as returned.
				result = PathUtil.ToRelativeIfInProject(result, projectPath);
			}
			return result;
		}
		/// <summary>
		/// Checks that the path holds no invalid characters and no '?', and no '*' unless wildcards are allowed
		/// </summary>
		public static bool IsValidPath(string path, bool allowWildcards)
		{
			// '?' is always rejected. '*' is rejected unless wildcards are allowed, so "*.csv"
			// passes only with allowWildcards set.
			bool ok = path.IndexOfAny(Path.GetInvalidPathChars()) < 0 && path.IndexOf('?') < 0;
			if (ok && !allowWildcards)
			{
				ok = path.IndexOf('*') < 0;
			}
			return ok;
		}
		private void ConvertBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ConvertPath();
		}
	}
}
