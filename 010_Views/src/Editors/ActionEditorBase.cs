/*
 * Base control for action editors. It holds the ContainerHost and the ActionBase being edited,
 * runs a refresh cycle through overridable hooks, and passes child-control change notifications on
 * to listeners. RefreshProperties sets isRefreshing, calls UnsubscribePropertyChanged,
 * ShowPropertiesOverride and SubscribePropertyChanged, clears the flag, then calls
 * AfterShowProperties. HandlePropertyChange ignores calls while the flag is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Editors
{
	internal abstract class ActionEditorBase : UserControl, IDisposable
	{
		private ContainerHost container;

		private ActionBase action;

		/// <summary>
		/// True only while RefreshProperties is running, so HandlePropertyChange records nothing
		/// while ShowPropertiesOverride fills the controls.
		/// </summary>
		protected bool isRefreshing;

		/// <summary>
		/// Multicast delegate kept through compare-exchange loops instead of an event declaration;
		/// null when there are no listeners.
		/// </summary>
		private EventHandler changed;

		public ActionEditorBase()
		{
		}

		public virtual ContainerHost Container
		{
			get
			{
				return this.container;
			}
			set
			{
				this.container = value;
			}
		}

		public virtual ActionBase Action
		{
			get
			{
				return this.action;
			}
			set
			{
				this.action = value;
			}
		}

		/// <summary>
		/// Returns null when no action is set, unlike GetInputValues, which reads Action.FirstInput
		/// directly.
		/// </summary>
		protected MetaDataset GetFirstInput()
		{
			ActionBase action = this.Action;
			MetaDataset result;
			if (action != null)
			{
				result = action.FirstInput;
			}
			else
			{
				result = null;
			}
			return result;
		}

		public void RefreshProperties()
		{
			this.isRefreshing = true;
			// The unsubscribe and subscribe calls bracket ShowPropertiesOverride.
			// AfterShowProperties runs only after the flag is cleared and SubscribePropertyChanged
			// has run, so HandlePropertyChange does not skip what it triggers.
			this.UnsubscribePropertyChanged();
			this.ShowPropertiesOverride();
			this.SubscribePropertyChanged();
			this.isRefreshing = false;
			this.AfterShowProperties();
		}

		public void HandlePropertyChange(ChangeRecorder recorder)
		{
			if (!this.isRefreshing)
			{
				recorder.Tag = this.Action;
				this.GetPropertyChangesOverride(recorder);
			}
		}

		public virtual void ShowPropertiesOverride()
		{
		}

		public virtual void AfterShowProperties()
		{
		}

		public virtual void Apply()
		{
		}

		public virtual bool Validate()
		{
			return true;
		}

		public virtual bool ValidateRelativePath()
		{
			return true;
		}

		public virtual void GetPropertyChangesOverride(ChangeRecorder recorder)
		{
		}

		public virtual void Revert()
		{
		}

		public virtual void BeforeApplyRevertDialog()
		{
		}

		public virtual void SetInitialFocus()
		{
		}

		public virtual void Dispose()
		{
			this.UnsubscribePropertyChanged();
		}

		public virtual bool HasExtender
		{
			get
			{
				return false;
			}
		}

		public virtual void ShowExtender(bool show)
		{
		}

		public virtual string ShowExtenderText
		{
			get
			{
				return this.LocalizeText("Show See &Full");
			}
		}

		public virtual string HideExtenderText
		{
			get
			{
				return this.LocalizeText("Hide See &Full");
			}
		}

		public virtual int ExtenderButtonWidth
		{
			get
			{
				return 100;
			}
		}

		protected virtual void SubscribePropertyChanged()
		{
			// Only a Grid or StackPanel set directly as Content is walked, and Grid is checked
			// first. Any other content gets no child subscriptions, so editors with other layouts
			// have to override this together with UnsubscribePropertyChanged.
			Grid grid = this.Content as Grid;
			if (grid != null)
			{
				this.SubscribeChildren(grid.Children);
				return;
			}
			StackPanel stackPanel = this.Content as StackPanel;
			if (stackPanel != null)
			{
				this.SubscribeChildren(stackPanel.Children);
			}
		}

		protected virtual void UnsubscribePropertyChanged()
		{
			Grid grid = this.Content as Grid;
			if (grid != null)
			{
				this.UnsubscribeChildren(grid.Children);
				return;
			}
			StackPanel stackPanel = this.Content as StackPanel;
			if (stackPanel != null)
			{
				this.UnsubscribeChildren(stackPanel.Children);
			}
		}

		protected void SubscribeChildren(IEnumerable children)
		{
			// UnsubscribeChildren passes the same OnChildChanged method and an empty array to
			// ActionHelpers.kkd, so the two calls stay matched.
			ActionHelpers.kkc(children, this.OnChildChanged, new string[0]);
		}

		protected void UnsubscribeChildren(IEnumerable children)
		{
			ActionHelpers.kkd(children, this.OnChildChanged, new string[0]);
		}

		public string GetActionDisplayName()
		{
			// Requires Action to be set; calling GetType on a null Action throws
			// NullReferenceException.
			return ContractsUtil.GetDisplayName(this.Action.GetType());
		}

		public Project GetProject()
		{
			return this.Container.abey();
		}

		public Module GetModule()
		{
			return this.Container.abez();
		}

		protected string LocalizeText(string text)
		{
			return Localizer.Localize(this, text);
		}

		protected IEnumerable<string> GetInputValues(string column)
		{
			return ActionHelpers.kkb(this.Action.FirstInput, column);
		}

		protected void SetItemsControlValue(ItemsControl itemsControl, object value, string text)
		{
			ItemsControlHelper.bll(itemsControl, value, text);
		}

		protected void SetItemsControlValue(ItemsControl itemsControl, int value, string text)
		{
			ItemsControlHelper.bll(itemsControl, value, text);
		}

		public void AddChangedListener(EventHandler handler)
		{
			EventHandler eventHandler = this.changed;
			EventHandler eventHandler2;
			// Retries until no other thread has replaced changed between the read and the
			// exchange. CompareExchange returns the value it found, and the loop ends once that
			// equals the delegate the new value was built from.
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public void RemoveChangedListener(EventHandler handler)
		{
			EventHandler eventHandler = this.changed;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		protected virtual void OnChildChanged(EventArgs e)
		{
			// Reading changed once into a local means a concurrent RemoveChangedListener cannot
			// empty it between the null check and the call.
			EventHandler eventHandler = this.changed;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, e);
		}
	}
}
