/*
 * Shows the configured tags as a selectable list, marks which tags the given jobs use, and filters
 * jobs by the selection. ReadSettings builds the list from Global.Configuration.Tags and restores
 * the saved selection, and SaveSettings writes the selection back. Each selection change toggles
 * the clear link and raises SelectionChanged so a host can re-filter with MatchesSelection.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Launcher.Tags
{
	public partial class TagsPanel
	{
		public TagsPanel()
		{
			InitializeComponent();
		}

		public void Initialize()
		{
			var tagItems = new List<TagListItem>();

			foreach (var tag in Global.Configuration.Tags)
			{
				tagItems.Add(new TagListItem(tag));
			}

			lstTags.ItemsSource = tagItems;
		}

		public void Update(IEnumerable<Scheduler.JobBase> jobs)
		{
			foreach (TagListItem item in lstTags.Items)
			{
				// A tag is active when at least one job carries it. With no jobs, every tag
				// becomes inactive.
				item.IsActive = jobs.Any(job => job.Tags.Contains(item.Tag));
			}
		}

		#region Public Properties

		public bool HasSelectedTags => lstTags.SelectedItems.Count > 0;

		public List<string> SelectedTags => lstTags.SelectedTags;

		#endregion

		#region Public Methods

		public void UnselectAll()
		{
			lstTags.UnselectAll();
		}

		public bool MatchesSelection(Scheduler.JobBase job)
		{
			// A job matches when nothing is selected or when it carries every selected tag.
			// Example: with {A, B} selected and the job tagged {A}, Except leaves {B}, so the job
			// does not match.
			return !HasSelectedTags || !SelectedTags.Except(job.Tags).Any();
		}

		#endregion

		#region Private Methods

		private void SetAvailabilityOfControls()
		{
			WpfUtil.SetVisibility(HasSelectedTags, lnkClear);
		}

		#endregion

		#region Event Handling

		#region SelectionChanged

		public event EventHandler SelectionChanged;

		protected virtual void OnSelectionChanged(EventArgs e)
		{
			SelectionChanged?.Invoke(this, e);
		}

		#endregion
		private void lstTags_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			SetAvailabilityOfControls();
			OnSelectionChanged(EventArgs.Empty);
		}

		private void lnkClear_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			UnselectAll();
		}

		#endregion

		#region Public Methods

		public void ReadSettings()
		{
			Initialize();
			// Initialize must run first so the items exist to be selected. ToList hands the list
			// control its own copy rather than the configuration's list.
			lstTags.SelectedTags = Global.Configuration.SelectedTags.ToList();
			SetAvailabilityOfControls();
		}

		public void SaveSettings()
		{
			// Clearing and refilling replaces the saved selection while keeping the same list
			// instance in the configuration.
			Global.Configuration.SelectedTags.Clear();
			Global.Configuration.SelectedTags.AddRange(SelectedTags);
		}

		#endregion
	}
}
