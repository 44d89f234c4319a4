/*
 * A tag list whose items come from the configuration's tags; its selection is saved to and
 * restored from the configuration's SelectedTags and is used to filter jobs. A selection change
 * updates the toolbar visibility and then raises selectionChanged. UpdateActiveTags separately
 * marks which tags the given jobs carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Wpf.Common.Properties;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

internal sealed partial class TagSelector : UserControl
{
    private event EventHandler selectionChanged;

    public TagSelector()
    {
        InitializeComponent();
    }

    public void LoadTags()
    {
        // Each call builds fresh ActivatableItem wrappers and replaces ItemsSource, which drops
        // the current selection; ReloadTags restores it afterwards.
        var tagPanel = new List<ActivatableItem>();
        var allTags = AppState.GetConfiguration().Tags;
        foreach (var tag in allTags)
            tagPanel.Add(new ActivatableItem(tag));
        tagList.ItemsSource = tagPanel;
    }

    public void UpdateActiveTags(IEnumerable<ScheduledJob> selectedJobs)
    {
        foreach (ActivatableItem tagObj in tagList.Items)
        {
            // A tag is active when any given job carries it or carries TagForAll, compared without
            // case; the tag itself is compared with the default comparer. With no jobs every tag
            // becomes inactive.
            tagObj.IsActive = selectedJobs.Any(job =>
                job.Tags.Contains(Settings.Default.TagForAll, StringComparer.OrdinalIgnoreCase) ||
                job.Tags.Contains(tagObj.Tag));
        }
    }

    public bool HasSelection()
    {
        return tagList.SelectedItems.Count > 0;
    }

    public List<string> GetSelectedTags()
    {
        return tagList.GetSelectedValues();
    }

    public void ClearSelection()
    {
        tagList.UnselectAll();
    }

    /// <summary>
    /// With no selection every job matches; otherwise the job must carry every selected tag. For
    /// example, selected a and b against job tags a leaves b after Except, so the job does not
    /// match.
    /// </summary>
    public bool MatchesSelectedTags(ScheduledJob job)
    {
        if (!HasSelection()) return true;
        return !GetSelectedTags().Except(job.Tags).Any();
    }

    private void UpdateToolbarVisibility()
    {
        WpfUtil.SetVisibility(HasSelection(), toolbar);
    }

    private void itemsExeListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateToolbarVisibility();
        OnSelectionChanged(System.EventArgs.Empty);
    }

    private void onTagsCleared(object sender, RoutedEventArgs e)
    {
        ClearSelection();
    }

    public void ReloadTags()
    {
        LoadTags();
        // The restore must follow LoadTags, since the selection applies to the newly built items.
        tagList.SetSelectedValues(AppState.GetConfiguration().SelectedTags.ToList());
        UpdateToolbarVisibility();
    }

    public void SaveSelectedTags()
    {
        // Clearing first makes the stored list equal the current selection instead of growing with
        // each save.
        AppState.GetConfiguration().SelectedTags.Clear();
        AppState.GetConfiguration().SelectedTags.AddRange(GetSelectedTags());
    }

    public void AddSelectionChangedHandler(EventHandler handler)
    {
        selectionChanged += handler;
    }

    public void RemoveSelectionChangedHandler(EventHandler handler)
    {
        selectionChanged -= handler;
    }

    protected void OnSelectionChanged(EventArgs e)
    {
        selectionChanged?.Invoke(this, e);
    }
}
