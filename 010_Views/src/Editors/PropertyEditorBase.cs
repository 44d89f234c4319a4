using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Editors
{
	/// <summary>
	/// Base class of all action property controls
	/// </summary>
	internal abstract class PropertyEditorBase : UserControl, IDisposable
	{
		private ActionEditorControl container;
		private ActionBase action;
		protected bool SuppressChanges;
		private EventHandler changedHandler;

		public PropertyEditorBase()
        {
        }

		/// <summary>
		/// The container of the action.
		/// </summary>
		public virtual ActionEditorControl Container
		{
			get => container;
			set => container = value;
		}

		/// <summary>
		/// Gets the action object
		/// </summary>
		public ActionBase GetAction()
		{
			return action;
		}

		/// <summary>
		/// Sets the action object, which this uc presents.
		/// </summary>
		public void SetAction(ActionBase a)
		{
			action = a;
		}

		/// <summary>
		/// Shows the information about the action to the user.
		/// Subscribes the controls to track possible changes.
		/// Call this also to refresh the display.
		/// </summary>
		public void RefreshProperties()
		{
			// While the flag is set, CollectPropertyChanges ignores change events raised by
			// filling the controls.
			SuppressChanges = true;
			UnsubscribePropertyChanged();

			// Subscriptions are removed before the display is refreshed and added again
			// afterwards, so repeated refreshes never add the same handler twice.
			ShowPropertiesOverride();

			SubscribePropertyChanged();
			SuppressChanges = false;
			// Runs after the flag is cleared, so changes made here are recorded as edits.
			AfterShowProperties();
		}

		/// <summary>
		/// Records the changes, unless the properties are just being shown.
		/// </summary>
		public void CollectPropertyChanges(ChangeLog log)
		{
			if (!SuppressChanges)
			{
				GetPropertyChangesOverride(log);
			}
		}

		/// <summary>
		/// Displays the properties of the action in the controls.
		/// </summary>
		public virtual void ShowPropertiesOverride()
		{
		}

		/// <summary>
		/// Called just after the properties have been shown.
		/// </summary>
		public virtual void AfterShowProperties()
		{
		}

		/// <summary>
		/// Applies the current property values
		/// to the undelying action object.
		/// Call Validate before Apply, if you are not sure,
		/// that everything is valid.
		/// </summary>
		public virtual void Apply()
		{
		}

		/// <summary>
		/// Validates the user input.
		/// </summary>
		/// <returns></returns>
		public virtual bool Validate()
		{
			return true;
		}

		/// <summary>
		/// Validates the relative path.
		/// </summary>
		/// <returns></returns>
		public virtual bool ValidateRelativePath()
		{
			return true;
		}

		/// <summary>
		/// Records the changes between undelying action object and the displayed value.
		/// </summary>
		/// <param name="log"></param>
		public virtual void GetPropertyChangesOverride(ChangeLog log)
		{
			
		}
		
		/// <summary>
		/// Reverts the changes made to the undelying object and displays the actions current value.
		/// </summary>
		public virtual void Revert()
		{
		}

		/// <summary>
		/// Called just before the Apply or Revert needs to be shown to the user.
		/// </summary>
		public virtual void BeforeApplyRevertDialog()
		{
		}

		/// <summary>
		/// Sets focus to the first controls contained in this editor.
		/// </summary>
		public virtual void SetInitialFocus()
		{
		}

		/// <summary>
		/// Dispose UserControl
		/// </summary>
		public virtual void Dispose()
		{
			UnsubscribePropertyChanged();
		}
		

		public virtual bool HasExtender => false;
		
		public virtual void ShowExtender(bool visible) {}
		
		public virtual string ShowExtenderText => ResourceLookup.GetString(167709515);
		
		public virtual string HideExtenderText => ResourceLookup.GetString(167709504);
		
		public virtual int ExtenderButtonWidth => 100;

		/// <summary>
		/// Only a Grid or StackPanel used as Content is searched for controls; any other root gets
		/// no change tracking.
		/// </summary>
		protected virtual void SubscribePropertyChanged()
		{
			Grid mainGrid = this.Content as Grid;
			if (mainGrid != null)
			{
				SubscribeItems(mainGrid.Children);
				return;
			}

			StackPanel stackPanel = this.Content as StackPanel;
			if (stackPanel != null)
			{
				SubscribeItems(stackPanel.Children);
				return;
			}
		}

		protected virtual void UnsubscribePropertyChanged()
		{
			Grid mainGrid = this.Content as Grid;
			if (mainGrid != null)
			{
				UnsubscribeItems(mainGrid.Children);
				return;
			}

			StackPanel stackPanel = this.Content as StackPanel;
			if (stackPanel != null)
			{
				UnsubscribeItems(stackPanel.Children);
				return;
			}
		}
		
		protected void SubscribeItems(IEnumerable items)
		{
			// The same RaiseChanged method is passed for subscribing and unsubscribing, so the
			// delegates compare equal and the removal takes effect.
			GridMath.SubscribeChanges(items, new Action<EventArgs>(RaiseChanged), Array.Empty<string>());
		}
		
		protected void UnsubscribeItems(IEnumerable items)
		{
			GridMath.UnsubscribeChanges(items, new Action<EventArgs>(RaiseChanged), Array.Empty<string>());
		}
		
		/// <summary>Gets the displayable name of the action.</summary>
		/// <returns>Returns the displayable name of the action.</returns>
		public string GetActionDisplayName()
		{
			return ContractsUtil.GetDisplayName(GetAction().GetType());
		}

		public Project GetProject()
		{
			return Container.FindProject();
		}
		
		public Module GetModule()
		{
			return Container.FindParentModule();
		}

		protected IEnumerable<string> GetMatchingInputs(string tableRef)
		{
			return GridMath.GetAvailableNames(GetAction().FirstInput, tableRef);
		}

		protected void SelectItem(ItemsControl cb, object value, string debugOriginText)
		{
			ItemsHelper.SetSelectedValue(cb, value, debugOriginText);
		}
		
		protected void SelectItem(ItemsControl cb, int index, string debugOriginText)
		{
			ItemsHelper.SetSelectedValue(cb, index, debugOriginText);
		}

		/// <summary>
		/// Compare-and-swap loop: when another thread replaces the handler list between the read
		/// and the write, it retries with the new list, so no handler is lost.
		/// </summary>
		public void AddChangedHandler(EventHandler handler)
		{
			EventHandler current = this.changedHandler;
			EventHandler oldEventHandler;
			do
			{
				oldEventHandler = current;
				EventHandler newEventHandler = (EventHandler)Delegate.Combine(oldEventHandler, handler);
				current = System.Threading.Interlocked.CompareExchange(ref this.changedHandler, newEventHandler, oldEventHandler);
			} while (current != oldEventHandler);
		}

		public void RemoveChangedHandler(EventHandler handler)
		{
			EventHandler current = this.changedHandler;
			EventHandler oldEventHandler;
			do
			{
				oldEventHandler = current;
				EventHandler newEventHandler = (EventHandler)Delegate.Remove(oldEventHandler, handler);
				current = System.Threading.Interlocked.CompareExchange(ref this.changedHandler, newEventHandler, oldEventHandler);
			} while (current != oldEventHandler);
		}

		protected virtual void RaiseChanged(EventArgs e)
		{
			// The delegate is copied to a local first, so a concurrent removal cannot turn it null
			// between the null check and the call.
			var handler = changedHandler;
			handler?.Invoke(this, e);
		}
	}
}
