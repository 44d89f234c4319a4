namespace App.Views
{
	using System;
	using System.Threading;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Interop;
	using System.Windows.Media.Imaging;

	using Morph.CSContracts.Localization;
	using Morph.CSContracts.Util;

	///    Interaction logic for the error window displaying an exception message.
	internal sealed partial class ErrorDialog : DialogWindowBase
	{
		/// <summary>
		/// Optional; when null the dialog shows only the message, with no details.
		/// </summary>
		private Exception exception;

        ///    Initializes a new instance of the <see cref="ErrorDialog" /> class.
		public ErrorDialog()
		{
			// InvalidOperationException during construction is swallowed, so the dialog may still
			// open without its icon or loaded handler.
			try
			{
				this.InitializeComponent();

				this.Loaded += this.HandleDialogLoaded;

				// Turns the system error icon's HICON into a WPF image source at its native size.
				this.errorIcon.Source =
					Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			}
			catch (InvalidOperationException)
			{
			}
		}

        ///    Gets or sets the message to display in this dialog.
		public string Message { get; set; }

		public Exception GetException()
		{
			return this.exception;
		}

		public void SetException(Exception ex)
		{
			this.exception = ex;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			this.ResizeMode = ResizeMode.CanResizeWithGrip;
		}

		/// <summary>
		/// Sets up the dialog when the dialog has finished loading
		/// </summary>
		/// <param name="sender">
		/// The object sending the event
		/// </param>
		/// <param name="e">
		/// Arguments of the event
		/// </param>
		private void HandleDialogLoaded(object sender, RoutedEventArgs e)
		{
			WpfUtil.RemoveWindowMinimizeButton(this);
			WpfUtil.RemoveWindowMaximizeButton(this);

			this.messageText.Text = this.Message;

			// The details text is built as outer message, type and stack trace, then the same
			// three for one level of inner exception only; deeper inner exceptions are not shown.
			if (this.GetException() != null)
			{
                //    Message
                this.detailsBox.Text = this.GetException().Message + StringUtil.NEWLINE;

                //    Type
                this.detailsBox.Text += this.LocalizeText(CoreStringResources.UTIL_EXCEPTION_REP_TYPE) +
				                        this.GetException().GetType()?.ToString() + StringUtil.NEWLINE;

                //    Stacktrace
                this.detailsBox.Text += this.LocalizeText(CoreStringResources.UTIL_EXCEPTION_REP_STACKTRACE) + StringUtil.NEWLINE +
				                        this.GetException().StackTrace;

				if (this.GetException().InnerException != null)
				{
                    //    Inner Exception stuff
                    this.detailsBox.Text +=
						StringUtil.NEWLINE + this.LocalizeText(CoreStringResources.UTIL_EXCEPTION_REP_INNER_EXEC) + StringUtil.NEWLINE;

                    //    Message
                    this.detailsBox.Text += this.GetException().InnerException.Message + StringUtil.NEWLINE;

                    //    Type
                    this.detailsBox.Text += this.LocalizeText(CoreStringResources.UTIL_EXCEPTION_REP_TYPE) +
					                        this.GetException().InnerException.GetType()?.ToString() +
					                        StringUtil.NEWLINE;

                    //    Stacktrace
                    this.detailsBox.Text += this.LocalizeText(CoreStringResources.UTIL_EXCEPTION_REP_STACKTRACE) + StringUtil.NEWLINE +
					                        this.GetException().InnerException.StackTrace;
				}
			}
		}

		/// <summary>
		/// Handler for the button click to close the error window
		/// </summary>
		/// <param name="sender">
		/// The object sending the event
		/// </param>
		/// <param name="e">
		/// Arguments of the event
		/// </param>
		private void HandleOKClicked(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Shows the error window with the given message
		/// </summary>
		/// <param name="ex">
		/// The exception that caused the error
		/// </param>
		/// <param name="header">
		/// Header of dialog
		/// </param>
		/// <param name="errorMessage">
		/// The error to display as the body of the error window
		/// </param>
		public static void ShowError(Exception ex, string header, string errorMessage)
		{
			if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
			{
				var thread = new Thread(() => ShowError(ex, header, errorMessage));
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				thread.Join();
				return;
			}
			try
			{
				// Clears any app-wide wait cursor so the dialog shows a normal pointer.
				Mouse.OverrideCursor = null;

				// No owner, so the dialog does not depend on any particular window being open or
				// valid.
				var errorWindow = new ErrorDialog { Owner = null };

                //    Handle an incomplete header
                errorWindow.Title = string.IsNullOrEmpty(header) ? LocalizeString(CoreStringResources.MISC_ERROR) : header;

                //    Handle an incomplete error message
                errorWindow.Message = string.IsNullOrEmpty(errorMessage) ? LocalizeString(CoreStringResources.UTIL_ERROR) : errorMessage;
				errorWindow.SetException(ex);
				// Modal; blocks until closed. InvalidOperationException from showing is swallowed,
				// so a failed display is silent.
				errorWindow.ShowDialog();
			}
			catch (InvalidOperationException)
			{
			}
		}

        ///    Localize and return the given string in the users current Culture/locale
		private static string LocalizeString(string aString)
		{
			// Never returns null, so the title and message fall back to an empty string at worst.
			return Localizer.Localize(aString) ?? string.Empty;
		}
	}
}
