/*
 * Edits a list of forbidden server spaces shown as rows of an items control, each with a name box,
 * check button, password box and message and error labels. Initialize binds a clone of the given
 * collection and keeps the original in _spaces, so HasChanges can compare the two.
 * SetUpItemControls redraws a row whenever containers are generated, a name is typed, a space is
 * added or a check succeeds. Checking a space goes through the host-supplied CheckSpaceCallback,
 * and Validate should pass before the edited Spaces list is used.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Client;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.ServerLink
{
    /// <summary>
    /// Interaction logic for ForbiddenServerSpacesControl.xaml
    /// </summary>
    internal partial class ForbiddenServerSpacesControl : UserControl
    {
        #region Constants

        /// <summary>
        /// Element names inside each row's template, used by WpfUtil.FindItemControl to locate a
        /// row's controls.
        /// </summary>
        private const string STR_SpaceName = "txtSpaceName";
        private const string STR_Message = "lblMessage";
        private const string STR_SpacePassword = "lblPassword";
        private const string STR_Password = "pwdPassword";
        private const string STR_Error = "lblError";
        private const string STR_Check = "btnCheck";
        private const string STR_SpaceNamePlaceholder = "Space name";

        #endregion

        #region Member vars

        /// <summary>
        /// Collection given to Initialize, kept only as the baseline that HasChanges compares
        /// against.
        /// </summary>
        private ServerSpaceCollection _spaces;

        #endregion

        #region Construction

        public ForbiddenServerSpacesControl()
        {
            InitializeComponent();

            // Row controls can only be found once containers exist, so StatusChanged triggers row
            // setup; CollectionChanged keeps btnAdd current on add and remove.
            ctlItems.ItemContainerGenerator.StatusChanged += ctlItems_ItemContainerGenerator_StatusChanged;
            ((INotifyCollectionChanged)ctlItems.Items).CollectionChanged += ctlItems_CollectionChanged;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Until this runs, Spaces is null and btnAdd stays disabled.
        /// </summary>
        public void Initialize(ServerSpaceCollection spaces)
        {
            _spaces = spaces;
            ctlItems.ItemsSource = _spaces.Clone();

            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Checks run in order: a non-empty list, then each row's name, then its password when the
        /// space allows a per-space password, then name uniqueness. The first failure brings the
        /// row into view, shows an error and returns false; a five-character password such as
        /// "abc12" fails the length check.
        /// </summary>
        public bool Validate()
        {
            if (Spaces.IsListNullOrEmpty())
            {
                btnAdd.Focus();
                MessageDialogs.ShowError("There must be one or more forbidden " + ServerConstants.SPACE_WORD_PLURAL + ".", this);
                return false;
            }

            foreach (ServerSpace space in ctlItems.Items)
            {
                if (string.IsNullOrWhiteSpace(space.Name))
                {
                    WpfHelpers.EnsureItemVisible(ctlItems, space, STR_SpaceName);
                    MessageDialogs.ShowError("The" + " " + ServerConstants.SPACE_WORD + " name cannot be empty", this);
                    return false;
                }

                if (space.AllowsPerSpacePassword)
                {
                    if (string.IsNullOrWhiteSpace(space.Password))
                    {
                        WpfHelpers.EnsureItemVisible(ctlItems, space, STR_Password);
                        MessageDialogs.ShowError("The" + " " + ServerConstants.SPACE_WORD + " password cannot be empty.", this);
                        return false;
                    }

                    if (space.Password.Length < 6)
                    {
                        WpfHelpers.EnsureItemVisible(ctlItems, space, STR_Password);
                        MessageDialogs.ShowError($"The {ServerConstants.SPACE_WORD} password must be at least {6} characters long.", this);
                        return false;
                    }
                }
            }

            // The callback lets the helper find the name box of a reported duplicate.
            if (!ValidationHelper.ValidateUnique(Spaces.Select(b => b.Name).ToList(), GetFirstMatchingSpaceTextBox, ServerConstants.SPACE_WORD, "has already", null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Detaching the source makes Spaces null, which disables btnAdd and makes HasChanges
        /// false.
        /// </summary>
        public void Clear()
        {
            ctlItems.ItemsSource = null;

            SetAvailabilityOfControls();
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Re-applies row state to every item once generation completes, covering rows whose setup
        /// returned early because their controls did not exist yet.
        /// </summary>
        void ctlItems_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (ctlItems.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (ServerSpace space in ctlItems.Items)
                {
                    SetUpItemControls(space);
                }
            }
        }

        private void ctlItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Other actions, such as the reset caused by Clear, are ignored because Initialize and
            // Clear update availability themselves.
            if (e.Action.IsOneOf(NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove))
            {
                SetAvailabilityOfControls();
            }
        }

        private void txtSpace_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Editing a name discards any earlier check result, so the row goes back to showing
            // the check button.
            ServerSpace space = (ServerSpace)((ActionTextBox)sender).Tag;
            space.IsChecked = false;
            SetUpItemControls(space);
        }

        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            ServerSpace space = (ServerSpace)((Button)sender).Tag;
            CheckSpace(space);
        }

        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox ctlPwd = (PasswordBox)sender;
            ServerSpace space = (ServerSpace)ctlPwd.Tag;
            // PasswordBox.Password is not bindable, so the value is copied onto the space on every
            // change.
            space.Password = ctlPwd.Password;
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            ImageButton btnRemove = (ImageButton)sender;
            Spaces.Remove((ServerSpace)btnRemove.Tag);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // If the new row's container is not generated yet, setup returns early and the
            // StatusChanged handler finishes it.
            ServerSpace space = new ServerSpace();
            Spaces.Add(space);

            SetUpItemControls(space);
        }

        #endregion

        #region Private methods

        private void SetAvailabilityOfControls()
        {
            // Adding is allowed only while an edited collection is bound.
            btnAdd.IsEnabled = (Spaces != null);
        }

        private Control GetFirstMatchingSpaceTextBox(string spaceName)
        {
            // Matches the name exactly and returns the name box of the first such space.
            ServerSpace space = Spaces.First(b => b.Name == spaceName);
            return WpfUtil.FindItemControl<ActionTextBox>(ctlItems, space, STR_SpaceName, false);
        }

        private void SetUpItemControls(ServerSpace space)
        {
            ActionTextBox txtSpaceName = WpfUtil.FindItemControl<ActionTextBox>(ctlItems, space, STR_SpaceName, true);
            TextBlock lblMessage = WpfUtil.FindItemControl<TextBlock>(ctlItems, space, STR_Message, false);
            TextBlock lblPassword = WpfUtil.FindItemControl<TextBlock>(ctlItems, space, STR_SpacePassword, false);
            PasswordBox pwdPassword = WpfUtil.FindItemControl<PasswordBox>(ctlItems, space, STR_Password, false);
            StyledImageTile lblError = WpfUtil.FindItemControl<StyledImageTile>(ctlItems, space, STR_Error, false);
            Button btnCheck = WpfUtil.FindItemControl<Button>(ctlItems, space, STR_Check, false);

            // A row whose controls are not all generated yet is left for the StatusChanged
            // handler.
            if (HelperUtil.IsNullAny(txtSpaceName, lblMessage, lblPassword, pwdPassword, lblError, btnCheck))
            {
                return;
            }

            txtSpaceName.SetPlaceholder(STR_SpaceNamePlaceholder);
            // Three states: unchecked shows only the check button; checked and valid shows the
            // message or the password; checked and invalid shows the error text.
            if (space.IsChecked)
            {
                WpfUtil.SetVisibility(false, btnCheck);

                if (space.IsValid)
                {
                    WpfUtil.SetVisibility(false, lblError);

                    // The handler is detached while the text is written so this update does not
                    // reset IsChecked through txtSpace_TextChanged.
                    txtSpaceName.TextChanged -= txtSpace_TextChanged;
                    txtSpaceName.Text = space.Name;
                    txtSpaceName.TextChanged += txtSpace_TextChanged;

                    // Spaces without a per-space password show the message; the others show the
                    // password label and box.
                    WpfUtil.SetVisibility(!space.AllowsPerSpacePassword, lblMessage);
                    WpfUtil.SetVisibility(space.AllowsPerSpacePassword, lblPassword);
                    WpfUtil.SetVisibility(space.AllowsPerSpacePassword, pwdPassword);

                    if (space.AllowsPerSpacePassword)
                    {
                        pwdPassword.Password = space.Password;
                    }
                }
                else
                {
                    WpfUtil.SetVisibility(true, lblError);
                    WpfUtil.SetVisibility(false, lblMessage);
                    WpfUtil.SetVisibility(false, lblPassword);
                    WpfUtil.SetVisibility(false, pwdPassword);

                    lblError.Text = space.ErrorMessage;
                }
            }
            else
            {
                WpfUtil.SetVisibility(true, btnCheck);
                // Check is enabled only when the name is non-empty, so a blank new row has a
                // visible but disabled button.
                WpfUtil.EnableControls(!string.IsNullOrEmpty(space.Name), btnCheck);

                WpfUtil.SetVisibility(false, lblMessage);
                WpfUtil.SetVisibility(false, lblPassword);
                WpfUtil.SetVisibility(false, pwdPassword);
                WpfUtil.SetVisibility(false, lblError);
            }
        }

        /// <summary>
        /// Does nothing without a callback. A name already used by another row is rejected
        /// case-insensitively before the callback runs, so "Sales" beside "sales" is refused. The
        /// row is redrawn only when the callback returns true.
        /// </summary>
        private async void CheckSpace(ServerSpace space)
        {
            if (CheckSpaceCallback != null)
            {
                if (Spaces.FirstOrDefault(b => b != space && b.Name.AreStringsEqualCaseInsensitive(space.Name)) != null)
                {
                    MessageDialogs.ShowError("This " + ServerConstants.SPACE_WORD + " has already been used", this);
                    return;
                }

                if (await CheckSpaceCallback(space))
                {
                    SetUpItemControls(space);
                }
            }
        }

        #endregion

        #region Properties

        public Func<ServerSpace, System.Threading.Tasks.Task<bool>> CheckSpaceCallback { get; set; }

        /// <summary>
        /// False before Initialize or after Clear; otherwise the lists are compared element by
        /// element in order, so a changed count, order or field reports a change.
        /// </summary>
        public bool HasChanges { get { return (_spaces != null && Spaces != null && !_spaces.SequenceEqual(Spaces, new ServerSpaceComparer())); } }
        /// <summary>
        /// The bound clone; null before Initialize and after Clear.
        /// </summary>
        public ServerSpaceCollection Spaces { get { return (ServerSpaceCollection)ctlItems.ItemsSource; } }

        #endregion
    }
}
