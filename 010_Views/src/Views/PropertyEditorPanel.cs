/*
 * Builds and manages a scrollable vertical list of editors, one per property config of an advanced
 * data type. BindProperties clears the list, creates an editor by config type and loads it from
 * the matching entry in the value collection. ValidateAll and ApplyAll then work on whatever
 * editors the panel currently holds.
 */
using Morph.Wpf.Common.Utils;
using System.Linq;
using Morph.CSContracts.AdvancedDataTypes;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;


namespace Views
{
	/// <summary>
	/// Lists the editors for the properties of an advanced data type.
	/// </summary>
	internal sealed class PropertyEditorPanel : UserControl
	{
		#region Class members

		readonly StackPanel	_stackPanel;

		#endregion


		/// ------------------------------------------------------------------------
		public
		PropertyEditorPanel()
		{
			_stackPanel = new StackPanel
			{
				Orientation = Orientation.Vertical
			};

			var scrollViewer = ControlFactory.CreateContentScroller(
				_stackPanel,
				false,
				null,
				ScrollBarVisibility.Disabled,
				ScrollBarVisibility.Auto,
				null);

			Content	= scrollViewer;
		}


		/// ------------------------------------------------------------------------
		/// <summary>
		/// Populates this view with the user interface for configuring the
		/// specified advanced data type with its properties.
		/// </summary>
		public void
		BindProperties(
			DataTypePropertyBase[]			propertyConfigs,
			DataTypePropertyValueCollection	propertyValues)
		{
			ClearEditors();

			foreach (var propertyConfig in propertyConfigs)
			{
				UIElement uiControl = null;

				// The flag type is tested first, so a config that matches both tests gets the flag
				// editor.
				if (propertyConfig is IntegerPropertyWithFlag)
				{
					uiControl	= new IntegerPropertyWithFlagUserControl();
				}
				else if (propertyConfig is IntegerProperty)
				{
					uiControl	= new IntegerPropertyEditor();
				}

				_stackPanel.Children.Add(uiControl);

				var uiCast	= (DataTypePropertyEditorBase)uiControl;
				
				// Each editor receives its config, then its value entry, then InitializeView, then
				// LoadFromCondition, in that order.
				uiCast.SetProperty(propertyConfig);

				// Populate the control from its overriding entry in the property
				// value collection, if present.
				var propertyValue	= propertyValues
										.FindByPropertyName(propertyConfig.Name);

				// The value passed here is whatever FindByPropertyName returns for the config's
				// name.
				uiCast.SetPropertyValue(propertyValue);
				uiCast.InitializeView();
				uiCast.LoadFromCondition();
			}
		}

		/// ------------------------------------------------------------------------
		public void
		ClearEditors()
		{
			_stackPanel.Children.Clear();
		}

		List<DataTypePropertyEditorBase>
		GetControls()
		{
			// Only children of the editor base type are returned, in the order they were added.
			return _stackPanel.Children.OfType<DataTypePropertyEditorBase>().ToList();
		}

		public bool
		ValidateAll()
		{
			// Stops at the first invalid editor. A panel with no editors counts as valid.
			foreach (var control in GetControls())
			{
				if (!control.IsValid())
				{
					return false;
				}
			}
			return true;
		}

		/// ------------------------------------------------------------------------
		public void
		ApplyAll()
		{
			// Saves every editor without checking validity, so ValidateAll has to be called
			// separately beforehand.
			foreach (var control in GetControls())
			{
				control.SaveToCondition();
			}
		}
	}
}
