/*
 * Fetches the folder names available through an email data connector and lets the user pick one.
 * It returns null for a missing connector, no folders, cancellation, a dismissed picker or an
 * error. One CancellationTokenSource is shared: a new pick cancels the previous fetch, and
 * CancelPicker cancels the current one. A wait cursor and a cancellable blocking dialog are shown
 * while folders load, and the finally block closes the dialog and restores the cursor on every
 * path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Network;
using Morph.CSContracts.Util;
using Morph.Engine.Email;
using Views;

internal static class FolderPicker
{
	private static CancellationTokenSource? cancellationSource = null;

	public static async Task<string?> PickFolderNameAsync(
		DataConnectorBase dataConnector,
		ISslManager sslcertificateValidation,
		string currentMailboxName,
		Window ownerWindow)
	{
		if (dataConnector is null)
		{
			return null;
		}

		try
		{
			// Stops any fetch still running before its source is replaced.
			CancelPicker();

			cancellationSource = new CancellationTokenSource();

			Mouse.OverrideCursor = Cursors.Wait;

			// Handing the source to the dialog lets the user cancel the fetch that follows.
			DialogLauncher.ShowBlockingDialog(Localizer.Localize(ResourceStrings.ResolveString(548435146)), cancellationSource, ownerWindow, 200);

			var emailFolderNameService = new EmailFolderNamesService(sslcertificateValidation);

			var folderNamesTask = emailFolderNameService.GetAllFolderNames(cancellationSource.Token, dataConnector.ToDefaultChoice());

			var folderNames = await folderNamesTask;

			DialogLauncher.OnDialogClosed();

			Mouse.OverrideCursor = null;

			if (!CollectionUtil.IsEnumerableNullOrEmpty(folderNames))
			{
				// The current mailbox name is preselected; on confirmation the picker replaces it
				// with the chosen item.
				object selectedFolderNameAsObject = currentMailboxName;

				if (SelectFromItemsWindow.ShowPicker(folderNames, ref selectedFolderNameAsObject, null, ResourceStrings.ResolveString(548542927), ownerWindow))
				{
					return selectedFolderNameAsObject.ToString();
				}
			}

			return null;
		}
		catch (OperationCanceledException)
		{
			// The user can cancel the loader dialog, which cancels the retrieval.
			return null;
		}
		catch (Exception ex)
		{
			DialogLauncher.OnDialogClosed();
			Mouse.OverrideCursor = null;

			// The exception's message is appended to the localized error text.
			MessageDialogs.ShowError(ResourceStrings.ResolveString(548435180) + ex.Message, ownerWindow);

			return null;
		}
		finally
		{
			DialogLauncher.OnDialogClosed();
			Mouse.OverrideCursor = null;
		}
	}

	public static void CancelPicker()
	{
		// Cancel the retrieval of folder names.
		cancellationSource?.Cancel();
	}
}
