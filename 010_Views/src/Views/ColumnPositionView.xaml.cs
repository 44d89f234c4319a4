/*
 * Lets the user edit a ColumnPositionRule in WPF. Bind stores the rule and dataset, then fills a
 * position selector and an after-column selector from the rule. CollectChanges records each
 * difference between the selectors and the rule, and ApplyChanges writes the selections back. The
 * column selector is shown only while AfterColumn is selected, and a change in either selector
 * notifies registered listeners. Bind must run before any other member, because the rule field is
 * null until then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
	internal sealed partial class ColumnPositionView : UserControl
	{
		public ColumnPositionView()
		{
			InitializeComponent();
		}

		public void Bind(ColumnPositionRule rule, MetaDataset dataset)
		{
			mapping = rule;
			metaDataset = dataset;
			RefreshItems();
		}

		public void RefreshItems()
		{
			PositionBox.Initialize<ColumnPosition>(mapping.Position, Array.Empty<ColumnPosition>());
			AfterColumnBox.Initialize(ClipboardHelper.Format(metaDataset, mapping.AfterColumnName), mapping.AfterColumnName);
		}

		public void CollectChanges(PropertyChangeList changes)
		{
			if (SelectedPosition != mapping.Position)
			{
				changes.agk(mapping, "Position", mapping.Position, SelectedPosition);
			}
			// This checks the rule's stored position, not the selection, so a column-name change
			// is recorded only when the rule was already AfterColumn.
			if (mapping.Position == ColumnPosition.AfterColumn && AfterColumnName != mapping.AfterColumnName)
			{
				changes.agk(mapping, "AfterColumnName", mapping.AfterColumnName, AfterColumnName);
			}
		}

		public void ApplyChanges()
		{
			mapping.Position = SelectedPosition;
			if (mapping.Position == ColumnPosition.AfterColumn)
			{
				mapping.AfterColumnName = AfterColumnName;
			}
		}

		public bool IsValid()
		{
			// A column choice is validated only when AfterColumn is selected.
			if (SelectedPosition == ColumnPosition.AfterColumn && !AfterColumnBox.ValidateSelection(ResourceStrings.Lookup(1419664905), null))
			{
				return false;
			}
			return true;
		}

		private ColumnPosition SelectedPosition
		{
			get
			{
				return PositionBox.SelectedEnumValue<ColumnPosition>();
			}
		}

		public string AfterColumnName
		{
			get
			{
				return AfterColumnBox.SelectedValue;
			}
			set
			{
				AfterColumnBox.SelectedValue = value;
			}
		}

		private void PositionBox_SelectionChanged
			(
				object sender,
				SelectionChangedEventArgs e
			)
		{
			WpfUtil.SetVisibility(SelectedPosition == ColumnPosition.AfterColumn, new UIElement[]
			{
				AfterColumnBox
			});
			OnChanged(EventArgs.Empty);
		}

		private void AfterColumnBox_SelectionChanged
			(
				object sender,
				SelectionChangedEventArgs e
			)
		{
			OnChanged(EventArgs.Empty);
		}

		public void AddChangeListener(EventHandler handler)
		{
			Changed += handler;
		}

		public void RemoveChangeListener(EventHandler handler)
		{
			Changed -= handler;
		}

		protected void OnChanged(EventArgs e)
		{
			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot leave a null delegate to invoke.
			EventHandler eventHandler = Changed;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}

		private event EventHandler Changed;

		private ColumnPositionRule mapping;

		private MetaDataset metaDataset;
	}
}
