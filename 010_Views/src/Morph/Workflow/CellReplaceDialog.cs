/*
 * A resizable modal dialog with two text boxes. ShowCellReplaceDialog prefills the replace text
 * and shows the dialog. It returns whether OK was pressed, with the Value box's text as the
 * output. On cancel the output is an empty string.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Morph.Workflow
{
	partial class CellReplaceDialog
	{
		public CellReplaceDialog()
		{
			InitializeComponent();
		}

		protected override void OnInitialized( EventArgs e )
		{
			base.OnInitialized( e );

			// Set after base initialization so the window keeps a user-resizable manual size
			// instead of fitting its content.
			this.ResizeMode    = ResizeMode.CanResizeWithGrip;
			this.SizeToContent = SizeToContent.Manual;
		}

		private void window_Loaded( object sender, RoutedEventArgs e )
		{
			this.ApplyStyles<Button>( nameof(btnCancel) );
		}

		private void btnOK_Click( object sender, RoutedEventArgs e )
		{
			// Setting DialogResult closes the dialog and makes ShowDialog return true.
			DialogResult = true;
		}




		public string ReplaceValue
		{
			get => txtReplaceValue.Text;
			set => txtReplaceValue.Text = value;
		}

		public string Value
		{
			get => txtValue.Text;
			set => txtValue.Text = value;
		}

        public static bool ShowCellReplaceDialog( string replaceValue, out string value )
        {
            var dlg = new CellReplaceDialog
            {
				ReplaceValue = replaceValue
			};

			bool resultOk = (bool)dlg.ShowDialog();

			value = resultOk ? dlg.Value : string.Empty;
			return resultOk;
		}
	}
}
