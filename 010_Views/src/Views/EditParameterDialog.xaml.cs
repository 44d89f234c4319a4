using Morph.CSContracts.Util;  // Utilities like WPF helpers

namespace Views
{
    using System;   // For basic .NET types (strings, numbers, etc.)
    using System.Linq;  // For LINQ queries on collections
    using System.Windows; // For Window, controls like buttons and data grids
    using System.Windows.Controls;   // For UI controls like buttons, textboxes
    using Morph.CSContracts;  // Access restrictions
    using Morph.CSContracts.ServerLink;  // Server spaces
    using Morph.Controls;  // Custom UI controls like buttons with images

    // Lists the server spaces of a command, with access and password settings
    internal sealed partial class SpaceListView : System.Windows.Controls.UserControl
    {
        // Collection of server spaces for dropdowns in parameters
        private ServerSpaceCollection serverSpaces;

        // Initializes the editor
        public SpaceListView()
        {
            // Builds the named template parts, so the item containers below can be searched for
            // "serverName", "accessText", "passwordText" and "passwordBox".
            this.InitializeComponent();  // Loads XAML definition

            // Handles when items are generated in the control
            this.commandList.ItemContainerGenerator.StatusChanged += (e, v) =>
            {
                // Containers exist only after generation, so each row's combo box is filled here
                // and not when ItemsSource is set.
                if (this.commandList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    foreach (ServerSpace item in this.commandList.Items)
                    {
                        // The last argument is true here but false in the later lookups, so this
                        // lookup is made in a different mode once the containers are known to
                        // exist.
                        MissableComboBox box = WpfUtil.FindItemControl<MissableComboBox>(this.commandList, item, "serverName", true);
                        // With no allowed list, the row still offers its own name, so the current
                        // value stays visible and selectable.
                        if (!CollectionUtil.IsListNullOrEmpty(this.serverSpaces))
                        {
                            box.Initialize(this.serverSpaces.Names, item.Name);  // Sets list of server spaces
                        }
                        else
                        {
                            box.Initialize(new string[] { item.Name }, item.Name);  // Uses current name
                        }

                        // Brings the access text and password fields up to date for the initial
                        // selection, since initializing the box may not raise SelectionChanged.
                        this.serverSpaceComboBoxSelectionChanged(box);  // Updates selected server
                    }
                }
            };

            // Handles changes to the items list
            ((System.Collections.Specialized.INotifyCollectionChanged)commandList.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler((e, v) =>
            {
                // Only adds and removes change the item count, which is all the add button's
                // enabled state depends on.
                if (HelperUtil.IsOneOf(v.Action, System.Collections.Specialized.NotifyCollectionChangedAction.Add, System.Collections.Specialized.NotifyCollectionChangedAction.Remove))
                {
                    this.enableAndDisableDeleteTabButton();  // Updates button state
                }
            });
        }

        // Loads current spaces and allowed server spaces
        public void loadServerSpaces(ServerSpaceCollection currents, ServerSpaceCollection allowed)
        {
            // The allowed list must be stored before binding, because binding starts container
            // generation and the StatusChanged handler reads serverSpaces.
            this.serverSpaces = allowed;  // Stores allowed list
            this.commandList.ItemsSource = currents;  // Binds to current spaces
            this.enableAndDisableDeleteTabButton();  // Updates button
        }

        // Handles selection changes in server combo boxes
        private void serverSpaceComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Sender is the MissableComboBox from the row template; its Tag holds the row's
            // ServerSpace through the binding.
            this.serverSpaceComboBoxSelectionChanged((MissableComboBox)sender);  // Passes to helper method
        }

        // Handles password changes in boxes
        private void passwordChanged(object sender, RoutedEventArgs e)
        {
            // The PasswordBox Tag is bound to the row's ServerSpace, so each keystroke is written
            // straight into that item.
            PasswordBox passwordBox = (PasswordBox)sender;
            ((ServerSpace)passwordBox.Tag).Password = passwordBox.Password;  // Saves password to server space
        }

        // Handles delete button for a tab
        private void deleteTab_Click(object sender, RoutedEventArgs e)
        {
            ImageButton button = (ImageButton)sender;
            // Removing from the bound collection removes the row, and the CollectionChanged
            // handler then updates the add button.
            this.getCurrents().Remove((ServerSpace)button.Tag);  // Removes the server space
        }

        // Handles add tab button
        private void addTab_Click(object sender, RoutedEventArgs e)
        {
            ServerSpace newServerSpace = new ServerSpace();
            // Picks the first allowed space whose name is not yet used. If all are used, the new
            // space keeps its default name, and canSave rejects a blank name.
            foreach (ServerSpace v in this.serverSpaces)
            {
                if (!this.getCurrents().ContainsName(v.Name))
                {
                    newServerSpace.Name = v.Name;  // Sets name from allowed
                    newServerSpace.AccessRestriction = v.AccessRestriction;  // Sets access restriction
                    break;
                }
            }

            // The row must be in the collection before the lookup below can find its combo box.
            this.getCurrents().Add(newServerSpace);  // Adds new space
            this.serverSpaceComboBoxSelectionChanged(newServerSpace);  // Updates UI
        }

        // Gets current server space collection
        public ServerSpaceCollection getCurrents()
        {
            // Null until loadServerSpaces or loadCurrents has bound a collection.
            return (ServerSpaceCollection)this.commandList.ItemsSource;
        }

        // Loads current server space collection
        public void loadCurrents(ServerSpaceCollection currentSpaces)
        {
            this.commandList.ItemsSource = currentSpaces;  // Binds
            this.enableAndDisableDeleteTabButton();  // Updates button
        }

        // Enables/disables add button based on list sizes
        private void enableAndDisableDeleteTabButton()
        {
            // Adding is allowed only while fewer spaces are used than allowed. For example, 2 used
            // of 3 allowed enables it and 3 of 3 disables it. A null or empty allowed list always
            // disables it.
            this.addTab.IsEnabled = this.getCurrents() != null && !CollectionUtil.IsListNullOrEmpty(this.serverSpaces) && this.getCurrents().Count < this.serverSpaces.Count;
        }

        // Updates UI for selected server
        private void serverSpaceComboBoxSelectionChanged(ServerSpace box)
        {
            MissableComboBox comboBox = WpfUtil.FindItemControl<MissableComboBox>(this.commandList, box, "serverName", true);
            this.serverSpaceComboBoxSelectionChanged(comboBox);
        }

        // Updates UI for combo box change
        private void serverSpaceComboBoxSelectionChanged(MissableComboBox box)
        {
            // Tag carries the row's ServerSpace, which is also the key for finding the sibling
            // controls in the same row.
            ServerSpace currentSpace = (ServerSpace)box.Tag;
            TextBlock accessText = WpfUtil.FindItemControl<TextBlock>(commandList, currentSpace, "accessText", false);
            TextBlock passwordText = WpfUtil.FindItemControl<TextBlock>(commandList, currentSpace, "passwordText", false);
            PasswordBox passwordBox = WpfUtil.FindItemControl<PasswordBox>(commandList, currentSpace, "passwordBox", false);

            // An empty selection, or a name not in the allowed list, hides all access and password
            // controls.
            string selectedName = box.SelectedValue;
            if (!String.IsNullOrEmpty(selectedName))
            {
                ServerSpace serverSpace = this.serverSpaces != null ? this.serverSpaces.FindByName(selectedName) : null;  // Finds details
                if (serverSpace != null)
                {
                    // Each letter goes on its own line, so the label reads vertically in a narrow
                    // column.
                    if (serverSpace.AccessRestriction == ServerSpaceAccessRestriction.ReadOnly)  // Read-Only
                    {
                        accessText.Text = "v" + Environment.NewLine + "i" + Environment.NewLine + "e" + Environment.NewLine + "w";
                    }
                    else if (serverSpace.AccessRestriction == ServerSpaceAccessRestriction.WriteOnly)  // Write Only
                    {
                        accessText.Text = "S" + Environment.NewLine + "a" + Environment.NewLine + "v" + Environment.NewLine + "e";
                    }

                    // The access label appears only for ReadOnly and WriteOnly. Any other
                    // restriction leaves its text from earlier unchanged but hidden.
                    WpfUtil.SetVisibility(HelperUtil.IsOneOf(serverSpace.AccessRestriction, ServerSpaceAccessRestriction.ReadOnly, ServerSpaceAccessRestriction.WriteOnly), accessText);  // Shows text
                    WpfUtil.SetVisibility(serverSpace.AccessRestriction == ServerSpaceAccessRestriction.Password, passwordText, passwordBox);  // Shows password fields

                    // Copies the restriction from the allowed definition, so the saved item
                    // matches the server space that was chosen.
                    currentSpace.AccessRestriction = serverSpace.AccessRestriction;
                    if (currentSpace.AccessRestriction == ServerSpaceAccessRestriction.Password)
                    {
                        // Setting Password raises passwordChanged, which writes the same value
                        // back to the item.
                        passwordBox.Password = currentSpace.Password;  // Sets current password
                    }
                }
                else
                {
                    WpfUtil.SetVisibility(false, accessText, passwordText, passwordBox);  // Hides all
                }
            }
            else
            {
                WpfUtil.SetVisibility(false, accessText, passwordText, passwordBox);  // Hides all
            }
        }

        // Checks validity of server spaces
        public bool canSave()
        {
            // At least one server space is required. Focus moves to the add item so the user can
            // fix this directly.
            if (CollectionUtil.IsListNullOrEmpty(this.commandList.Items))
            {
                this.addTab.Focus();
                MessageService.ShowError(ResourceStrings.Lookup(1419713915), null);
                return false;
            }
            else
            {
                foreach (ServerSpace serverSpace in this.commandList.Items)
                {
                    // Checks stop at the first failing row, which is highlighted together with its
                    // message.
                    if (String.IsNullOrWhiteSpace(serverSpace.Name))
                    {
                        ItemHighlighter.Highlight(this.commandList, serverSpace, "serverName");
                        MessageService.ShowError(ResourceStrings.Lookup(1419713827), null);
                        return false;
                    }

                    if (serverSpace.AccessRestriction == ServerSpaceAccessRestriction.Password)
                    {
                        if (String.IsNullOrWhiteSpace(serverSpace.Password))
                        {
                            ItemHighlighter.Highlight(commandList, serverSpace, "passwordBox");
                            MessageService.ShowError(ResourceStrings.Lookup(1419713984), null);
                            return false;
                        }

                        // Passwords need at least 6 characters. The same 6 fills the message's
                        // placeholder, so both must be changed together.
                        if (serverSpace.Password.Length < 6)
                        {
                            ItemHighlighter.Highlight(commandList, serverSpace, "passwordBox");  // Error: Password too short
                            MessageService.ShowError(String.Format(ResourceStrings.Lookup(1419714023), 6), null);
                            return false;
                        }
                    }

                    // The name uniqueness check covers the whole collection, yet it sits inside
                    // the per-row loop and so runs once per row.
                    if (!ValidationHelper.ValidateAll(getCurrents().Select(e => e.Name), e =>
                    {
                        string name = e;
                        // First finds the first item with a given name, so for duplicate names the
                        // earliest row's combo box is highlighted.
                        var space = getCurrents().First(by => by.Name == name);
                        return WpfUtil.FindItemControl<MissableComboBox>(commandList, space, "serverName", false);
                    }, "Server Spaces", null))  // Checks for unique names
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
