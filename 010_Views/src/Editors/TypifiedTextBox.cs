using System;
using System.Collections.Generic;
using Morph.CSContracts;

namespace Editors
{
    /// <summary>
    /// The typified text editor of the command and action editors under the name their pages use: the editor
    /// (text, parameter, list or first-value mode, the dataset's column names as filter values) is
    /// <see cref="Views.ParameterEditor2"/>; this class gives its calls the names these editors call them by.
    /// </summary>
    internal class TypifiedTextBox : Views.ParameterEditor2
    {
        /// <summary>
        /// Shows the typified text and offers the columns of the dataset.
        /// </summary>
        public void SetTypifiedText(TypifiedText value, MetaDataset metaDataset)
        {
            SetValueWithColumns(value, metaDataset);
        }

        /// <summary>
        /// Shows the typified text and offers the given column names.
        /// </summary>
        public void SetTypifiedTextWithColumnNames(TypifiedText value, IEnumerable<string> columnNames)
        {
            TypifiedText = value;
            SetFilterValues(columnNames);
        }

        /// <summary>
        /// False, with the message, when the current value is missing; focus runs before the message.
        /// </summary>
        public bool Validate(string errorMessage, Action focus)
        {
            return ValidateValue(errorMessage, focus);
        }

        public bool ValidateRequired(string errorMessage, Action focus)
        {
            return ValidateValue(errorMessage, focus);
        }
    }
}
