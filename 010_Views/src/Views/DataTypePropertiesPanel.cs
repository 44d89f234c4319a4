/*
 * Builds a vertical, scrollable stack of editors for a data type's properties and validates and
 * saves them as one group. SetProperties replaces every editor, creating one per property in order
 * and loading its matching value by property name. ValidateAll and CommitAll then go through the
 * editors currently in the panel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.AdvancedDataTypes;
namespace Views
{
	internal sealed class DataTypePropertiesPanel : UserControl
	{
		private StackPanel editorsPanel;
		public DataTypePropertiesPanel()
		{
			editorsPanel = new StackPanel()
			{
				 Orientation = Orientation.Vertical
			};
			// Horizontal scrolling is disabled and vertical scrolling is automatic, so editors
			// keep the panel width and long lists scroll.
			this.Content = ControlFactory.CreateScrollViewer(editorsPanel, false, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
		}
		public void SetProperties(DataTypePropertyBase[] properties, DataTypePropertyValueCollection values)
		{
			ClearEditors();
			foreach (var property in properties)
			{
				EditorBase2 editor = null;
				// The flag variant is tested first, so if it also matches IntegerProperty it still
				// gets its own editor.
				if (property is IntegerPropertyWithFlag)
				{
					editor = new IntegerWithFlagPropertyEditor();
				}
				else if (property is IntegerProperty)
				{
					editor = new IntegerPropertyEditor();
				}
				editorsPanel.Children.Add(editor);
				editor.SetProperty(property);
				DataTypePropertyValueBase propertyValue = values.FindByPropertyName(property.Name);
				// Property and value must be set before Initialize and LoadValue, which run in
				// that order.
				editor.SetPropertyValue(propertyValue);
				editor.Initialize();
				editor.LoadValue();
			}
		}
		public void ClearEditors()
		{
			editorsPanel.Children.Clear();
		}
		private List<EditorBase2> GetEditors()
		{
			return editorsPanel.Children.OfType<EditorBase2>().ToList();
		}
		public bool ValidateAll()
		{
			foreach (var editor in GetEditors())
			{
				// Stops at the first editor that fails, so later editors are not validated.
				if (!editor.Validate())
				{
					return false;
				}
			}
			return true;
		}
		public void CommitAll()
		{
			foreach (var editor in GetEditors())
			{
				editor.SaveValue();
			}
		}
	}
}
