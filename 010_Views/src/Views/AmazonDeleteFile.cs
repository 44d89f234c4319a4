/*
 * Edits an Amazon delete-file command: commandBinder handles the settings shared with other S3
 * commands, and this editor handles the remote path and what happens when the file is not found.
 * The hook that receives command, project and context binds commandBinder to the command, and the
 * other hooks use it after that. Each of them works on commandBinder first and then on the two
 * fields. The hooks load values into the controls, record differences in a PropertyChangeList,
 * write control values back, and validate.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    /// <summary>
    /// Interaction logic for AmazonDeleteFile.xaml.
    /// </summary>
    internal sealed partial class AmazonDeleteFile : CommandEditorBase2
    {
        public AmazonCommandDeleteFile GetDeleteCommand()
        {
            // A direct cast, so a command of any other type throws InvalidCastException.
            return (AmazonCommandDeleteFile)GetCommand();
        }

        #region Constructor and event handlers

        /// <summary>
        /// Initializes a new instance of the <see cref="AmazonDeleteFile"/> class.
        /// </summary>
        public AmazonDeleteFile()
        {
            InitializeComponent();
            remotePathBox.SelectParameterLabel();
            // The adornment's callback resolves macros in the text through commandBinder.
            remotePathBox.SetAdornment(AppServices.GetImage(ResourceStrings.Lookup(1419665111)),
                ResourceStrings.Lookup(1419665126), ResolveMacrosForText);
            // SelectedFileNotFoundAction maps SelectedIndex straight to the enum, so the item
            // order must match the enum's underlying values 0, 1, 2 and so on.
            notFoundSelector.LoadEnumItems<FileNotFoundAction>();
        }

        #endregion

        #region Base class overrides

        public override void __nd6104295b5121647b90c3ac1(AmazonCommandBase command, Project project,
            CommandExecutionContext context)
        {
            base.__nd6104295b5121647b90c3ac1(command, project, context);
            commandBinder.Bind((AmazonS3CommandBase)command, project, context);
        }

        public override void __n80903ae1243e505acf9164af()
        {
            commandBinder.Reconnect();

            // The box gets a clone of the command's path; the change-recording hook compares the
            // two with Equals.
            RemoteFilePathWithMacros = GetDeleteCommand().RemoteFilePath.Clone();
            SelectedFileNotFoundAction = GetDeleteCommand().FileNotFoundAction;

            UpdateSignals();
        }

        public override void __ncf9872f1d398b6b63a4b0d59(PropertyChangeList recorder)
        {
            commandBinder.ReportChanges(recorder);

            // A change is recorded under the property name as a string, with the command's current
            // value as old and the box value as new.
            if (!RemoteFilePathWithMacros.Equals(GetDeleteCommand().RemoteFilePath))
            {
                recorder.RecordPropertyChangeAction(
                    GetDeleteCommand(), "RemoteFilePath", GetDeleteCommand().RemoteFilePath, RemoteFilePathWithMacros);
            }

            if (SelectedFileNotFoundAction != GetDeleteCommand().FileNotFoundAction)
            {
                recorder.RecordPropertyChangeAction(GetDeleteCommand(), "FileNotFoundAction",
                    GetDeleteCommand().FileNotFoundAction, SelectedFileNotFoundAction);
            }
        }

        public override void __na2631cfe07e91ab9171a9148()
        {
            commandBinder.ApplyChanges();

            GetDeleteCommand().RemoteFilePath = RemoteFilePathWithMacros;
            GetDeleteCommand().FileNotFoundAction = SelectedFileNotFoundAction;
        }

        public override bool __n882da94b94ba3c4fd67d8989()
        {
            // Validation stops at the first failure: the binder first, then the path box with its
            // resource message.
            if (!commandBinder.IsValid())
            {
                return false;
            }

            if (!remotePathBox.Validate(ResourceStrings.Lookup(1419665071), null))
            {
                return false;
            }

            return true;
        }

        public override void Dispose()
        {
            commandBinder.Dispose();
        }

        #endregion

        #region private methods

        private void ComboBoxFileNotFoundActionSelectionChanged(object sender, EventArgs e)
        {
            UpdateSignals();
        }

        private void UpdateSignals()
        {
            // The path box state follows whether commandBinder reports its settings complete.
            remotePathBox.SetTextBoxState(commandBinder.IsComplete());
        }

        private string ResolveMacrosForText(string text)
        {
            return commandBinder.Evaluate(text, true);
        }

        private TypifiedText RemoteFilePathWithMacros
        {
            get
            {
                return this.remotePathBox.TypifiedText;
            }
            set
            {
                this.remotePathBox.TypifiedText = value;
            }
        }

        private FileNotFoundAction SelectedFileNotFoundAction
        {
            get
            {
                // A SelectedIndex of -1, when nothing is selected, casts to a value that is not a
                // named member.
                return (FileNotFoundAction)this.notFoundSelector.SelectedIndex;
            }
            set
            {
                this.notFoundSelector.SelectedIndex = (int)value;
            }
        }
        #endregion
    }
}
