/*
 * Shows a modal dialog that edits a FileAssociationModel. ShowFileAssociationDialog supplies the
 * model and owner, window_Loaded copies the model into the controls through the wrapper
 * properties, and OK validates the values before writing them back. The model changes only when OK
 * is clicked and validation passes.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Data;
using Morph.Wpf.Common.Utils;
using Morph.Wpf.Common.Utils.Validation;
using Morph.CSContracts;

namespace Morph.FileAssociations
{
	/// <summary>
	/// Interaction logic for FileAssociationDialog.xaml
	/// </summary>
	internal partial class FileAssociationDialog
	{
		#region Initialization

		public FileAssociationDialog()
		{
			InitializeComponent();
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Private setter, so only ShowFileAssociationDialog assigns it; ShowProperties and Apply
		/// dereference it with the null-forgiving operator, so the dialog must be created through
		/// that method.
		/// </summary>
		public FileAssociationModel? FileAssociation { get; private set; }

		#endregion

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			ResizeMode = ResizeMode.CanResizeWithGrip;
			SizeToContent = SizeToContent.Width;
		}

		#region Event handlers

		private void window_Loaded(object sender, RoutedEventArgs e)
		{
			AssignDefaultButton<Button>(Loc.CANCEL);

			WpfUtil.RemoveWindowMaximizeButton(this);
			WpfUtil.RemoveWindowMinimizeButton(this);

			ShowProperties();
		}

		private void chkCustomizeArguments_CheckedUnchecked(object sender, RoutedEventArgs e)
		{
			SetAvailabilityOfControls();
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			if (Validate())
			{
				Apply();

				// Setting DialogResult closes the window and makes ShowDialog return true; if
				// validation fails, the dialog stays open.
				DialogResult = true;
			}
		}

		#endregion

		#region Helpers

		private void ShowProperties()
		{
			ApplicationPath = FileAssociation!.ApplicationPath;
			MenuLabel = FileAssociation!.MenuLabel;
			UseCustomArguments = FileAssociation!.UseCustomArguments;
			Arguments = FileAssociation!.Arguments;
		}

		private bool Validate()
		{
			if (!txtApplicationPath.ValidateString(true, null))
			{
				return false;
			}

			if (!txtMenuLabel.ValidateAny(Loc.MENU_ITEM_LABEL))
			{
				return false;
			}

			// The argument text is checked only when custom arguments are enabled, yet Apply still
			// stores whatever text is there when they are disabled.
			if (UseCustomArguments)
			{
				if (!txtArguments.ValidateAny(Loc.CUSTOM_COMMAND_LINE_ARGUMENTS))
				{
					return false;
				}
			}

			return true;
		}

		private void Apply()
		{
			FileAssociation!.ApplicationPath = ApplicationPath;
			FileAssociation!.MenuLabel = MenuLabel;
			FileAssociation!.UseCustomArguments = UseCustomArguments;
			FileAssociation!.Arguments = Arguments;
		}

		#endregion

		#region Properties

		public string ApplicationPath
		{
			get
			{
				return txtApplicationPath.Value;
			}

			set
			{
				txtApplicationPath.Value = value;
			}
		}

		public string MenuLabel
		{
			get
			{
				// MenuLabel and Arguments are trimmed on read, so Apply stores trimmed values,
				// while ApplicationPath is passed through as txtApplicationPath.Value returns it.
				return txtMenuLabel.Text.Trim();
			}
			set
			{
				txtMenuLabel.Text = value;
			}
		}

		public bool UseCustomArguments
		{
			get
			{
				// Assumes the checkbox never holds the indeterminate null state.
				return chkCustomizeArguments.IsChecked!.Value;
			}

			set
			{
				chkCustomizeArguments.IsChecked = value;
			}
		}

		public string Arguments
		{
			get
			{
				return txtArguments.Text.Trim();
			}

			set
			{
				txtArguments.Text = value;
			}
		}

		#endregion

		#region Availability of controls

		private void SetAvailabilityOfControls()
		{
			WpfUtil.EnableControls(chkCustomizeArguments.IsChecked!.Value, new UIElement[]
			{
				txtArguments,
			});
		}

		#endregion

		#region Public methods

		public static bool ShowFileAssociationDialog(FileAssociationModel fileAssociation, Window owner)
		{
			var dialog = new FileAssociationDialog()
			{
				FileAssociation = fileAssociation,
				Owner = owner,
			};

			// Closing the dialog any way other than a successful OK yields false.
			return dialog.ShowDialog()!.Value;
		}

		#endregion
	}
}
