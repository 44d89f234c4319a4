/*
 * Shows a merge summary as text elements and canvas shapes, one wrapper per ConnectorKind, and
 * tracks a single selected wrapper. The constructor builds the designer elements and then
 * registers each wrapper in a dictionary. Registration also wires mouse handlers so that clicks on
 * values, titles, headers or canvas shapes all end in SelectItem. Display stores the summary,
 * passes it to the canvas, writes formatted counts into each wrapper's text and switches some
 * items on or off by merge mode. SelectItem clears the old wrapper's flag, sets the new one and
 * raises SelectionChanged.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts;
using Table = Morph.CSContracts.Table;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Views
{
	/// <summary>
	/// Interaction logic for MergeComparisonView.xaml
	/// </summary>
	internal sealed partial class MergeComparisonView : UserControl
	{
		/// <summary>
		/// Raised by every SelectItem call, even when the same item or null is chosen. The sender
		/// is this view and the arguments are always empty.
		/// </summary>
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Last summary given to Display; null until Display has run once.
		/// </summary>
		private MergeSummary currentData;
		/// <summary>
		/// Null when nothing is selected. SelectItem clears IsSelected on the old value before
		/// replacing it.
		/// </summary>
		private ConnectorItem selectedItem;
		/// <summary>
		/// Keyed by kind, one wrapper per kind. Dictionary.Add throws on a duplicate key, so each
		/// kind can be registered only once between clears.
		/// </summary>
		private readonly Dictionary<ConnectorKind, ConnectorItem> items = new Dictionary<ConnectorKind, ConnectorItem>();

		/// <summary>
		/// Create new instance.
		/// </summary>
		public MergeComparisonView()
		{
			// Must run first, because it creates the named elements and the canvas that
			// InitializeItems reads.
			InitializeComponent();

			InitializeItems();
		}

		/// <summary>
		/// Gets the data property.
		/// </summary>
		public MergeSummary GetCurrentData()
		{
			return this.currentData;
		}

		/// <summary>
		/// Sets the data property.
		/// </summary>
		private void SetCurrentData(MergeSummary data)
		{
			currentData = data;
		}

		/// <summary>
		/// Occurs when the size of the control changes.
		/// </summary>
		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Keeps the canvas zone width equal to the rendered width of the left label column, so
			// the canvas follows column resizing.
			canvas.SetZoneWidth(this.columnLeftLabel.ActualWidth);
		}

		/// <summary>
		/// Sets the data property to a new instance.
		/// </summary>
		public void Display(MergeSummary summary, MergeMode mode)
		{
			this.SetCurrentData(summary);
			canvas.SetMergeDefinition(this.GetCurrentData());

			// Each lookup returns null for an unregistered kind, so a missing registration, or a
			// null summary, makes these writes throw NullReferenceException.
			this.GetObjectItemView(ConnectorKind.LeftTable).ContentElement().Text = summary.FormatLeftCount();
			this.GetNodeView(ConnectorKind.LeftDuplicateKeys).GetBody().Text = this.GetCurrentData().FormatLeftDataCount();
			this.GetNodeView(ConnectorKind.LeftUniqueKeys).GetBody().Text = this.GetCurrentData().FormatLeftUpdateCount();
			this.GetNodeView(ConnectorKind.LeftNotMatchedKeys).GetBody().Text = this.GetCurrentData().FormatLeftUnmatchedCount();

			this.GetObjectItemView(ConnectorKind.RightTable).ContentElement().Text = summary.FormatRightCount();
			this.GetNodeView(ConnectorKind.RightDuplicateKeys).GetBody().Text = this.GetCurrentData().FormatRightDataCount();
			this.GetNodeView(ConnectorKind.RightUniqueKeys).GetBody().Text = this.GetCurrentData().FormatRightUpdateCount();
			this.GetNodeView(ConnectorKind.RightNotMatchedKeys).GetBody().Text = this.GetCurrentData().FormatRightUnmatchedCount();
			this.GetNodeView(ConnectorKind.RightMatchedIgnoredKeys).GetBody().Text = this.GetCurrentData().FormatRightMissingInCount();

			this.GetObjectItemView(ConnectorKind.ResultTable).ContentElement().Text = this.GetCurrentData().FormatCommonDelta();
			this.GetTreeItemWrapper(ConnectorKind.ResultLeftDuplicateKeys).GetView().Text = this.GetCurrentData().FormatCommonLeftDiffCount();
			this.GetTreeItemWrapper(ConnectorKind.ResultRightDuplicateKeys).GetView().Text = this.GetCurrentData().FormatCommonRightDiffCount();
			this.GetTreeItemWrapper(ConnectorKind.ResultLeftUniqueKeys).GetView().Text = this.GetCurrentData().FormatCommonLeftUpdateCount();
			this.GetTreeItemWrapper(ConnectorKind.ResultRightUniqueKeys).GetView().Text = this.GetCurrentData().FormatCommonRightUpdateCount();
			this.GetTreeItemWrapper(ConnectorKind.ResultNotMatchedInLeft).GetView().Text = this.GetCurrentData().FormatCommonLeftNotMatchedCount();
			this.GetTreeItemWrapper(ConnectorKind.ResultNotMatchedInRight).GetView().Text = this.GetCurrentData().FormatCommonRightNotMatchedCount();
			this.GetNodeView(ConnectorKind.LeftDuplicateDuplicates).GetBody().Text = this.GetCurrentData().FormatCommonLeftDuplicateCount();
			this.GetNodeView(ConnectorKind.RightDuplicateDuplicates).GetBody().Text = this.GetCurrentData().FormatCommonRightDuplicateCount();

			// The mode switches two groups in opposite directions. With OnlyAttributes, the two
			// centre duplicate nodes get false and the right matched-ignored node gets true; with
			// any other mode the two nodes get true and the single node gets false.
			this.GetNodeView(ConnectorKind.LeftDuplicateDuplicates).OnSelectionChanged(mode != MergeMode.OnlyAttributes);
			this.GetNodeView(ConnectorKind.RightDuplicateDuplicates).OnSelectionChanged(mode != MergeMode.OnlyAttributes);

			this.GetNodeView(ConnectorKind.RightMatchedIgnoredKeys).OnSelectionChanged(mode == MergeMode.OnlyAttributes);
		}

		/// <summary>
		/// Updates the table name of each view model.
		/// </summary>
		public void ApplyTableName(Table table)
		{
			// The name goes to every registered wrapper, whatever its type; a null table throws
			// here.
			foreach (var item in this.items.Values)
			{
				item.ApplyTitleArgument(table.Name);
			}
		}

		/// <summary>
		/// Initializes tables and other collections.
		/// </summary>
		private void InitializeItems()
		{
			// Clearing first lets this method run again without Add throwing on kinds already
			// present.
			items.Clear();

			// Each node pairs a cell and a label with the canvas bar of the same kind. The indexer
			// throws KeyNotFoundException if the canvas has no bar for that kind.
			this.RegisterNodeView(new NodeView(ConnectorKind.LeftDuplicateKeys, this.leftDeltaCell, this.leftDeltaLabel, canvas.BarsByZone[ConnectorKind.LeftDuplicateKeys]));
			this.RegisterNodeView(new NodeView(ConnectorKind.LeftUniqueKeys, this.leftUpdateCell, this.leftUpdateLabel, canvas.BarsByZone[ConnectorKind.LeftUniqueKeys]));
			this.RegisterNodeView(new NodeView(ConnectorKind.LeftNotMatchedKeys, this.leftNotMergedCell, this.leftNotMergedLabel, canvas.BarsByZone[ConnectorKind.LeftNotMatchedKeys]));
			this.RegisterNodeView(new NodeView(ConnectorKind.RightDuplicateKeys, this.rightDeltaCell, this.rightDeltaLabel, canvas.BarsByZone[ConnectorKind.RightDuplicateKeys]));
			this.RegisterNodeView(new NodeView(ConnectorKind.RightUniqueKeys, this.rightUpdateCell, this.rightUpdateLabel, canvas.BarsByZone[ConnectorKind.RightUniqueKeys]));
			this.RegisterNodeView(new NodeView(ConnectorKind.RightNotMatchedKeys, this.rightNotMergedCell, this.rightNotMergedLabel, canvas.BarsByZone[ConnectorKind.RightNotMatchedKeys]));
			this.RegisterNodeView(new NodeView(ConnectorKind.RightMatchedIgnoredKeys, this.rightMergeIndicatorCell, this.rightMergeIndicatorLabel, canvas.BarsByZone[ConnectorKind.RightMatchedIgnoredKeys]));
			this.RegisterNodeView(new NodeView(ConnectorKind.LeftDuplicateDuplicates, this.centreLeftDetailCell, this.centreLeftDetailLabel, canvas.BarsByZone[ConnectorKind.LeftDuplicateDuplicates]));
			this.RegisterNodeView(new NodeView(ConnectorKind.RightDuplicateDuplicates, this.centreRightDetailCell, this.centreRightDetailLabel, canvas.BarsByZone[ConnectorKind.RightDuplicateDuplicates]));

			// Tree items take one label plus the matching canvas bar.
			this.RegisterTreeItem(new TreeItemWrapper(ConnectorKind.ResultLeftDuplicateKeys, this.centreLeftDeltaLabel, canvas.BarsByZone[ConnectorKind.ResultLeftDuplicateKeys]));
			this.RegisterTreeItem(new TreeItemWrapper(ConnectorKind.ResultRightDuplicateKeys, this.centreRightDeltaLabel, canvas.BarsByZone[ConnectorKind.ResultRightDuplicateKeys]));
			this.RegisterTreeItem(new TreeItemWrapper(ConnectorKind.ResultLeftUniqueKeys, this.centreLeftUpdateLabel, canvas.BarsByZone[ConnectorKind.ResultLeftUniqueKeys]));
			this.RegisterTreeItem(new TreeItemWrapper(ConnectorKind.ResultRightUniqueKeys, this.centreRightUpdateLabel, canvas.BarsByZone[ConnectorKind.ResultRightUniqueKeys]));
			this.RegisterTreeItem(new TreeItemWrapper(ConnectorKind.ResultNotMatchedInLeft, this.centreLeftNotMergedLabel, canvas.BarsByZone[ConnectorKind.ResultNotMatchedInLeft]));
			this.RegisterTreeItem(new TreeItemWrapper(ConnectorKind.ResultNotMatchedInRight, this.centreRightNotMergedLabel, canvas.BarsByZone[ConnectorKind.ResultNotMatchedInRight]));

			this.RegisterObjectItem(new ObjectItemView(ConnectorKind.LeftTable, canvas.GetLabels()[ConnectorKind.LeftTable], this.leftTitle, this.leftLabel, canvas.GetRectangles()[ConnectorKind.LeftTable]));
			this.RegisterObjectItem(new ObjectItemView(ConnectorKind.RightTable, canvas.GetLabels()[ConnectorKind.RightTable], this.rightTitle, this.rightLabel, canvas.GetRectangles()[ConnectorKind.RightTable]));
			// The result block gets null for its title element. RegisterObjectItem attaches the
			// title handler only when SubtitleBlock is not null.
			this.RegisterObjectItem(new ObjectItemView(ConnectorKind.ResultTable, canvas.GetLabels()[ConnectorKind.ResultTable], null, this.centreLabel, canvas.GetRectangles()[ConnectorKind.ResultTable]));
		}

		/// <summary>
		/// Returns the view model for the DDL with the specified type.
		/// </summary>
		private NodeView GetNodeView(ConnectorKind kind)
		{
			// Returns null both when the kind is absent and when the stored wrapper is of another
			// type, since 'as' yields null on a mismatch.
			if (this.items.ContainsKey(kind))
			{
				return this.items[kind] as NodeView;
			}
			return null;
		}

		/// <summary>
		/// Returns the view model for the block with the specified type.
		/// </summary>
		private ObjectItemView GetObjectItemView(ConnectorKind kind)
		{
			if (this.items.ContainsKey(kind))
			{
				return this.items[kind] as ObjectItemView;
			}
			return null;
		}

		/// <summary>
		/// Returns the view model for the DDL value with the specified type.
		/// </summary>
		private TreeItemWrapper GetTreeItemWrapper(ConnectorKind kind)
		{
			if (this.items.ContainsKey(kind))
			{
				return this.items[kind] as TreeItemWrapper;
			}
			return null;
		}

		/// <summary>
		/// Occurs when a block or one of its DDLs is clicked.
		/// </summary>
		public void SelectItem(ConnectorItem item)
		{
			// Deselect the previous item first, so the flag does not stay set on it after the
			// field is replaced.
			if (this.GetSelectedItem() != null)
			{
				this.GetSelectedItem().IsSelected = false;
			}
			// A null item clears the selection, and the event is still raised below.
			this.SetSelectedItem(item);
			if (this.GetSelectedItem() != null)
			{
				this.GetSelectedItem().IsSelected = true;
			}
			this.OnSelectionChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Gets the selected block or DDL.
		/// </summary>
		public ConnectorItem GetSelectedItem()
		{
			return selectedItem;
		}

		/// <summary>
		/// Sets the selected block or DDL.
		/// </summary>
		private void SetSelectedItem(ConnectorItem item)
		{
			selectedItem = item;
		}

		/// <summary>
		/// Raises the SelectionChanged event.
		/// </summary>
		protected void OnSelectionChanged(EventArgs e)
		{
			// The null-conditional call skips the raise when no handler is attached, instead of
			// throwing.
			SelectionChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Occurs when a block header is clicked.
		/// </summary>
		private void Title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The sender must be a TextBlock whose Tag holds a ConnectorItem; otherwise the cast
			// throws InvalidCastException. A null Tag selects nothing.
			ConnectorItem item = (ConnectorItem)((TextBlock)sender).Tag;
			SelectItem(item);
		}

		/// <summary>
		/// Occurs when a block or one of its DDL is clicked.
		/// </summary>
		private void Value_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Shared by the body, tree-item and content elements, so each of them must be a
			// ValueBlock tagged with its ConnectorItem.
			ConnectorItem item = (ConnectorItem)((ValueBlock)sender).Tag;
			SelectItem(item);
		}

		/// <summary>
		/// Occurs when a block is clicked.
		/// </summary>
		private void Canvas_ObjectSelected(object sender,
										   ObjectEventArgs<ConnectorItem> e)
		{
			// The canvas reports the clicked shape's item directly, so no cast is needed.
			SelectItem(e.Object);
		}

		/// <summary>
		/// Initializes the specified DDL.
		/// </summary>
		private void RegisterNodeView(NodeView view)
		{
			// Body clicks go through the shared value handler, which casts the sender to
			// ValueBlock.
			view.GetBody().MouseLeftButtonDown += Value_MouseLeftButtonDown;

			// Header clicks use an anonymous delegate that casts the sender to IconLabelGrid.
			// Having no name, it cannot be removed with -=.
			view.GetHeader().MouseLeftButtonDown += delegate (object sender, MouseButtonEventArgs e)
			{
				ConnectorItem item = (ConnectorItem) ((IconLabelGrid) sender).Tag;
				SelectItem(item);
			};

			// Added only after both handlers are attached, so a duplicate kind throws with the
			// handlers already wired.
			items.Add(view.GetKind(), view);
		}

		/// <summary>
		/// Initializes the specified DDL value.
		/// </summary>
		private void RegisterTreeItem(TreeItemWrapper view)
		{
			// A tree item has one clickable element, so only the value handler is attached.
			view.GetView().MouseLeftButtonDown += Value_MouseLeftButtonDown;

			items.Add(view.GetKind(), view);
		}

		/// <summary>
		/// Initializes the specified block.
		/// </summary>
		private void RegisterObjectItem(ObjectItemView view)
		{
			// The content element is routed through the value handler, so it must be a ValueBlock.
			view.ContentElement().MouseLeftButtonDown += Value_MouseLeftButtonDown;

			if (view.SubtitleBlock() != null)
			{
				view.SubtitleBlock().MouseLeftButtonDown += Title_MouseLeftButtonDown;
			}

			items.Add(view.GetKind(), view);
		}
	}
}
