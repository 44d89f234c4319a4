using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Morph.CSContracts;
using System.Windows.Controls.Primitives;
using Morph.CSContracts.Util;
using Morph.CSContracts.Transformations;

namespace Views
{
	internal sealed partial class XslpTransformationsControl : UserControl
	{
		private MetaDataset metaDataset;

		#region class level variables

		private bool m_IsDraggingOver;

		// Defined at Form level.  Used to remember the Adorner that we
		// inserted for display as part of drag-drop operation.
		private DropIndicatorAdorner insertionAdorner;

		#endregion

		public XslpTransformationsControl()
		{
			InitializeComponent();

			// Item editors exist only once the generator reports ContainersGenerated, so binding
			// fields and setting arrow states must wait for this status; doing it earlier would
			// find no RuleEditor for an item.
			RuleList.ItemContainerGenerator.StatusChanged += delegate
			{
				if (this.RuleList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
				{
					if (MetaDataset.IsCalculated(this.metaDataset))
					{
						foreach (Rule item in this.RuleList.Items)
						{
							var uc = WpfUtil.FindItemControl<RuleEditor>(this.RuleList, item);
							uc.BindFields(this.metaDataset);
						}
					}
					UpdateMoveArrows();
				}
			};

			((INotifyCollectionChanged)this.RuleList.Items).CollectionChanged += delegate
			{
				OnItemsChanged(EventArgs.Empty);
			};
		}

		#region event handlers

		void Up_Click(object sender, RoutedEventArgs e)
		{
			// Adding a rule raises RulesChanged, while edits inside a rule raise only Changed.
			this.GetRules().Add(new Rule());
			OnRulesChanged(EventArgs.Empty);
		}

		void xslpTransformation_Changed(object sender, EventArgs e)
		{
			OnItemsChanged(EventArgs.Empty);
		}

		private void xslpTransformation_Deleted(object sender, EventArgs e)
		{
			RuleEditor ct = (RuleEditor)sender;
			// The arrows are refreshed here without waiting for regeneration, so the editors that
			// remain take their new first and last states.
			this.GetRules().Remove(ct.Rule);
			UpdateMoveArrows();
			OnRulesChanged(EventArgs.Empty);
		}

		void xslpTransformation_MoveUp(object sender, EventArgs e)
		{
			RuleEditor ct = (RuleEditor)sender;
			if (this.GetRules().MoveUp(ct.Rule))
			{
				UpdateMoveArrows();
			}
		}

		private void xslpTransformation_MoveDown(object sender, EventArgs e)
		{
			RuleEditor ct = (RuleEditor)sender;
			if (this.GetRules().MoveDown(ct.Rule))
			{
				UpdateMoveArrows();
			}
		}

		#endregion

		private void UpdateMoveArrows()
		{
			foreach (Rule item in this.RuleList.Items)
			{
				var uc = WpfUtil.FindItemControl<RuleEditor>(this.RuleList, item);

				// Items are compared by reference, so with a single rule it is both first and
				// last; isOnlyOne lets the editor tell that case apart.
				bool isFirst = item == this.RuleList.Items[0];
				bool isLast = item == this.RuleList.Items[this.RuleList.Items.Count - 1];
				bool isOnlyOne = this.RuleList.Items.Count == 1;
				uc.SetEditorState(isFirst, isLast, isOnlyOne);
			}
		}

		public void SetDataset(MetaDataset mds)
		{
			this.metaDataset = mds;
			this.AddButton.IsEnabled = MetaDataset.IsCalculated(this.metaDataset);
		}

		public void SelectFirstRule()
		{
			ItemHighlighter.Highlight(this.RuleList, GetRules().First());
		}

		public bool ValidateRules()
		{
			if (CollectionUtil.IsListNullOrEmpty(this.GetRules()))
			{
				this.AddButton.Focus();
				global::MessageService.ShowError(WpfGui.TransformationsEtcMessages.AtLeastOneTransformationExpected, null);
				return false;
			}
			foreach (Rule item in this.GetRules())
			{
				if (String.IsNullOrWhiteSpace(item.If))
				{
					ItemHighlighter.Highlight(this.RuleList, item, "If");
					global::MessageService.ShowError(WpfGui.TransformationsEtcMessages.IfExpressionCannotBeEmpty, null);
					return false;
				}

				// expression1 => expression1 
				if (String.Compare(item.If, item.Then.Value) == 0 && item.Then.Type == TypifiedExpressionType.Value)
				{
					ItemHighlighter.Highlight(this.RuleList, item, "If");
					global::MessageService.ShowError(WpfGui.TransformationsEtcMessages.NoValueExpression, null);
					return false;
				}
			}

			RuleCollection dups = GetRules().GetDuplicates();
			if (!CollectionUtil.IsListNullOrEmpty(dups))
			{
				string contains = String.Format(WpfGui.TransformationsEtcMessages.Duplicates,
					dups.Count == 1 ? WpfGui.TransformationsEtcMessages.Statement : WpfGui.TransformationsEtcMessages.Statements,
					dups.ToCommaDelimitedString());
				// Only the first duplicate is highlighted, at the first rule that has the same If
				// text; the message lists all of them.
				ItemHighlighter.Highlight(this.RuleList, this.GetRules().First(e => e.If == dups[0].If), "If");
				global::MessageService.ShowError(contains, null);
				return false;
			}

			return true;
		}

		public RuleCollection GetRules()
		{
			return (RuleCollection)RuleList.ItemsSource;
		}

		public void SetRules(RuleCollection value)
		{
			// Clearing ItemsSource first makes the control regenerate its containers even when the
			// same collection instance is assigned again.
			RuleList.ItemsSource = null;
			RuleList.ItemsSource = value;
		}

		public event EventHandler Changed;
		public event EventHandler RulesChanged;

		#region "DRAG and DROP"

		private void xslpTransformation_DragItem(object sender, EventArgs e)
		{
			var uc = (RuleEditor)sender;
			DragDrop.DoDragDrop(uc, uc.Rule, DragDropEffects.Move);
		}

		private void UV_PreviewDragOver(object sender, DragEventArgs e)
		{
			this.m_IsDraggingOver = true;
			e.Effects = DragDropEffects.None;

			if (e.Data.GetDataPresent(typeof(Rule)))
			{
				// Mouse is over an item in the list.
				var uc = (RuleEditor)sender;
				// Get the data object being dragged

				var item = uc.Rule;
				var dropData = (Rule)e.Data.GetData(typeof(Rule));
				if (dropData == null)
				{
					//We must be in another listbox, and not processing one of our own items
					return;
				}
				if (item == dropData)
				{
					//We are dragging over our own item - do nothing
					return;
				}

				int index1 = this.GetRules().IndexOf(item); //drop target
				int index2 = this.GetRules().IndexOf(dropData); //drag source

				// Return if 'preview' has indicated a move of  items that result 
				// in both the dragged and target item remaining put.
				bool isTopHalf = e.GetPosition(uc).Y > (uc.ActualHeight - uc.GetEditorHeight() / 2d);

				// Dropping right after the item that already precedes the source, or right before
				// the one that already follows it, would leave the order unchanged, so no
				// indicator is shown and the move effect stays None.
				if (isTopHalf && index1 == index2 - 1)
				{
					this.HideDropIndicator();
					e.Handled = true;
					return;
				}

				if (isTopHalf == false && index1 == index2 + 1)
				{
					this.HideDropIndicator();
					e.Handled = true;
					return;
				}

				// Preview indicates change in order of items.
				if (this.insertionAdorner == null || this.insertionAdorner.AdornedElement != uc || this.insertionAdorner.IsTop() != isTopHalf)
				{
					// Remove existing.
					this.HideDropIndicator();

					// Add adorner to the item currently being dragged over.
					this.ShowDropIndicator(uc, isTopHalf);
				}

				e.Effects = DragDropEffects.Move;

				// Mark the event as handled so that the ListBox's DragOver handler is not invoked
				// which would remove our Adorner.
				e.Handled = true;
			}
		}

		private void xslpTransformation_PreviewDragEnter(object sender, DragEventArgs e)
		{
			this.m_IsDraggingOver = true;
		}

		private void xslpTransformation_PreviewDragLeave(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(Rule)))
			{
				this.m_IsDraggingOver = false;

				// The check is necessary here because PreviewDragEnter occurs BEFORE PreviewDragLeave
				//   this.Dispatcher.BeginInvoke So, here we need to wait on any possibly pending 
				// PreviewDragEnter() and then check IsMouseOver property within that pended operation.
				UIElement uc = (UIElement)sender;
				// Deferring the check lets a PreviewDragEnter on a neighbouring or child element
				// set the flag back to true first. The indicator is hidden only when no element
				// has claimed the drag by then.
				uc.Dispatcher.BeginInvoke(
					(Action)(() =>
					{
						if (this.m_IsDraggingOver == false)
						{
							//The mouse has left my control (not just going into a child control elsewhere)
							this.HideDropIndicator();
						}
					}));
				e.Handled = true;
			}
		}

		private void xslpTransformation_PreviewDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(Rule)))
			{
				this.HideDropIndicator();
				var uc = (RuleEditor)sender;

				// Mouse is over an item in the list.
				var itemBeingDropped = uc.Rule; //target.

				var dropData = (Rule)e.Data.GetData(typeof(Rule));
				if (dropData == null)
				{
					//We must be in another listbox, and not processing one of our own items
					return;
				}
				if (itemBeingDropped == dropData)
				{
					//We are dragging over our own item - do nothing
					return;
				}

				// =======================================
				int index1 = this.GetRules().IndexOf(itemBeingDropped);
				int moveTo = index1;
				int index2 = this.GetRules().IndexOf(dropData);

				bool dropAfter = e.GetPosition(uc).Y > (uc.ActualHeight - uc.GetEditorHeight() / 2d);
				// The target index is adjusted toward the source's side, so the rule lands before
				// or after the target as the pointer indicated. For example, with the source at 4
				// and a drop on the upper half of index 1, the rule moves to 0.
				if (dropAfter == false && index2 < index1)
				{
					moveTo--;
				}
				if (dropAfter == true && index2 > index1)
				{
					moveTo++;
				}

				// Arrows are refreshed only when Move reports that the order actually changed.
				if (this.GetRules().Move(dropData, moveTo))
				{
					UpdateMoveArrows();
				}
				e.Handled = true;
			}
		}

		/// <summary>
		/// Show an insertion adorner on the specified item and position in listbox
		/// </summary>
		public void ShowDropIndicator(RuleEditor uc, bool isTopHalf)
		{
			if (this.insertionAdorner == null)
			{
				// Add a new DropIndicatorAdorner.
				this.insertionAdorner = new DropIndicatorAdorner(uc, isTopHalf, 0d, 0d, null);
				uc.BringIntoView();
				AdornerLayer.GetAdornerLayer(this).Add(this.insertionAdorner);
			}
		}

		/// <summary>
		/// Remove the currently displayed InsertionAdorner from display
		/// </summary>
		public void HideDropIndicator()
		{
			if (this.insertionAdorner != null)
			{
				AdornerLayer.GetAdornerLayer(this).Remove(this.insertionAdorner);
				this.insertionAdorner = null;
			}
		}
		#endregion

		private void OnItemsChanged(EventArgs e)
		{
			if (this.Changed != null)
			{
				this.Changed(this, e);
			}
		}

		private void OnRulesChanged(EventArgs e)
		{
			if (this.RulesChanged != null)
			{
				this.RulesChanged(this, e);
			}
		}
	}
}
