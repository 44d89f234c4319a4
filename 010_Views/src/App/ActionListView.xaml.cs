/*
 * A WPF control that shows a header for one model object and a list of items, one for each of that
 * object's sub-actions, in the order the object gives them. Outside code attaches to the private
 * events only through the Subscribe and Unsubscribe pairs, and the protected Raise and On methods
 * fire them. Mouse events on the whole control are forwarded as header events with this control as
 * the sender, so a parent can drag it while holding header capture.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App {
	/// <summary>
	/// ActionListView
	/// </summary>
	internal sealed partial class ActionListView : UserControl
	{
		private TabCanvasView canvas;

		/// <summary>
		/// Each event is null until a handler is added, so the raising methods below check for null
		/// and do nothing when there are no listeners.
		/// </summary>
		private event MouseButtonEventHandler headerMouseDown;
		private event MouseEventHandler headerMouseMove;
		private event MouseButtonEventHandler headerMouseUp;
		private event ActionEventHandler actionActivated;
		private event EventHandler changed;
		private event CancelObjectEventHandler deleting;
		private event EventHandler completed;

		public ActionListView() {
			InitializeComponent();
		}

		/// <summary>
		/// ModelObject and the canvas are set before any items are built, and each sub-action is
		/// then appended.
		/// </summary>
		public ActionListView(ModelObject action, TabCanvasView canvas)
			: this()
		{
			ModelObject = action;
			this.canvas = canvas;
			headerControl.ysg(action.Name);
			headerControl.IsSelected = false;

			foreach (ActionBase subAction in action.Actions)
				AddChartAction(subAction);
		}

		public ModelObject ModelObject { get; set; }

		/// <summary>
		/// The default position of -1 appends the item. Any other value is passed to Insert as the
		/// index, so position 0 makes the item the first in the list.
		/// </summary>
		private void AddChartAction(ActionBase actionBase, int position = -1)
		{
			var action = new ActionItem()
			{
				Image = ActionImages.bix(actionBase),
				Padding = new Thickness(2),
				Focusable = false,
				AllowDrop = true,
				Tag = actionBase
			};


			if (position == -1) actionList.Items.Add(action);
			else
				actionList.Items.Insert(position, action);

			ClipboardService.hrw(action);
			ClipboardService.hrx(action);
			SetIsDeleteEnabledAndIsSelected(action);
		}

		/// <summary>
		/// The flag is true only when the item is not the first in the list and its tagged action
		/// is a start action. For example, the first of three items gets false, and the third gets
		/// true if it holds a start action.
		/// </summary>
		private void SetIsDeleteEnabledAndIsSelected(ActionItem action) => action.ycj(
				actionList.Items.Count > 0 &&
				action != actionList.Items[0] &&
				ContractsUtil.IsStartAction((ActionBase)action.Tag)
			);

		private void UserControl_MouseDown(object sender, MouseButtonEventArgs e) {
			RaiseMouseDown(e);
		}

		private void UserControl_MouseMove(object sender, MouseEventArgs e) {
			OnMouseMove(e);
		}

		private void UserControl_MouseUp(object sender, MouseButtonEventArgs e) {
			RaiseMouseUp(e);
		}

		public void CaptureHeaderMouse() {
			headerControl.CaptureMouse();
		}

		public void ReleaseHeaderMouse() {
			headerControl.ReleaseMouseCapture();
		}

		public void SubscribeMouseDown(MouseButtonEventHandler handler) {
			headerMouseDown += handler;
		}

		public void UnsubscribeMouseDown(MouseButtonEventHandler handler) {
			headerMouseDown -= handler;
		}

		public void SubscribeMouseMove(MouseEventHandler handler) {
			headerMouseMove += handler;
		}

		public void UnsubscribeMouseMove(MouseEventHandler handler) {
			headerMouseMove -= handler;
		}

		public void SubscribeMouseUp(MouseButtonEventHandler handler) {
			headerMouseUp += handler;
		}

		public void UnsubscribeMouseUp(MouseButtonEventHandler handler) {
			headerMouseUp -= handler;
		}

		public void SubscribeActionActivated(ActionEventHandler handler) {
			actionActivated += handler;
		}

		public void UnsubscribeActionActivated(ActionEventHandler handler) {
			actionActivated -= handler;
		}

		public void SubscribeChanged(EventHandler handler) {
			changed += handler;
		}

		public void UnsubscribeChanged(EventHandler handler) {
			changed -= handler;
		}

		public void SubscribeDeleting(CancelObjectEventHandler handler) {
			deleting += handler;
		}

		public void UnsubscribeDeleting(CancelObjectEventHandler handler) {
			deleting -= handler;
		}

		public void SubscribeCompleted(EventHandler handler) {
			completed += handler;
		}

		public void UnsubscribeCompleted(EventHandler handler) {
			completed -= handler;
		}

		protected void RaiseMouseDown(MouseButtonEventArgs e) {
			headerMouseDown?.Invoke(this, e);
		}

		/// <summary>
		/// This method is declared with new, so it hides the base OnMouseMove rather than
		/// overriding it. WPF still calls the base method, and only UserControl_MouseMove reaches
		/// this one.
		/// </summary>
		protected new void OnMouseMove(MouseEventArgs e) {
			headerMouseMove?.Invoke(this, e);
		}

		protected void RaiseMouseUp(MouseButtonEventArgs e) {
			headerMouseUp?.Invoke(this, e);
		}

		protected void OnActionActivated(ActionEventArgs e) {
			actionActivated?.Invoke(this, e);
		}

		protected void OnChanged() {
			changed?.Invoke(this, EventArgs.Empty);
		}

		protected void OnDeleting(CancelObjectEventArgs e) {
			deleting?.Invoke(this, e);
		}

		protected void OnCompleted() {
			completed?.Invoke(this, EventArgs.Empty);
		}
	}

}
