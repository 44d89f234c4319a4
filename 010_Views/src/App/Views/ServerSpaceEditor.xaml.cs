using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;

namespace App.Views {
    internal sealed class ServerSpaceEditor : UserControl, IComponentConnector, IStyleConnector {
        ServerSpaceCollection originalCollection;
        Func<ServerSpace, System.Threading.Tasks.Task<bool>> SpaceAccessChecker;
        internal DropZone resourcesPanel;
        internal System.Windows.Controls.ItemsControl spaceList;
        internal ImageTextItem addButton;
        private bool _contentLoaded;

        public ServerSpaceEditor() {
            this.InitializeComponent();
            this.spaceList.ItemContainerGenerator.StatusChanged += this.spacesItemsControl_ItemContainerGenerator_StatusChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)this.spaceList.Items).CollectionChanged += this.spacesItemsControl_Items_CollectionChanged;
        }

        public Func<ServerSpace, System.Threading.Tasks.Task<bool>> GetValidator() {
            return this.SpaceAccessChecker;
        }

        public void SetValidator(Func<ServerSpace, System.Threading.Tasks.Task<bool>> value) {
            this.SpaceAccessChecker = value;
        }

        public void SetSpaces(ServerSpaceCollection value) {
            this.originalCollection = value;
            this.spaceList.ItemsSource = this.originalCollection.Clone();
            this.setStateOfControls();
        }

        public bool Validate() {
            if (CollectionUtil.IsListNullOrEmpty(this.GetSpaces())) {
                this.addButton.Focus();
                ErrorReporter.Stop(ResourceUtil.GetString(ResourceIdentifier.SPACE_NO_ITEMS), this);
                return false;
            }

            foreach (ServerSpace space in this.spaceList.Items) {
                if (string.IsNullOrWhiteSpace(space.Name)) {
                    ItemHighlighter.FocusItemControl(this.spaceList, space, ResourceUtil.GetString(ResourceIdentifier.CONTROL_TITLE_TEXT_BOX));
                    ErrorReporter.Stop(ResourceUtil.GetString(ResourceIdentifier.SPACE_ENTER_NAME), this);
                    return false;
                }

                if (space.AccessRestriction == ServerSpaceAccessRestriction.PasswordRequired) {
                    if (string.IsNullOrWhiteSpace(space.Password)) {
                        ItemHighlighter.FocusItemControl(this.spaceList, space, ResourceUtil.GetString(ResourceIdentifier.CONTROL_PASSWORD_BOX));
                        ErrorReporter.Stop(ResourceUtil.GetString(ResourceIdentifier.SPACE_NO_PASSWORD), this);
                        return false;
                    } else if (space.Password.Length < 6) {
                        ItemHighlighter.FocusItemControl(this.spaceList, space, ResourceUtil.GetString(ResourceIdentifier.CONTROL_PASSWORD_BOX));
                        ErrorReporter.Stop(string.Format(ResourceUtil.GetString(ResourceIdentifier.SPACE_PASSWORD_MIN_LENGTH),
                            6), this);
                        return false;
                    }
                }
            }

            if (!ValidationHelper.DoesListContainUniqueItems(this.GetSpaces().Select((ServerSpace x) => x.Name), this.getItemControl,
                ResourceUtil.GetString(ResourceIdentifier.SPACE_DUPLICATE_NAMES), ResourceUtil.GetString(ResourceIdentifier.CONTROL_TITLE_TEXT_BOX), null)) {
                return false;
            }

            return true;
        }

        public void ClearSpaces() {
            this.spaceList.ItemsSource = null;
            this.setStateOfControls();
        }

        private void spacesItemsControl_ItemContainerGenerator_StatusChanged(object sender, EventArgs e) {
            if (this.spaceList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
                foreach (ServerSpace space in this.spaceList.Items) {
                    this.updateControls(space);
                }
            }
        }

        private void spacesItemsControl_Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if (HelperUtil.IsOneOf(e.Action, System.Collections.Specialized.NotifyCollectionChangedAction.Add, System.Collections.Specialized.NotifyCollectionChangedAction.Remove)) {
                this.setStateOfControls();
            }
        }

        private void title_TextChanged(object sender, TextChangedEventArgs e) {
            ServerSpace space = (ServerSpace)((HostBoxControl)sender).Tag;
            space.IsChecked = false;

            this.updateControls(space);
        }

        private void editServerSpaceButton_Click(object sender, RoutedEventArgs e) {
            ServerSpace space = (ServerSpace)((Button)sender).Tag;
            this.checkSpaceAccessAndUpdateControls(space);
        }

        private void settings_passwordBox_PasswordChanged(object sender, RoutedEventArgs e) {
            PasswordBox control = (PasswordBox)sender;
            ((ServerSpace)control.Tag).Password = control.Password;
        }

        private void deleteImageButton_Click(object sender, RoutedEventArgs e) {
            Morph.Controls.ImageButton control = (Morph.Controls.ImageButton)sender;
            this.GetSpaces().Remove((ServerSpace)control.Tag);
        }

        private void spaceAddButton_Click(object sender, RoutedEventArgs e) {
            var space = new ServerSpace();
            this.GetSpaces().Add(space);

            this.updateControls(space);
        }

        private void setStateOfControls() {
            this.addButton.IsEnabled = this.GetSpaces() != null;
        }

        private Control getItemControl(string spaceName) {
            ServerSpace space = this.GetSpaces().First(e => e.Name == spaceName);
            return WpfUtil.FindItemControl<HostBoxControl>(this.spaceList, space, ResourceUtil.GetString(ResourceIdentifier.CONTROL_TITLE_TEXT_BOX), false);
        }

        private void updateControls(ServerSpace space) {
            HostBoxControl titleBox = WpfUtil.FindItemControl<HostBoxControl>(this.spaceList, space, ResourceUtil.GetString(ResourceIdentifier.CONTROL_TITLE_TEXT_BOX), true);
            TextBlock accessInfoTextBlock = WpfUtil.FindItemControl<TextBlock>(this.spaceList, space, ResourceUtil.GetString(ResourceIdentifier.CONTROL_TITLE_TEXT_BLOCK), false);
            TextBlock accessPasswordInfoTextBlock = WpfUtil.FindItemControl<TextBlock>(this.spaceList, space, ResourceUtil.GetString(ResourceIdentifier.CONTROL_PASSWORD_TEXT_BLOCK), false);
            PasswordBox passwordBox = WpfUtil.FindItemControl<PasswordBox>(this.spaceList, space, ResourceUtil.GetString(ResourceIdentifier.CONTROL_PASSWORD_BOX), false);
            DatasetTitleLabel validationMessageControl = WpfUtil.FindItemControl<DatasetTitleLabel>(this.spaceList, space, ResourceUtil.GetString(ResourceIdentifier.CONTROL_TEXT_VALIDATION_MESSAGE), false);
            Button editButton = WpfUtil.FindItemControl<Button>(this.spaceList, space, ResourceUtil.GetString(ResourceIdentifier.CONTROL_BUTTON_EDIT), false);
            if (HelperUtil.IsNullAny(titleBox, accessInfoTextBlock, accessPasswordInfoTextBlock, passwordBox, validationMessageControl, editButton)) {
                return;
            }

            titleBox.SetHint(StringLookup.Get(-1811319200));

            if (!space.IsChecked) {
                WpfUtil.SetVisibility(true, editButton);
                WpfUtil.EnableControls(!string.IsNullOrEmpty(space.Name), editButton);
                WpfUtil.SetVisibility(false, accessInfoTextBlock, accessPasswordInfoTextBlock, passwordBox, validationMessageControl);
                return;
            }

            WpfUtil.SetVisibility(false, editButton);

            if (!space.IsValid) {
                WpfUtil.SetVisibility(true, validationMessageControl);
                WpfUtil.SetVisibility(false, accessInfoTextBlock, accessPasswordInfoTextBlock, passwordBox);
                validationMessageControl.Text = space.ErrorMessage;
                return;
            }

            WpfUtil.SetVisibility(false, validationMessageControl);

            titleBox.TextChanged -= this.title_TextChanged;
            titleBox.Text = space.Name;
            titleBox.TextChanged += this.title_TextChanged;

            if (space.AccessRestriction == ServerSpaceAccessRestriction.Unrestricted) {
                accessInfoTextBlock.Text = ResourceUtil.GetString(ResourceIdentifier.SPACE_UNRESTRICTED);
            } else if (space.AccessRestriction == ServerSpaceAccessRestriction.ExplicitClientConnectionPermissionRequired) {
                accessInfoTextBlock.Text = ResourceUtil.GetString(ResourceIdentifier.SPACE_CONNECTION_CHECK);
            }

            WpfUtil.SetVisibility(HelperUtil.IsOneOf(space.AccessRestriction,
                ServerSpaceAccessRestriction.Unrestricted, ServerSpaceAccessRestriction.ExplicitClientConnectionPermissionRequired),
                accessInfoTextBlock);
            WpfUtil.SetVisibility(space.AccessRestriction == ServerSpaceAccessRestriction.PasswordRequired, accessPasswordInfoTextBlock, passwordBox);

            if (space.AccessRestriction == ServerSpaceAccessRestriction.PasswordRequired) {
                passwordBox.Password = space.Password;
            }
        }

        private async void checkSpaceAccessAndUpdateControls(ServerSpace space) {
            if (this.GetValidator() == null) {
                return;
            }

            if (this.GetSpaces().FirstOrDefault(e => e != space && StringUtil.AreStringsEqualCaseInsensitive(e.Name, space.Name)) != null) {
                ErrorReporter.Stop(ResourceUtil.GetString(ResourceIdentifier.SPACE_PANEL_TITLE_AVAILABILITY_NOK), this);
                return;
            }

            if (await this.GetValidator().Invoke(space)) {
                this.updateControls(space);
            }
        }

        public bool HasChanges() {
            return this.originalCollection != null && this.GetSpaces() != null &&
                !this.originalCollection.SequenceEqual(this.GetSpaces(), new ServerSpaceComparer());
        }

        public ServerSpaceCollection GetSpaces() {
            return (ServerSpaceCollection)this.spaceList.ItemsSource;
        }

        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCodeAttribute]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(@"/Morph;component/client/settingspages/controls/serverspacespagecontrol.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCodeAttribute]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0"), EditorBrowsableAttribute(EditorBrowsableState.Never), DebuggerNonUserCodeAttribute]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.resourcesPanel = ((DropZone)(target));
                return;
            case 2:
                this.spaceList = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 5:
                this.addButton = ((ImageTextItem)(target));
                return;
            }
            this._contentLoaded = true;
        }

        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0"), EditorBrowsableAttribute(EditorBrowsableState.Never), DebuggerNonUserCodeAttribute]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 3:
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.editServerSpaceButton_Click);
                break;
            case 4:
                ((System.Windows.Controls.PasswordBox)(target)).PasswordChanged += new System.Windows.RoutedEventHandler(this.settings_passwordBox_PasswordChanged);
                break;
            }
        }
    }
}
