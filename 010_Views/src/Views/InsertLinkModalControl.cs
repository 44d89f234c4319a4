/*
 * Provides a text box for a file reference that can be shown relative to the current project's
 * file or as an absolute path. Its template supplies a link icon and two clickable borders: one
 * opens a file dialog through Browse, and the other switches the text between relative and
 * absolute form. Path changes reach callers through a private handler list that is raised when
 * Browse accepts a file or when Return is pressed. Typing and SetProject both refresh the link
 * icon, which shows a chain only for a valid relative path while a project path is known.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using System.Windows.Documents;
using Morph.CSContracts.Util;

namespace Views
{
     internal sealed class InsertLinkModalControl : TextBox
     {
          String dialogTitle;
          String defaultExtension;
          Boolean saveMode;
          String dialogFilter;
          Project project;
          /// <summary>
          /// Private handler list for path changes, reached through AddPathChanged and
          /// RemovePathChanged and raised by OnTextWilChange.
          /// </summary>
          EventHandler TextWilChange;
          /// <summary>
          /// When true, Browse turns paths inside the project's folder into relative ones, and the
          /// switching border is shown.
          /// </summary>
          Boolean bAutoChangeReferenceToRelativeIfPossible = true;

          public InsertLinkModalControl()
          {
               // FindResource throws if "ilmcTemplate" cannot be found in the resources reachable
               // from this control, so construction depends on it.
               this.Template = (ControlTemplate)FindResource("ilmcTemplate");
               DialogTitle = "Browse for data file";
               SaveMode = false;
               DialogFilter = "Reference";
          }
          public String DialogTitle { get => dialogTitle; set => dialogTitle = value; }
          public String DefaultExtension { get => defaultExtension; set => defaultExtension = value; }
          public Boolean SaveMode { get => saveMode; set => saveMode = value; }
          public String DialogFilter { get => dialogFilter; set => dialogFilter = value; }
          public override void OnApplyTemplate()
          {
               Border hyperlinkBorder = (Border)GetTemplateChild("HyperlinkBorder");
               if (hyperlinkBorder != null)
               {
                    // A click on this border opens the file dialog, the same as pressing F4.
                    hyperlinkBorder.MouseLeftButtonUp += (e, v) => Browse();
                    hyperlinkBorder.ToolTip = "Open link (Ctrl+L) ";
               }

               Border browseBorder = (Border)GetTemplateChild("BrowseBorder");
               if (browseBorder != null)
               {
                    // A click here switches the text between relative and absolute form.
                    browseBorder.MouseLeftButtonUp += (e, v) => ConditionalUpdateSingleHyperlink();
                    browseBorder.ToolTip = "Browse";
               }

               // Sets the icon once the template parts exist, before the base call.
               UpdateLinkImage();
               base.OnApplyTemplate();
          }
          protected override void OnKeyDown(KeyEventArgs e)
          {
               if (e.Key == Key.F4)
               {
                    Browse();
               }
               else if (e.Key == Key.Return)
               {
                    // Return raises the path-changed event without changing the text.
                    OnTextWilChange(EventArgs.Empty);
               }

               // Runs for every key, so F4 and Return also get normal text box handling.
               base.OnKeyDown(e);
          }
          protected override void OnTextChanged(TextChangedEventArgs e)
          {
               // Each edit, including SetPathText, can change whether the path counts as a valid
               // relative link.
               UpdateLinkImage();
               base.OnTextChanged(e);
          }
          public void Browse()
          {
               String candidatePath = null;
               // Save mode uses a dialog helper that gets no start directory; otherwise the dialog
               // starts from the current text.
               if (SaveMode)
               {
                    candidatePath = FileDialog.LaunchOpenFileDialogWithTwoLevelUpAndSecondLevelFilter(DialogFilter, DialogTitle, DefaultExtension, null, true, null);
               }
               else
               {
                    candidatePath = FileDialog.LaunchOpenFileDialogWithStartDirComponent(DialogFilter, DialogTitle, DefaultExtension, GetPathText(), null);
               }

               if (!String.IsNullOrEmpty(candidatePath))
               {
                    // Converts only when a project path exists, neither path is UNC, the pick does
                    // not start with the excluded prefix, and it lies under the project's folder
                    // compared case-insensitively.
                    if (AutoChangeReferenceToRelativeIfPossible
                        && !String.IsNullOrEmpty(GetProjectPath())
                        && !FileSystemUtil.PathIsUNC(candidatePath)
                        && !FileSystemUtil.PathIsUNC(GetProjectPath())
                        && !candidatePath.StartsWith(StringTable.Get(-891091094))
                        && StringUtil.StringStartsWithCaseInsensitive(candidatePath, Path.GetDirectoryName(GetProjectPath())))
                    {
                         // Figure out the relative path.
                         try
                         {
                              candidatePath = MakeRelativePath(candidatePath);
                         }
                         catch (UriFormatException) { }
                    }
                    SetPathText(candidatePath);
                    // Raised only when the dialog returned a path; cancelling leaves the text and
                    // handlers untouched.
                    OnTextWilChange(EventArgs.Empty);
               }

          }
          Boolean ValidatePath()
          {
               // True when the trimmed text contains none of the characters that Path reports as
               // invalid; empty text passes.
               return GetPathText().IndexOfAny(Path.GetInvalidPathChars()) < 0;
          }
          /// <summary>
          /// Does nothing for empty text or UNC paths, and shows a message when the project is
          /// unsaved or the text has invalid characters.
          /// </summary>
          void ConditionalUpdateSingleHyperlink()
          {
               if (String.IsNullOrEmpty(GetPathText()))
               {
                    return;
               }

               if (String.IsNullOrEmpty(GetProjectPath()))
               {
                    DialogService.ShowMessage("Project is not saved to disk. First save the project or type the full path to the reference file.", null);
                    return;
               }

               // Bail on UNC paths
               if (FileSystemUtil.PathIsUNC(GetPathText()) || FileSystemUtil.PathIsUNC(GetProjectPath()))
               {
                    return;
               }

               if (!ValidatePath())
               {
                    DialogService.ShowMessage("Reference contains invalid path characters.", null);
                    return;
               }

               if (GetPathText().StartsWith(StringTable.Get(-891091094)))
               {
                    return;
               }
               try
               {
                    // Example with project C:\Work\p.x: the rooted "C:\Work\data\a.csv" becomes
                    // "data\a.csv", and "data\a.csv" is combined with C:\Work, unescaped from the
                    // URI's AbsolutePath and normalized back to "C:\Work\data\a.csv". Unlike
                    // Browse, this path does not check that the file is under the project folder.
                    if (Path.IsPathRooted(GetPathText()))
                    {
                         SetPathText(MakeRelativePath(GetPathText()));
                    }
                    else
                    {
                         Uri newUri = new Uri(Path.Combine(Path.GetDirectoryName(GetProjectPath()), GetPathText()));
                         SetPathText(Path.GetFullPath(Uri.UnescapeDataString(newUri.AbsolutePath)));
                    }
               }
               catch (UriFormatException) { }
          }
          public Project GetProject()
          {
               return project;
          }
          public void SetProject(Project newProject)
          {
               this.project = newProject;
               UpdateLinkImage();
          }
          public String GetProjectPath()
          {
               // Without a project the empty string makes every relative-path feature treat the
               // project as unsaved.
               if (project == null)
               {
                    return String.Empty;
               }
               return project.FilePath;
          }
          public String GetPathText()
          {
               // All readers see the text without leading or trailing whitespace, while
               // SetPathText stores the value as given.
               return Text.Trim();
          }
          public void SetPathText(String newPath)
          {
               Text = newPath;
          }

          public Boolean AutoChangeReferenceToRelativeIfPossible
          {
               get => bAutoChangeReferenceToRelativeIfPossible;
               set
               {
                    bAutoChangeReferenceToRelativeIfPossible = value;
                    UpdateBrowseBorderVisibility();

               }
          }

          private void UpdateLinkImage()
          {
               // A chain icon means there is a project path and the text is a non-empty, valid,
               // unrooted path; any other case shows the broken chain.
               ImageSource source = !String.IsNullOrEmpty(GetProjectPath())
                                       && !String.IsNullOrEmpty(GetPathText()) 
                                       && ValidatePath() 
                                       && !Path.IsPathRooted(GetPathText())
                                       ? AppContext.GetImage("chain") : AppContext.GetImage("brokenchain");
               // Forces the template to be applied so GetTemplateChild can find the image even
               // when this is called before the control is shown.
               ApplyTemplate();

               Image image = (Image)GetTemplateChild("filelinkimageview");
               if (image != null)
               {
                    image.Source = source;
               }
          }

          void UpdateBrowseBorderVisibility()
          {
               ApplyTemplate();
               Border browseBorder = (Border)GetTemplateChild("BrowseBorder");
               if (browseBorder != null)
               {
                    // Shows the switching border only while automatic relative conversion is
                    // enabled.
                    WpfUtil.SetVisibility(AutoChangeReferenceToRelativeIfPossible, new UIElement[] { browseBorder });
               }
          }
          String MakeRelativePath(String path)
          {
               // A path equal to the project file itself, ignoring case, becomes just its file
               // name.
               if (!StringUtil.AreStringsEqualCaseInsensitive(path, GetProjectPath()))
               {
                    Uri fixedUri = new Uri(path);
                    // The base URI is the project file, so relative URIs resolve against its
                    // folder: with project C:\Work\p.x and path C:\Work\data\a b.csv the result is
                    // "data/a%20b.csv", which is unescaped and given backslashes to make "data\a
                    // b.csv".
                    Uri relativeUri = (GetProjectPath() == path ? new Uri(Path.GetDirectoryName(GetProjectPath())) : new Uri(GetProjectPath())).MakeRelativeUri(fixedUri);
                    path = Uri.UnescapeDataString(relativeUri.ToString());
                    path = path.Replace('/', '\\');
               }
               else
               {
                    path = Path.GetFileName(path);
               }
               return path;
          }
          /// <summary>
          /// On failure, moreWork runs first, then the box takes focus and a message is shown; an
          /// empty path fails only when bRequired is true.
          /// </summary>
          public Boolean ValidateInput(Boolean bRequired, Action moreWork)
          {
               if (bRequired && String.IsNullOrEmpty(GetPathText()))
               {
                    moreWork?.Invoke();
                    this.Focus();
                    DialogService.ShowMessage(StringTable.Get(-891091010), null);
                    return false;
               }

               if (!ValidatePath())
               {
                    moreWork?.Invoke();
                    this.Focus();
                    DialogService.ShowMessage("Reference contains invalid path characters.", null);
                    return false;
               }
               return true;
          }
          public void AddPathChanged(EventHandler handler)
          {
               // Same lock-free combine-and-retry loop used to add handlers in CheckListPanel.
               EventHandler priorValue = TextWilChange;
               EventHandler assumed;
               do
               {
                    assumed = priorValue;
                    EventHandler desiredValue = (EventHandler)Delegate.Combine(assumed, handler);
                    priorValue = System.Threading.Interlocked.CompareExchange(ref TextWilChange, desiredValue, assumed);
               } while (priorValue != assumed);
          }
          public void RemovePathChanged(EventHandler handler)
          {
               EventHandler priorValue = TextWilChange;
               EventHandler assumed;
               do
               {
                    assumed = priorValue;
                    EventHandler desiredValue = (EventHandler)Delegate.Remove(assumed, handler);
                    priorValue = System.Threading.Interlocked.CompareExchange(ref TextWilChange, desiredValue, assumed);
               } while (priorValue != assumed);
          }
          protected void OnTextWilChange(EventArgs e)
          {
               // Does nothing when no handler is attached.
               TextWilChange?.Invoke(this, e);
          }
     }

}
