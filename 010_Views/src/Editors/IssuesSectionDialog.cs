/*
 * A modal dialog that names an issues section; it can be resized by grip and its height follows
 * its content. Edit shows it for a given section, or for a new one when none is given. The Loaded
 * handler loads the section's DisplayName into the name box, and OK writes the trimmed, validated
 * text back and closes with a true result.
 */
namespace Editors
{
	using System.Windows;
	using IssuesSection = Morph.CSContracts.Boards.Issues.IssuesSection;

	internal sealed partial class IssuesSectionDialog : DialogWindowBase
	{
		#region Private Fields

		private Morph.CSContracts.Boards.Issues.IssuesSection _section;

		#endregion Private Fields

		#region Public Constructors

		public IssuesSectionDialog() => InitializeComponent();

		#endregion Public Constructors

		#region Public Methods

		public Morph.CSContracts.Boards.Issues.IssuesSection GetSection() => _section;

		public void SetSection(IssuesSection value) => _section = value;

		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);
			SizeToContent = SizeToContent.Height;
			ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
		}

		#endregion Public Methods

		#region Private Methods

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
			Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
			LoadValues();
		}

		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			if (!ValidateInput())
			{
				return;
			}
			// GetText trims, so spaces around the name are dropped before it is stored.
			GetSection().DisplayName = GetText();
			DialogResult = true;
		}

		private void LoadValues()
		{
			SetText(GetSection().DisplayName);
		}

		private bool ValidateInput()
		{
			if (!nameBox.ValidateRequired(LocalizedStrings.mal(977393874), false, null))
			{
				return false;
			}

			return true;
		}

		private string GetText() => nameBox.Text.Trim();

		private void SetText(string value) => nameBox.Text = value;

		public static Morph.CSContracts.Boards.Issues.IssuesSection Edit(Morph.CSContracts.Boards.Issues.IssuesSection section, Window owner)
		{
			bool true_ = true;
			// A null section means creating one, so the dialog then edits a fresh IssuesSection.
			if (section == null)
			{
				section = new IssuesSection();
			}
			IssuesSectionDialog formEditor = new IssuesSectionDialog();
			formEditor.SetSection(section);
			formEditor.Owner = owner;
			var result = formEditor.ShowDialog();
			if (true_ == result) // OK ?
			{
				// The same instance passed in or created above comes back, now renamed; on cancel
				// it keeps its old name, since only OK writes to it.
				return formEditor.GetSection();
			}

			return null; // Annulé
		}

		public static Morph.CSContracts.Boards.Issues.IssuesSection Edit(Window owner)
		{
			return Edit(null, owner);
		}

		#endregion Private Methods
	}
}
