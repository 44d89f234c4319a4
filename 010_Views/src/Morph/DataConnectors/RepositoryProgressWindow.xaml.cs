/*
 * A modal window switches between a progress view and an error view, driven by one flag.
 * ShowProgress and ShowError set that flag (ShowError also fills the error control), then
 * SetAvailabilityOfControls shows the matching panel. The dialog wrappers set the mode before
 * ShowDialog blocks. The Reconnect button raises ReconnectRequest for subscribers to handle.
 */
namespace Morph.DataConnectors;

using System;
using System.Windows;
using Morph.CSContracts.Errors;
using Morph.Wpf.Common.Utils;

/// <summary>
/// Window that displays repository initialization progress, or an error message when initialization has failed.
/// </summary>
internal partial class RepositoryProgressWindow
{
    /// <summary>
    /// False until ShowError sets it, so a new window starts in progress mode.
    /// </summary>
    private bool _isError;

	public RepositoryProgressWindow(Window owner)
	{
	    Owner = owner;
        
	    InitializeComponent();
	}

	// Actions

	private void window_Loaded(object sender, RoutedEventArgs e)
	{
		WpfUtil.CenterOwner(this);
		// With the title-bar close button gone, btnClose is the way to close from the UI, and
		// SetAvailabilityOfControls enables it only in error mode.
		WpfUtil.RemoveWindowCloseButton(this);
	}

	private void btnReconnect_Click(object sender, RoutedEventArgs e)
	{
		OnReconnectRequest(EventArgs.Empty);
	}

	private void btnConnectorManager_Click(object sender, RoutedEventArgs e)
	{
		Close();
		DataConnectorsDialog.ShowDataConnectorsDialog(null);
	}

	private void btnClose_Click(object sender, RoutedEventArgs e)
	{
		Close();
	}
	
	private void SetAvailabilityOfControls()
	{
		WpfUtil.SetVisibility(_isError, ctlErrors, pnlErrorButtons);
		WpfUtil.SetVisibility(!_isError, ctlProgress);
		WpfUtil.EnableControls(_isError, btnClose);
	}

	// Interface

	public void ShowProgress()
	{
		_isError = false;
		SetAvailabilityOfControls();
	}
			
	public void ShowError(Exception ex)
	{
		ctlErrors.SetProject(Global.Project);
		ctlErrors.SetContextText(Global.TempPath);
		ctlErrors.ShowEvents(new[] { new Error(ex, null) });
		_isError = true;
		SetAvailabilityOfControls();
	}
	
	public bool? ShowProgressDialog()
	{
		ShowProgress();
		return ShowDialog();
	}
	
	public bool? ShowErrorDialog(Exception ex)
	{
		ShowError(ex);
		return ShowDialog();
	}

	// Events

	public event EventHandler ReconnectRequest;
	
	// Event Raisers

	protected virtual void OnReconnectRequest(EventArgs e)
	{
		// Copying the handler to a local keeps a subscriber that unsubscribes between the null
		// check and the call from causing a null invocation.
		EventHandler handler = ReconnectRequest;
		if (handler != null)
			handler(this, e);
	}
}
