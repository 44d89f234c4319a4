/*
 * Modal dialog that wraps a filterEditor control and returns its text. PromptForText creates the
 * window, passes allowEmpty, filterText, matchCase and validator to the editor through the setter
 * pairs, sets the title if one is given, and shows the dialog. It returns GetResult only when the
 * dialog ends with true, and null otherwise. Each getter and setter forwards to an editor member
 * under a different name, for example SetFilterText calls SetExpectedHash.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for DbTableSelector.xaml
    /// </summary>
    internal sealed partial class DbTableSelector : DialogWindowBase
    {
        public DbTableSelector()
        {
            InitializeComponent();
            this.Loaded += DbTableSelector_Loaded;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Height follows the content while the width stays as the window defines it.
            this.SizeToContent = SizeToContent.Height;
        }


        #region Window event handlers

        private void DbTableSelector_Loaded(object sender, EventArgs e)
        {
            // Styles are applied to Button controls once the window has loaded, using a looked-up
            // resource string.
            this.ApplyStyles<Button>(ResourceStrings.Lookup(1419669679), Array.Empty<string>());
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            // When validation fails, DialogResult stays unset, so the dialog remains open.
            if (!filterEditor.Validate())
                return;

            // Setting DialogResult to true closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        #endregion

        public string GetResult()
        {
            // The result comes from the editor's GetNewPassword.
            return filterEditor.GetNewPassword();
        }

        public bool GetAllowEmpty()
        {
            // The allow-empty setting is held in the editor's ShowCurrentPassword property.
            return filterEditor.ShowCurrentPassword;
        }

        public void SetAllowEmpty(bool value)
        {
            filterEditor.ShowCurrentPassword = value;
        }

        public string GetFilterText()
        {
            return filterEditor.GetExpectedHash();
        }

        public void SetFilterText(string value)
        {
            filterEditor.SetExpectedHash(value);
        }

        public bool GetMatchCase()
        {
            // The match-case setting is held in the editor's confirm-shown state.
            return filterEditor.IsConfirmShown();
        }

        public void SetMatchCase(bool value)
        {
            filterEditor.SetConfirmShown(value);
        }

        public Func<string, bool> GetValidator()
        {
            return filterEditor.GetPasswordValidator();
        }

        public void SetValidator(Func<string, bool> value)
        {
            filterEditor.SetPasswordValidator(value);
        }

        public static string PromptForText(string title,
            bool allowEmpty,
            string filterText,
            bool matchCase,
            Func<string, bool> validator)
        {
            bool result;
            DbTableSelector dbtSelector = new DbTableSelector();
            dbtSelector.SetAllowEmpty(allowEmpty);
            dbtSelector.SetFilterText(filterText);
            dbtSelector.SetMatchCase(matchCase);
            dbtSelector.SetValidator(validator);

            // A null or empty title keeps the window's existing title.
            if (!string.IsNullOrEmpty(title))
                dbtSelector.Title = title;
            // ShowDialog blocks until the window closes; a close without OK gives false, and the
            // method then returns null.
            result = dbtSelector.ShowDialog().Value;
            if (result == true)
            {
                return dbtSelector.GetResult();
            }

            return null;
        }
    }
}
