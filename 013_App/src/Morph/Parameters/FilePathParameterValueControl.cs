/*
 * Edits a file-path parameter through a FileTextBox whose FileName is the Value, raising
 * ValueChanged on each text change of the box.
 */
using Morph.Controls;
using Morph.CSContracts.Parameters;

namespace Morph.Parameters
{
    /// <summary>
    /// Управляет редактированием значения соответствующего примитива.
    /// </summary>
    internal class FilePathParameterValueControl : App.Controls.ParameterValueControl
    {
        #region Fields

        private FileTextBox _fileValue;

        #endregion // Fields

        #region Constructors

        public FilePathParameterValueControl()
        {
            _fileValue = new FileTextBox()
                {
                    Height = 24,
                    DialogTitle = "Select file",
                    CheckFileExists = false
                };
            _fileValue.TextChanged += new System.Windows.Controls.TextChangedEventHandler(ftbValue_TextChanged);
            Content = _fileValue;
        }

        #endregion // Constructors

        #region EventHandlers

        /// <summary>
        /// Fires on every text change, typed characters included, not only when a file is picked
        /// through the dialog.
        /// </summary>
        private void ftbValue_TextChanged(object sender, System.EventArgs e)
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
            get { return _fileValue.FileName; }
            set { _fileValue.FileName = value; }
        }

        /// <summary>
        /// Write-only override: the path is passed straight to the FileTextBox and is not kept
        /// here, so nothing can be read back from this control.
        /// </summary>
        public override string ProjectFilePath
        {
            set { _fileValue.ProjectFilePath = value; }
        }

        #endregion // Properties
    }
}
