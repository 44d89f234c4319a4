using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
	/// <summary>
	/// Interaction logic for FileDeleteEditor.xaml
	/// </summary>
	internal sealed partial class FileDeleteEditor : CommandEditorBase
	{
		/// <summary>
		/// Constructor for the UC
		/// </summary>
		/// <param name="command">Command object to be edited</param>
		public FileDeleteEditor(FileCommandDelete command)
			: base(command)
		{
			this.InitializeComponent();
		}

		public FileCommandDelete GetCommand()
		{
			return (FileCommandDelete)CommandValue();
		}

		/// <summary>
		/// For setting this user controls values from a command
		/// </summary>
		public override void LoadFromCommand()
		{
			// A clone is loaded so that edits in the path control don't change the command before
			// ApplyToCommand.
			this.TypifiedFilePath = this.GetCommand().FilePath.Clone();
			this.FileNotFoundAction = GetCommand().FileNotFoundAction;
		}

		/// <summary>
		/// Records which values differ between the user control and the command
		/// </summary>
		/// <param name="logger">
		///		Used to log changes to command
		///	</param>
		public override void RecordChanges(PropertyChangeList logger)
		{
			// Only values that differ are logged, with the command's old value before the
			// control's new one.
			if (!TypifiedFilePath.Equals(this.GetCommand().FilePath))
			{
				logger.AppendCommandDetailReductionStep(this.GetCommand(), Strings.FilePath, this.GetCommand().FilePath, this.TypifiedFilePath);
			}
			if (FileNotFoundAction != this.GetCommand().FileNotFoundAction)
			{
				logger.AppendCommandDetailReductionStep(this.GetCommand(), Strings.FileNotFoundAction, this.GetCommand().FileNotFoundAction, this.FileNotFoundAction);
			}
		}

		/// <summary>
		/// For setting the command from the user controls values
		/// </summary>
		public override void ApplyToCommand()
		{
			// Writes the control's path object into the command directly, not a copy.
			this.GetCommand().FilePath = this.TypifiedFilePath;
			this.GetCommand().FileNotFoundAction = this.FileNotFoundAction;
		}

		public override bool Validate()
		{
			if (!this.PathControl.Validate(Strings.FilePath, null))
			{
				return false;
			}

			return true;
		}

		public override bool IsRelativePathValid()
		{
			return this.PathControl.ValidateRelativePath();
		}

		// Helpers

		private TypifiedPath TypifiedFilePath
		{
			get
			{
				return this.PathControl.TypifiedPath;
			}
			set
			{
				this.PathControl.TypifiedPath = value;
			}
		}

		private Morph.CSContracts.FileNotFoundAction FileNotFoundAction
		{
			get
			{
				// The radio list's index is cast straight to the enum, so the item order must
				// match the enum values. No selection (-1) gives a value outside the defined
				// members.
				return (Morph.CSContracts.FileNotFoundAction)
					this.NotFoundActionBox.SelectedIndex;
			}
			set
			{
				this.NotFoundActionBox.SelectedIndex = (int)value;
			}
		}
	}
}
