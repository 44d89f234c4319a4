/*
 * Lists the folders found by a space search, each as a LinkPanel, with at most 50 files shown
 * across all folders. Each panel's click is re-raised as PathSelected and its activation as
 * PathActivated. SetFolders sets the header text and rebuilds the list. The loading methods
 * control an overlay drawn over the content grid.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Model;
using Morph.Wpf.Common.Utils;

#pragma warning disable CA1416

namespace Views;

/// <summary>
/// Displays the search results from a Morph "space" search.
/// </summary>
internal sealed partial class SpaceFolderListView : UserControl
{
  private const int MaxSpaceFilesReturned = 50;

  public event StringEventHandler? PathSelected;
  public event StringEventHandler? PathActivated;

  public SpaceFolderListView()
  {
    InitializeComponent();
  }

  public void SetFolders(string? query, FoundSpaceFolderItem[] foundEntries)
  {
    // An empty or null query shows "Searching..." in the header.
    MessageRun.Text = string.IsNullOrEmpty(query) ? "Searching..." : query;
    ShowFolderItemEntries(foundEntries);
  }

  private void ShowFolderItemEntries(FoundSpaceFolderItem[] entries)
  {
    // Remove all children
    ItemsPanel.Children.Clear();

    if (!CollectionUtil.IsListNullOrEmpty(entries))
    {
      int numFiles = 0;
      foreach (var spaceFolderItem in entries)
      {
        // Ensure no more than 50 files
        var files = spaceFolderItem.Files.AsEnumerable();
        // Only the folder that would pass the cap is cut: with 30 and 40 files, the first shows 30
        // and the second shows 50 - 30 = 20.
        if (numFiles + spaceFolderItem.Files.Length > MaxSpaceFilesReturned)
        {
          int numToTake = MaxSpaceFilesReturned - numFiles;
          files = spaceFolderItem.Files.Take(numToTake);
        }
        var resultItemCtrl = new LinkPanel();
        resultItemCtrl.SetLinkText(spaceFolderItem.Path);
        resultItemCtrl.SetItemsSource(files);
        
        ItemsPanel.Children.Add(resultItemCtrl);
        resultItemCtrl.AddClicked(RaiseItemSelected);
        resultItemCtrl.AddActivated(RaiseItemEnqueued);
        
        // Adds the folder's full count rather than the number taken, so after a cut folder
        // numFiles is at least 50 and the loop stops.
        numFiles += spaceFolderItem.Files.Length;
        if (numFiles >= MaxSpaceFilesReturned)
        {
          break;
        }
      }
      // Compares against every entry's files, including folders skipped after the break, so the
      // notice appears whenever anything was left out.
      WpfUtil.SetVisibility(entries.Sum(e => e.Files.Length) > MaxSpaceFilesReturned, MoreItemsNotice);
    }
    else
    {
      // Reached for a null or empty array; the panel then holds only this message.
      const string noMatchesFound = "No matches found";
      var label = ControlFactory.CreateTextBlock(noMatchesFound,
        new Thickness(5, 10, 5, 10),
        HorizontalAlignment.Stretch, VerticalAlignment.Center,
        true, false, false, null, null);
      ItemsPanel.Children.Add(label);
    }
  }

  public void ShowLoadingMessage(string message)
  {
    LoadingOverlay.ShowAfterDelay(message, 50, new UIElement[] { ContentGrid }, null);
  }

  public void StartLoading()
  {
    LoadingOverlay.Hide(true);
  }

  public void StopLoading()
  {
    LoadingOverlay.Hide(true);
  }

  private void OnPathSelected(StringEventArgs e)
  {
    PathSelected?.Invoke(this, e);
  }

  private void OnPathActivated(StringEventArgs e)
  {
    PathActivated?.Invoke(this, e);
  }

  private void RaiseItemSelected(object? sender, StringEventArgs e)
  {
    OnPathSelected(e);
  }

  private void RaiseItemEnqueued(object? sender, StringEventArgs e)
  {
    OnPathActivated(e);
  }
}
