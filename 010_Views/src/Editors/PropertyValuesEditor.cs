using Morph.CSContracts.AdvancedDataTypes;
using System.Linq;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Displays an editor for each property value of a data type.
    /// </summary>
    internal sealed class PropertyValuesEditor : UserControl
    {
        private StackPanel editorsPanel;
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyValuesEditor"/> class.
        /// </summary>
        public PropertyValuesEditor()
        {
            this.editorsPanel = new StackPanel { Orientation = Orientation.Vertical };

            this.Content = ControlFactory.CreateScrollViewer(this.editorsPanel, false, default(System.Nullable<System.Windows.Thickness>), System.Windows.Controls.ScrollBarVisibility.Disabled, System.Windows.Controls.ScrollBarVisibility.Auto, null);
        }
        /// <summary>
        /// Add the properties in the given list to the object and display them.
        /// </summary>
        /// <param name="properties">The properties to display.</param>
        /// <param name="propertyValues">The collection of property values shown by the editors.</param>
        public void LoadProperties(Morph.CSContracts.AdvancedDataTypes.DataTypePropertyBase[] properties, Morph.CSContracts.AdvancedDataTypes.DataTypePropertyValueCollection propertyValues)
        {
            // Clearing first means repeated loads replace the editors instead of adding to them.
            this.Clear();
            foreach (var property in properties)
            {
                PropertyEditor editor = null;

                // Checked before IntegerProperty so that, if a flagged property is also an
                // IntegerProperty, it gets the flag editor.
                if (property is Morph.CSContracts.AdvancedDataTypes.IntegerPropertyWithFlag)
                {
                    editor = new IntegerFlagEditor();
                }
                else if (property is Morph.CSContracts.AdvancedDataTypes.IntegerProperty)
                {
                    editor = new IntegerEditor();
                }
                // Properties without a matching editor type are not displayed.
                if (editor == null)
                {
                    continue;
                }
                // Create a new property value presenter and set the properties.
                this.editorsPanel.Children.Add(editor);
                editor.SetProperty(property);
                // Values are matched to properties by name.
                var propertyValue = propertyValues.FindByPropertyName(property.Name);
                editor.SetPropertyValue(propertyValue);
                editor.LoadValue();
                editor.UpdateToolTip();
            }
        }
        /// <summary>
        /// Clears the properties.
        /// </summary>
        public void Clear()
        {
            this.editorsPanel.Children.Clear();
        }
        private System.Collections.Generic.List<PropertyEditor> GetEditors()
        {
            // Only PropertyEditor children count, in the order they were added.
            return this.editorsPanel.Children.OfType<PropertyEditor>().ToList();
        }
        /// <summary>
        /// Validates the editors.
        /// </summary>
        public bool ValidateAll()
        {
            foreach (var editor in GetEditors())
            {
                // Stops at the first editor that fails; later editors are not validated.
                if (!editor.Validate()) return false;
            }
            return true;
        }

        public void CommitAll()
        {
            // Commits without validating; ValidateAll is a separate call.
            foreach (var editor in GetEditors())
            {
                editor.Commit();
            }
        }
    }   
}
