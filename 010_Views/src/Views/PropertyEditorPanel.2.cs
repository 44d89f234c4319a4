/*
 * Builds a vertical, scrollable list of editor controls, one for each custom data type property,
 * and loads each with the value read from the file for that property. ValidateAll and SaveAll then
 * walk the editors in display order, checking HasChanges on each or calling ApplyChanges on each.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Morph.CSContracts.AdvancedDataTypes;

namespace Views
{
    internal sealed class PropertyEditorPanel : UserControl
    {
        private readonly StackPanel _stackPanel;

        public PropertyEditorPanel()
        {
            _stackPanel = new StackPanel { Orientation = Orientation.Vertical };
            Content = ControlFactory.CreateScrollViewer(_stackPanel, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
            
        }

        public void ShowProperties(DataTypePropertyBase[] customProperties, DataTypePropertyValueCollection valuesFromFile)
        {
            // Each call replaces the previous editors rather than adding to them.
            ClearProperties();
            foreach (var customProperty in customProperties)
            {
                PropertyEditorBase2 dataTypePropertyControl = null;
                // The flag type is tested first, so a property that matches both checks gets the
                // flag control.
                if (customProperty is IntegerPropertyWithFlag) 
                    dataTypePropertyControl = new FlagPropertyControl();
                else if (customProperty is IntegerProperty)
                    dataTypePropertyControl = new IntegerPropertyEditor();

                _stackPanel.Children.Add(dataTypePropertyControl);
                // The control is added to the panel before it receives its definition and value.
                dataTypePropertyControl.SetPropertyDefinition(customProperty);

                // Values are matched to properties by name.
                var val = valuesFromFile.FindByPropertyName(customProperty.Name);
                dataTypePropertyControl.SetSelectedValue(val);
                dataTypePropertyControl.LoadFields();
                // SaveFields runs right after LoadFields, before any user edit.
                dataTypePropertyControl.SaveFields();

            }
        }

        public void ClearProperties()
        {
            _stackPanel.Children.Clear();
        }

        private List<PropertyEditorBase2> GetPropertyControls()
        {
            return _stackPanel.Children.OfType<PropertyEditorBase2>().ToList();
        }

        public bool ValidateAll()
        {
            // Returns false at the first editor whose HasChanges is false, and returns true when
            // there are no editors.
            foreach (var propertyControl in GetPropertyControls())
            {
                if (!propertyControl.HasChanges())
                    return false;
            }

            return true;
        }

        public void SaveAll()
        {
            foreach (var propertyControl in GetPropertyControls())
            {
                propertyControl.ApplyChanges();
            }
        }
    }
}
