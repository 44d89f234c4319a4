namespace Views
{
    #region Using Directives

    using System;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;

    #endregion

    /// <summary>
    /// Editor for the command that deletes a file on the server.
    /// </summary>
    internal sealed partial class ServerDeleteFileCommandControl : CommandControl3
    {
        #region Fields

        /// <summary>
        /// Browser for server files, if a server is available.
        /// </summary>
        private FileBrowser3 fileBrowser;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerDeleteFileCommandControl"/> class.
        /// </summary>
        public ServerDeleteFileCommandControl()
        {
            this.InitializeComponent();
            this.pathBox.SelectParameterLabel();
            // The browse adornment returns an empty string when no remote server is set, because
            // fileBrowser is then null.
            this.pathBox.SetAdornment(
                AppServices.GetImage(ResourceStrings.Lookup(1419665111)),
                ResourceStrings.Lookup(1419665126),
                new Func<string, string>(path =>
                    {
                        if (this.fileBrowser != null)
                        {
                            return FileBrowserDialog.ShowFileBrowser(this.fileBrowser, path, null, null, null, false, true, false, string.Empty, null);
                        }

                        return string.Empty;
                    }));
            // Index-based conversion in Get/SetNotFoundAction requires the items to load in enum
            // value order, starting at 0.
            this.notFoundBox.LoadEnumItems<FileNotFoundAction>();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the edited command.
        /// </summary>
        public MorphServerCommandDeleteFile GetCommand()
        {
            return (MorphServerCommandDeleteFile)this.GetCommandObject();
        }

        /// <summary>
        /// Loads the controls from the command.
        /// </summary>
        public override void LoadFromCommand(bool initial)
        {
            // A clone is loaded so that edits in the box do not change the command before
            // ApplyChanges. CollectChanges compares against the untouched original.
            this.SetPath(this.GetCommand().ServerFilePath.Clone());
            this.SetNotFoundAction(this.GetCommand().FileNotFoundAction);
        }

        /// <summary>
        /// Records the changes made in the controls.
        /// </summary>
        public override void CollectChanges(PropertyChangeList changes)
        {
            // A change entry is recorded only for values that differ from the command, old value
            // first and new value second.
            if (!this.GetPath().Equals(this.GetCommand().ServerFilePath))
            {
                changes.Add(this.GetCommand(), ResourceStrings.Lookup(1419654730), this.GetCommand().ServerFilePath, this.GetPath());
            }

            if (this.GetNotFoundAction() != this.GetCommand().FileNotFoundAction)
            {
                changes.Add(this.GetCommand(), ResourceStrings.Lookup(1419665040), this.GetCommand().FileNotFoundAction, this.GetNotFoundAction());
            }
        }

        /// <summary>
        /// Writes the controls' values into the command.
        /// </summary>
        public override void ApplyChanges()
        {
            this.GetCommand().ServerFilePath = this.GetPath();
            this.GetCommand().FileNotFoundAction = this.GetNotFoundAction();
        }

        /// <summary>
        /// Checks whether the entered values are valid.
        /// </summary>
        public override bool IsValid()
        {
            return this.pathBox.Validate(ResourceStrings.Lookup(1419654749), null);
        }

        /// <summary>
        /// Gets whether the command can be edited.
        /// </summary>
        public override bool CanEdit()
        {
            return true;
        }

        /// <summary>
        /// Sets up file browsing for the given connection.
        /// </summary>
        public override void LoadSource(ConnectionHelper source)
        {
            // Browsing and the text box state depend on whether the connection is remote. A local
            // source clears the browser.
            if (source.IsRemote())
            {
                this.fileBrowser = new FileBrowser3(source.GetServer(), source.GetSpace(), source.GetCredentials(), true, null);
                this.pathBox.SetTextBoxState(true);
                return;
            }

            this.fileBrowser = null;
            this.pathBox.SetTextBoxState(false);
        }

        #endregion

        #region Methods

        private TypifiedText GetPath()
        {
            return this.pathBox.TypifiedText;
        }

        private void SetPath(TypifiedText path)
        {
            this.pathBox.TypifiedText = path;
        }

        private FileNotFoundAction GetNotFoundAction()
        {
            // The selected index is cast straight to the enum. With no selection (-1), the result
            // is a value outside the defined members.
            return (FileNotFoundAction)this.notFoundBox.SelectedIndex;
        }

        private void SetNotFoundAction(FileNotFoundAction action)
        {
            this.notFoundBox.SelectedIndex = (int)action;
        }

        #endregion
    }
}
