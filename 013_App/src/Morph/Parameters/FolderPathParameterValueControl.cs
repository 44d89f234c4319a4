/*
 * Edits a folder-path parameter through a FolderTextBox whose FolderPath is the Value, raising
 * ValueChanged on each text change of the box.
 */
using Morph.Controls;
using Morph.CSContracts.Parameters;

namespace Morph.Parameters
{
    /// <summary>
    /// Управляет редактированием значения соответствующего примитива.
    /// </summary>
    internal class FolderPathParameterValueControl : App.Controls.ParameterValueControl
    {
        #region Fields

        private FolderTextBox _fldrValue;

        #endregion // Fields

        #region Constructors

        public FolderPathParameterValueControl()
        {
            _fldrValue = new FolderTextBox()
                {
                    Height = 24
                };
            _fldrValue.TextChanged += new System.Windows.Controls.TextChangedEventHandler(fldrValue_TextChanged);
            Content = _fldrValue;
        }

        #endregion // Constructors

        #region EventHandlers

        /// <summary>
        /// Fires on every text change, typed characters included, not only when a folder is picked.
        /// </summary>
        void fldrValue_TextChanged(object sender, System.EventArgs e)
        {
            OnValueChanged(e);
        }

        #endregion // EventHandlers

        #region Properties

        /// <summary>
        /// Значение параметра.
        /// </summary>
        public override string Value
        {
            get { return _fldrValue.FolderPath; }
            set { _fldrValue.FolderPath = value; }
        }

        /// <summary>
        /// Write-only override: the path goes straight to the FolderTextBox and is not stored here.
        /// </summary>
        public override string ProjectFilePath
        {
            set { _fldrValue.ProjectFilePath = value; }
        }

        #endregion // Properties
    }
}
