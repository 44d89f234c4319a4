using System;
using System.Windows.Controls;

using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;

namespace Morph.Parameters
{
    /// <summary>
    /// The type picker of the add parameter dialog: one item per parameter class a new parameter can be made of
    /// (the classes of the parameter editor's "new" menu, in its order and with its captions). The dialog makes a
    /// fresh parameter of the picked class.
    /// </summary>
    internal class ParameterTypeComboBox : ComboBox
    {
        // The captions and order of the parameter editor's "new" menu (AdvancedParametersEditor), without its access keys.
        private static readonly (string Caption, Type Type)[] ParameterTypes =
        {
            ("Text parameter", typeof(TextParameter)),
            ("File path parameter", typeof(FilePathParameter)),
            ("Folder path parameter", typeof(FolderPathParameter)),
            ("Date / time parameter", typeof(DateParameter)),
            ("Checkbox parameter", typeof(CheckBoxParameter)),
            ("Fixed list parameter", typeof(FixedListParameter)),
            ("Multiple choice parameter", typeof(MultipleChoiceParameter)),
            ("File upload selection parameter", typeof(FileUploadsParameter)),
            ("Column selector parameter", typeof(ColumnSelectorParameter)),
            ("Calculated parameter", typeof(CalculatedParameter)),
        };

        public ParameterTypeComboBox()
        {
            DisplayMemberPath = nameof(ParameterTypeComboBoxItem.Name);
        }

        /// <summary>
        /// Fills the list (once) and selects the item of the given parameter class.
        /// </summary>
        public void Initialize(Type parameterType)
        {
            if (Items.Count == 0)
            {
                foreach (var (caption, type) in ParameterTypes)
                {
                    Items.Add(new ParameterTypeComboBoxItem(Localizer.Localize(caption), type));
                }
            }

            foreach (ParameterTypeComboBoxItem item in Items)
            {
                if (item.ParameterType == parameterType)
                {
                    base.SelectedItem = item;
                    return;
                }
            }
            base.SelectedItem = null;
        }

        public new ParameterTypeComboBoxItem? SelectedItem
        {
            get { return base.SelectedItem as ParameterTypeComboBoxItem; }
        }
    }
}
