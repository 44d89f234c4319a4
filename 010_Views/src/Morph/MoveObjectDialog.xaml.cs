/*
 * Lets the user choose a target either from a list of existing names, narrowed by a
 * case-insensitive filter, or by typing a new name. The static ShowDialog sets the properties
 * before the window is shown. window_Loaded then fills the localized texts with EntityTypeName and
 * calls ShowData, which refreshes the list and preselects SelectedName. The two radio buttons
 * switch which controls are usable. OK and a list double-click both go through Accept, which
 * validates, writes the chosen name back to SelectedName and closes. The caller receives
 * SelectedName and IsNew only when the dialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;

namespace Morph
{
    internal partial class MoveObjectDialog
    {
        public MoveObjectDialog()
        {
            InitializeComponent();
        }

        public IEnumerable<string>? Names { get; set; }

        public string NewName { get; set; } = string.Empty;

        public string SelectedName { get; set; } = string.Empty;

        public string EntityTypeName { get; set; } = string.Empty;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Manual sizing together with the grip lets the user resize the window instead of
            // having it follow its content.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyStyles<Button>(transparentResources.MoveObjectDialog_Title);

            txtName.SetPlaceholder(string.Format(LocalizeText(transparentResources.MoveObjectDialog_TxtNameToolTip), EntityTypeName));
            // The radio button captions act as format strings, so a placeholder in their text
            // receives the lowercased entity type name.
            rbExisting.Content = string.Format(rbExisting.Content.ToString(), EntityTypeName.ToLower());
            rbNew.Content = string.Format(rbNew.Content.ToString(), EntityTypeName.ToLower());

            ShowData();
        }

        private void ShowData()
        {
            // This runs again on every filter change, so the list is rebuilt and SelectedName is
            // selected again each time.
            lstList.ItemsSource = Filter(Names, ctlFilter.Text);

            if (SelectedName != null)
            {
                lstList.SelectedItem = SelectedName;
            }

            txtName.Text = this.NewName;

            SetAvailabilityOfControls();
        }

        /// <summary>
        /// When there is no list or the filter box is empty, the input comes back unchanged.
        /// Otherwise a new list keeps only the names that contain the filter text in any case, so
        /// "ord" keeps both "Orders" and "Border".
        /// </summary>
        private IEnumerable<string>? Filter(IEnumerable<string>? names, string filter)
        {
            if (names == null || string.IsNullOrEmpty(ctlFilter.Text))
            {
                return names;
            }

            List<string> filteredNames = new();

            foreach (string name in names)
            {
                if (StringUtil.StringContainsCaseInsensitive(name, filter))
                {
                    filteredNames.Add(name);
                }
            }

            return filteredNames;
        }

        private void rbExisting_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rbNew_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void ctlFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowData();
        }

        private void lstList_ItemDoubleClick(object sender, ObjectEventArgs e)
        {
            Accept();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Accept();
        }

        private void SetAvailabilityOfControls()
        {
            // Checked events of the radio buttons can fire inside InitializeComponent, before the
            // other controls are assigned. IsInitialized is still false at that point, so the call
            // is skipped.
            if (IsInitialized)
            {
                // In existing mode the filter and list are enabled and the name box is hidden. New
                // mode disables the filter and list and shows the name box.
                WpfUtil.EnableControls(!IsNew, ctlFilter, lstList);
                WpfUtil.SetVisibility(IsNew, txtName);
            }
        }

        public bool IsNew
        {
            // IsChecked is a nullable bool, and the ! assumes this radio button never holds null.
            get { return rbNew.IsChecked!.Value; }

            set
            {
                if (value)
                {
                    rbNew.IsChecked = true;
                }
                else
                {
                    rbExisting.IsChecked = true;
                }
            }
        }

        private bool Validate()
        {
            // Existing mode only needs a selected list item. New mode requires a non-empty name
            // box, and its message names the lowercased entity type.
            if (!IsNew)
            {
                if (lstList.SelectedItem == null)
                {
                    lstList.Focus();
                    MessageDialogs.ShowError(string.Format(LocalizeText(transparentResources.MoveObjectDialog_MsgNoParentSelected), EntityTypeName), this);
                    return false;
                }

                return true;
            }

            return txtName.ValidateInput(string.Format(LocalizeText(transparentResources.MoveObjectDialog_MsgNameIsRequired), EntityTypeName.ToLower()), false, null, false);
        }

        private void Accept()
        {
            if (!Validate())
            {
                return;
            }

            if (IsNew)
            {
                // A typed name is trimmed, so "  Sales " is stored as "Sales".
                SelectedName = txtName.Text.Trim();
            }
            else if (lstList.SelectedItem != null)
            {
                SelectedName = lstList.SelectedItem as string;
            }

            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        public static bool ShowDialog(IEnumerable<string>? names, string newName, ref string selectedName, out bool isNew, string title, string entityTypeName, Window owner = null)
        {
            MoveObjectDialog dlg = new();

            dlg.Names = names;
            dlg.NewName = newName;
            dlg.SelectedName = selectedName;
            dlg.Title = title;
            dlg.EntityTypeName = entityTypeName;
            dlg.Owner = owner;

            bool result = dlg.ShowDialog()!.Value;

            // isNew is assigned on every path because it is an out parameter. On cancel it stays
            // false and selectedName keeps the caller's value.
            isNew = false;

            if (result)
            {
                selectedName = dlg.SelectedName;
                isNew = dlg.IsNew;
            }

            return result;
        }
    }
}
