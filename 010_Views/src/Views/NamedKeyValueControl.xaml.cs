/*
 * Exposes three text boxes from the markup as strings. Title and Text read and write the key-name
 * and key-value boxes, and the secondary-text methods read and write a third box.
 */
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for NamedKeyValueControl.xaml
    /// </summary>
    internal sealed partial class TextFieldPair : UserControl
    {
        public TextFieldPair()
        {
            InitializeComponent();
        }

        #region Public Methods

        public string Title
        {
            get { return KeyName_.Text; }
            set { KeyName_.Text = value; }
        }

        public string Text
        {
            get { return KeyValue_.Text; }
            set { KeyValue_.Text = value; }
        }

        /// <summary>
        /// Reads the third box, which is separate from Title and Text.
        /// </summary>
        public string GetSecondaryText()
        {
            return NameValue_.Text;
        }

        public void SetSecondaryText(string name)
        {
            this.NameValue_.Text = name;
        }
        #endregion
    }
}
