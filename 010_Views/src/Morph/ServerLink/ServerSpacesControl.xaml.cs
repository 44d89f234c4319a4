/*
 * Lets the user edit the list of server spaces bound to a server link. Initialize takes the saved
 * collection and the spaces the server offers, and the list shows a working clone that Spaces
 * exposes. Once item containers exist, each row's combo box is filled with the offered names and
 * SetUpItemControls shows or hides that row's password controls and warning image for the selected
 * space. The checkbox and password handlers write straight into the row's ServerSpace, which they
 * reach through the control's Tag. Adding or removing rows changes the clone and re-evaluates the
 * Add button. Validate checks names, passwords and uniqueness, and HasChanges compares the clone
 * with the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts.Localization;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using Morph.Wpf.Common;
using Morph.Controls;
using Views;

namespace Morph.ServerLink
{
    /// <summary>
    /// Interaction logic for ServerSpacesControl.xaml
    /// </summary>
    internal partial class ServerSpacesControl : UserControl
    {
        #region fields

        /// <summary>
        /// Spaces the server offers; it supplies the combo items and decides whether a space
        /// supports its own password. Clear replaces it with an empty collection, which disables
        /// Add.
        /// </summary>
        private ServerSpaceCollection _availableSpaces;
        /// <summary>
        /// The collection passed to Initialize; it is never edited here and serves only as the
        /// baseline for HasChanges.
        /// </summary>
        private ServerSpaceCollection _spaces;

        #endregion

        #region construction

        public ServerSpacesControl()
        {
            InitializeComponent();
            
            // Row controls exist only after the generator has built the containers, so combo
            // loading waits for the status change; add and remove actions on the items re-evaluate
            // the Add button.
            ctlItems.ItemContainerGenerator.StatusChanged += ctlItems_ItemContainerGenerator_StatusChanged;
            ((INotifyCollectionChanged)ctlItems.Items).CollectionChanged += ctlItems_CollectionChanged;
        }

        #endregion

        #region public functions

        /// <summary>
        /// The list shows a clone of spaces, so edits never touch _spaces and HasChanges compares
        /// the two.
        /// </summary>
        public void Initialize(ServerSpaceCollection spaces, ServerSpaceCollection availableSpaces)
        {
            _availableSpaces = availableSpaces;
            _spaces = spaces;
            // Clearing ItemsSource first forces the items to be regenerated, so the combo boxes
            // reload against the new available list.
            ctlItems.ItemsSource = null;
            ctlItems.ItemsSource = _spaces.Clone();

            SetAvailabilityOfControls();
        }

        /// <summary>
        /// _spaces is kept, but with ItemsSource null Spaces returns null, so HasChanges reports
        /// false and Add is disabled.
        /// </summary>
        public void Clear()
        {
            _availableSpaces = new ServerSpaceCollection();
            
            ctlItems.ItemsSource = null;
            SetAvailabilityOfControls();
        }

        public bool Validate()
        {
            // An empty list fails first, with focus on the Add button so the user can add a
            // binding.
            if (CollectionUtil.IsListNullOrEmpty(ctlItems.Items))
            {
                btnAdd.Focus();
                MessageDialogs.ShowError(Localizer.Localize("ServerSpacesControl.ErrorMissingSpaceBinding"), this);
                return false;
            }

            foreach (ServerSpace space in ctlItems.Items)
            {
                if (string.IsNullOrWhiteSpace(space.Name))
                {
                    WpfHelpers.EnsureItemVisible(ctlItems, space, "cboSpace");
                    MessageDialogs.ShowError(Localizer.Localize("ServerSpacesControl.ErrorMissingSpaceName"), this);
                    return false;
                }

                // A password is checked only when the space supports one and the user opted in;
                // for example, a five-character password fails the length test of six.
                if (space.AllowsPerSpacePassword && space.UsePerSpacePassword)
                {
                    if (string.IsNullOrWhiteSpace(space.Password))
                    {
                        WpfHelpers.EnsureItemVisible(ctlItems, space, "pwdPassword");
                        MessageDialogs.ShowError(Localizer.Localize("ServerSpacesControl.ErrorMissingSpacePassword"), this);
                        return false;
                    }

                    if (space.Password.Length < 6)
                    {
                        WpfHelpers.EnsureItemVisible(ctlItems, space, "pwdPassword");
                        MessageDialogs.ShowError(String.Format(Localizer.Localize("ServerSpacesControl.ErrorSpacePasswordMinLength"), 6), this);
                        return false;
                    }
                }
            }

            // Passes the row names, the lookup callback and two localized messages to the
            // uniqueness check; a false result ends validation.
            if (!ValidationHelper.ValidateUnique(Spaces.Select(spaceName => spaceName.Name).ToList(), GetFirstMatchingSpaceComboBox, Localizer.Localize("ServerSpacesControl.ErrorSpaceBindingsDuplicate"), Localizer.Localize("ServerSpacesControl.ErrorDuplicatePasswordSpaces"), null))
                return false;
            
            return true;
        }

        #endregion

        #region event consumption

        private void ctlItems_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // The handler fires on every generator status change, but rows are filled only once
            // containers are generated.
            if (ctlItems.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (ServerSpace space in ctlItems.Items)
                {
                    MissableItemComboBox spaceCombo = WpfUtil.FindItemControl<MissableItemComboBox>(this.ctlItems, space, "cboSpace", true);

                    // With no known available spaces, the combo holds just the row's own name, so
                    // an existing binding still shows.
                    if (!CollectionUtil.IsListNullOrEmpty(_availableSpaces))
                    {
                        spaceCombo.LoadItemsFromStrings(_availableSpaces.Names, space.Name, true);
                    }
                    else
                    {
                        spaceCombo.LoadItemsFromStrings(new SingleItemList<string>(space.Name), space.Name, true);
                    }

                    SetUpItemControls(spaceCombo);
                }
            }
        }

        private void ctlItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove change the row count; other actions such as Replace, Move or
            // Reset are ignored here.
            if (HelperUtil.IsOneOf(e.Action, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove))
            {
                SetAvailabilityOfControls();
            }
        }

        private void cboSpace_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetUpItemControls((MissableItemComboBox)sender);
        }

        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The Tag holds the row's ServerSpace, so the typed password goes straight into the
            // clone.
            PasswordBox pwdPassword = (PasswordBox)sender;
            ((ServerSpace)pwdPassword.Tag).Password = pwdPassword.Password;
        }

        private void chkUsePassword_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chkUsePassword = (CheckBox)sender;
            ServerSpace space = (ServerSpace)chkUsePassword.Tag;
            PasswordBox pwdPassword = WpfUtil.FindItemControl<PasswordBox>(this.ctlItems, space, "pwdPassword", false);

            // An indeterminate checkbox (null IsChecked) counts as unchecked.
            space.UsePerSpacePassword = chkUsePassword.IsChecked.GetValueOrDefault();
            WpfUtil.EnableControls(space.UsePerSpacePassword, pwdPassword);
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            ImageButton btn = (ImageButton)sender;
            // Removing from Spaces raises CollectionChanged, which re-evaluates the Add button.
            this.Spaces.Remove((ServerSpace)btn.Tag);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The new row takes the first offered name not already used and copies its password
            // support; if every name is taken, the new space keeps its default values.
            ServerSpace spaceToAdd = new ServerSpace();

            foreach (ServerSpace possibleSpace in this._availableSpaces)
            {
                if (Spaces.ContainsName(possibleSpace.Name) == false)
                {
                    spaceToAdd.Name = possibleSpace.Name;
                    spaceToAdd.AllowsPerSpacePassword = possibleSpace.AllowsPerSpacePassword;
                    break;
                }
            }

            this.Spaces.Add(spaceToAdd);
            SetUpItemControls(spaceToAdd);
        }

        #endregion

        #region properties

        /// <summary>
        /// False before Initialize or after Clear. Otherwise the original and the clone are
        /// compared item by item, in order, with ServerSpaceComparer, so a reordered list or a
        /// different count also counts as a change.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                if (_spaces == null || this.Spaces == null)
                    return false;

                return _spaces.SequenceEqual(this.Spaces, new ServerSpaceComparer()) == false;
            }
        }

        /// <summary>
        /// The clone set by Initialize; it is null before Initialize and after Clear.
        /// </summary>
        public ServerSpaceCollection Spaces
        {
            get
            {
                return (ServerSpaceCollection)ctlItems.ItemsSource;
            }
        }

        #endregion

        #region state management

        private void SetAvailabilityOfControls()
        {
            // For example, with three spaces offered, two rows keep Add enabled and a third row
            // disables it.
            btnAdd.IsEnabled = this.Spaces != null && CollectionUtil.IsListNullOrEmpty(_availableSpaces) == false && this.Spaces.Count < _availableSpaces.Count;
        }

        private Control GetFirstMatchingSpaceComboBox(string spaceName)
        {
            // With duplicate names, the earliest row holding that name is the one returned.
            ServerSpace space = Spaces.First(x => x.Name == spaceName);
            return WpfUtil.FindItemControl<MissableItemComboBox>(this.ctlItems, space, "cboSpace", false);
        }

        private void SetUpItemControls(ServerSpace space)
        {
            MissableItemComboBox cboSpace = WpfUtil.FindItemControl<MissableItemComboBox>(ctlItems, space, "cboSpace", true);
            SetUpItemControls(cboSpace);
        }

        /// <summary>
        /// Each row's controls are found through the ServerSpace held in the combo's Tag. If any of
        /// the four is not found, the method returns without changing anything.
        /// </summary>
        private void SetUpItemControls(MissableItemComboBox cboSpace)
        {
            ServerSpace space = (ServerSpace)cboSpace.Tag;
            var txtAllowsPasswordElsewhere = WpfUtil.FindItemControl<System.Windows.Controls.TextBlock>(ctlItems, space, "txtAllowsPasswordElsewhere", false);
            var chkUsePassword = WpfUtil.FindItemControl<StyledCheckBox>(ctlItems, space, "chkUsePassword", false);
            var pwdPassword = WpfUtil.FindItemControl<PasswordBox>(ctlItems, space, "pwdPassword", false);
            var imgInvalidSpaceWarning = WpfUtil.FindItemControl<Image>(ctlItems, space, "imgInvalidSpaceWarning", false);

            if (HelperUtil.IsNullAny(txtAllowsPasswordElsewhere, chkUsePassword, pwdPassword, imgInvalidSpaceWarning))
                return;

            string spaceName = cboSpace.SelectedValue;

            if (string.IsNullOrEmpty(spaceName) == false)
            {
                ServerSpace selectedSpace = _availableSpaces.FindByName(spaceName);
                // A space counts as local when the combo marks the selected item as missing or
                // ServerLinkManager reports access to it.
                bool isLocalSpace = cboSpace.GetSelectedItem().IsMissing || ServerLinkManager.HasAccessToSpace(spaceName);

                if (selectedSpace != null)
                {
                    bool allowsPassword = selectedSpace.AllowsPerSpacePassword;

                    // A space that supports a password shows the checkbox and password box;
                    // otherwise it shows the note text instead.
                    WpfUtil.SetVisibility(!allowsPassword, txtAllowsPasswordElsewhere);
                    WpfUtil.SetVisibility(allowsPassword, chkUsePassword, pwdPassword);

                    if (allowsPassword)
                    {
                        // Loads the row's stored password and choice into the controls, and the
                        // password box is enabled only when the box is checked.
                        pwdPassword.Password = space.Password;
                        chkUsePassword.IsChecked = space.UsePerSpacePassword;

                        WpfUtil.EnableControls(chkUsePassword.IsChecked.GetValueOrDefault(), pwdPassword);
                    }

                    // The warning appears only for a space with no access that also does not
                    // support a password.
                    WpfUtil.SetVisibility(!isLocalSpace && !allowsPassword, imgInvalidSpaceWarning);
                }
                else
                {
                    // The selected name is not among the offered spaces, so password controls are
                    // hidden and the warning depends on access alone.
                    WpfUtil.SetVisibility(!isLocalSpace, imgInvalidSpaceWarning);
                    WpfUtil.SetVisibility(false, txtAllowsPasswordElsewhere, chkUsePassword, pwdPassword);
                }
            }
            else
            {
                // With nothing selected, every optional control in the row is hidden.
                WpfUtil.SetVisibility(false, txtAllowsPasswordElsewhere, chkUsePassword, pwdPassword, imgInvalidSpaceWarning);
            }
        }

        #endregion
    }
}
