using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Actions;

namespace Views {
	/// <summary>defining the the default balloon of action tiles visuals that displays the tile in its default appearance</summary>
	internal sealed partial class ActionCell : UserControl {
		/// <summary>the state of the visualization</summary>
		private ActionState state;

		/// <summary>whether the tile shows the rule image instead of the action icon</summary>
		private bool selected;
		
		/// <summary>the tooltip shared by all tiles</summary>
		private static ActionTooltip sharedTooltip;

		/// <summary>defining the the default balloon of action tiles visuals that displays the tile in its default appearance</summary>
		public ActionCell() {
			InitializeComponent();
		}

		/// <summary>the action that the tile is displaying</summary>
		public static readonly DependencyProperty ActionProperty = DependencyProperty.Register("Action",
		                                                                              typeof(ActionBase),
		                                                                              typeof(ActionCell),
		                                                                              new FrameworkPropertyMetadata(default(ActionBase),
		                                                                                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
		                                                                                                            OnActionChanged));

		/// <summary>updates the tile visual when the action changes</summary>
		/// <param name="action">the action to display</param>
		public void UpdateAction(ActionBase action) {
			// Setting Action fires OnActionChanged, which calls this method again with the same
			// action; the second pass finds no change and stops the recursion.
			this.Action = action;
			// Each new action starts out dimmed and without a badge.
			this.SetState(ActionState.Inactive);
			primaryIcon.Source = ActionImages.dgi(action);
			secondaryIcon.Source = ActionIcons.lms(action);
		} //fun

		/// <summary>gets the state of the visualization</summary>
		/// <returns>state of the visualization</returns>
		public ActionState GetState() {
			return state;
		} //fun

		/// <summary>updates the visual if the state of the tile visualization changes</summary>
		/// <param name="state">state of the visualization</param>
		public void SetState(ActionState state) {
			// Only the Active and Highlighted states set a background; Marked and Inactive keep
			// the background left by an earlier state.
			this.state = state;

			switch(GetState()) {
				case ActionState.Active:
					stateBadge.Visibility = Visibility.Collapsed;
					backgroundCanvas.Background = (Brush)this.FindResource(  "H" );
					primaryIcon.Opacity = 1.0;

					// In the Active state the main image is reloaded, but only when dgf reports
					// true for the action.
					if(ActionImages.dgf(Action)) primaryIcon.Source = ActionImages.dgi(Action);
					break;
				case ActionState.Marked:

					this.stateBadge.Visibility = Visibility.Visible;
					primaryIcon.Opacity = 1.0;

                    break;
				case ActionState.Inactive:
					stateBadge.Visibility = Visibility.Collapsed;
					primaryIcon.Opacity = 0.3;

                    break;
				case ActionState.Highlighted:
					stateBadge.Visibility = Visibility.Collapsed;
					backgroundCanvas.Background = (Brush)this.FindResource(  "dt" );
					primaryIcon.Opacity = 1.0;

                    break;
				default:

					break;
			} //sw

		} //fun

		/// <summary>gets whether the tile shows the rule image</summary>
		/// <returns>whether the tile shows the rule image instead of the action icon</returns>
		public bool IsSelected() {
			return selected;
		} //fun

		/// <summary>updates the visual</summary>
		/// <param name="isPointGrab">whether the tile shows the rule image instead of the action icon</param>
		public void SetSelected(bool isPointGrab) {
			// The rule image replaces the action icon only while selected; clearing it restores
			// the icon of the current action.
			selected = isPointGrab;

			this.secondaryIcon.Source = selected ? ImageLoader.fkm("action_rule.png") : ActionIcons.lms(this.Action);
		} //fun

		///<summary>updates the visual when potentially a new action shall be represented visualy</summary>
		/// <param name="obj">the tile</param>
        /// <param name="args">the change arguments</param>
		private static void OnActionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
			// This callback is registered only on ActionCell, so the cast holds.
			var cell = (ActionCell) obj;

			var returnValue = (ActionBase) args.NewValue;
			cell.UpdateAction(returnValue);
		} //fun

		/// <summary>gets the represented action</summary>
		/// <returns>gets the represented action</returns>
		public ActionBase Action {
			get => (ActionBase) GetValue(ActionProperty);
			set => SetValue(ActionProperty, value);
		}

		/// <summary>gets the shared tooltip</summary>
		/// <returns>shared tooltip</returns>
		public static ActionTooltip GetSharedTooltip() {
			return sharedTooltip;
		}

		/// <summary>sets the shared tooltip</summary>
		/// <param name="tooltip">shared tooltip</param>
		private static void SetSharedTooltip(ActionTooltip tooltip) {
			sharedTooltip = tooltip;
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
			// Closing the shared tooltip on press keeps it from covering the tile while it is
			// clicked or dragged.
			GetSharedTooltip()?.kcu();
			base.OnPreviewMouseDown(e);
		}

		protected override void OnMouseEnter(MouseEventArgs e) {
			// A single tooltip is created on the first hover over any tile and then reused by all
			// of them; each hover points it at the action of the tile under the mouse.
			if (GetSharedTooltip() == null) {
				var tooltip = new ActionTooltip();
				tooltip.Placement = PlacementMode.Mouse;
				SetSharedTooltip(tooltip);
			}

			GetSharedTooltip().lbn(Action);
		}

		protected override void OnMouseLeave(MouseEventArgs e) {
			// Closing it on leave means the shared tooltip never stays open for a tile the mouse
			// has already left.
			GetSharedTooltip()?.kcu();
			base.OnMouseLeave(e);
		}
	}
}
