/*
 * Edits the tags of one scheduled job as checkboxes over the configured tag list. SetItem stores
 * the job and a clone of its tags. RefreshTags checks each configured tag found in that clone, and
 * SaveTags writes the checked tags back to the job. SetItem must run first, since both methods do
 * nothing while no job is set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

internal sealed partial class TagEditorPanel : UserControl
{
	private StringCollection originalTags;
	private ScheduledJob? item;

	public TagEditorPanel()
	{
		this.InitializeComponent();
	}

	public void RefreshTags()
	{
		this.TagSelector.Clear();
		if (this.GetItem() is null)
		{
			return;
		}
		this.TagSelector.AddOptions(AppState.GetConfiguration().Tags);
		List<string> list = new List<string>();
		foreach (string tag in AppState.GetConfiguration().Tags)
		{
			if (this.originalTags.Contains(tag))
			{
				list.Add(tag);
			}
		}
		this.TagSelector.SetCheckedIndexes(list);
		this.UpdateHintVisibility();
	}

	public void SaveTags()
	{
		if (this.GetItem() is null)
		{
			return;
		}
		this.GetItem().Tags = this.GetCheckedTags();
	}

	private void UpdateHintVisibility()
	{
		WpfUtil.SetVisibility(CollectionUtil.IsListNullOrEmpty(AppState.GetConfiguration().Tags), new UIElement[] { this.EmptyTagHint });
	}

	private void OnRefreshButtonClick(object sender, RoutedEventArgs args)
	{
		// Saves the current checks before the tag editor opens, so the refresh after a confirmed
		// edit keeps them instead of going back to the job's stored tags.
		this.originalTags = this.GetCheckedTags();
		if (AppState.GetInstance().EditTags(Window.GetWindow(this)))
		{
			this.RefreshTags();
		}
	}

	private StringCollection GetCheckedTags()
	{
		return new StringCollection(this.TagSelector.GetCheckedValues())
		{
			ElementName = "tags"
		};
	}

	public ScheduledJob? GetItem() => this.item;

	public void SetItem(ScheduledJob job)
	{
		this.item = job;
		this.originalTags = this.item.Tags.Clone();
	}
}
