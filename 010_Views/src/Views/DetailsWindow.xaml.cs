/*
 * Shows a modal dialog whose OK button closes it with a true result and whose other button opens
 * the privacy policy through Global without closing it. SetMessage only stores its text, which
 * GetMessage hands back.
 */
using System.Windows;
using Morph;

namespace Views
{
	sealed partial class PrivacyPolicyDialog : DialogWindowBase
	{
        #region fields

        private string _DetailsText = string.Empty;

        #endregion fields

		#region constructors

		public PrivacyPolicyDialog()
		{
			InitializeComponent();
		}

        #endregion constructors

        #region methods

        public string GetMessage()
        {
            return _DetailsText;
        }

        public void SetMessage(string a_DetailsText)
        {
            _DetailsText = a_DetailsText;
        }

        private void MorphImageButtonOpenPrivacyPoliceClick(object a_Sender, RoutedEventArgs a_Args)
        {
            Global.OpenPrivacyPolicy();
        }

        private void MorphImageButtonOkClick(object a_Sender, RoutedEventArgs a_Args)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it, and that true is
            // what ShowModal returns; closing the dialog any other way leaves null, which
            // GetValueOrDefault turns into false.
            DialogResult = true;
        }

        public static bool ShowModal(Window a_Owner)
        {
            // show the window and return the result
            return new PrivacyPolicyDialog {Owner = a_Owner}.ShowDialog().GetValueOrDefault();
        }

        #endregion methods
    }
}
