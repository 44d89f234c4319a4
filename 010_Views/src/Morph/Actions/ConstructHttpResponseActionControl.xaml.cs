/*
 * Edits a ConstructHttpResponseAction through a combo box that picks a response type. A matching
 * child editor (success, file download, redirect or error) is then created and placed in the grid.
 * ShowPropertiesOverride builds a new child only when none exists or when the selected type
 * differs from the action's type; otherwise it reloads the existing child's state. Apply saves the
 * child's state and copies its response into the action, so ShowPropertiesOverride must have built
 * a child before Apply runs.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Views;

namespace Morph.Actions;

/// <summary>
/// Логика взаимодействия для ConstructHttpResponseActionControl.xaml
/// </summary>
internal partial class ConstructHttpResponseActionControl : Views.ActionEditorBase
{
	#region Fields

	private HttpResponseEditorBase? _responseControl;

	#endregion

	#region Constructor

	public ConstructHttpResponseActionControl()
	{
		InitializeComponent();
	}

	#endregion

	#region Properties

	public ConstructHttpResponseAction CastedAction => (ConstructHttpResponseAction)Action;

	#endregion

	#region Methods

	public override void ShowPropertiesOverride()
	{
		// LoadCommandControl builds the child from the combo box selection, so the combo box is
		// initialized from the action's type first.
		if (_responseControl == null || ResponseType != CastedAction.ResponseType)
		{
			cboResponseType.Initialize(CastedAction.ResponseType);

			LoadCommandControl();
		}
		else
		{
			_responseControl.LoadState();	
		}
	}
	
	public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
	{
		if (ResponseType != CastedAction.ResponseType)
		{
			propertyChanges.AddItem(nameof(ConstructHttpResponseAction.ResponseType), CastedAction.ResponseType,
				ResponseType);
		}

		// While no child editor exists yet, only the type change can be recorded.
		_responseControl?.CollectChanges(propertyChanges);
	}

	public override void Apply()
	{
		CastedAction.ResponseType = ResponseType;

		_responseControl!.SaveState();
		CastedAction.Response = _responseControl.GetResponse();
	}
	
	#endregion

	#region Private methods

	private void LoadCommandControl()
	{
		// The previous child is told to hide its loading state and is detached from the grid
		// before its replacement is added.
		if (_responseControl != null)
		{
			_responseControl.HideLoading();
			grid.Children.Remove(_responseControl);
		}

		if (ResponseType == HttpResponseType.Success)
		{
			_responseControl = new HttpResponseSuccess(CastedAction.ResponseSuccess);
		}
		else if (ResponseType == HttpResponseType.FileDownload)
		{
			_responseControl = new HttpResponseFileDownloadEditor(CastedAction.ResponseFileDownload);
		}
		else if (ResponseType == HttpResponseType.Redirect)
		{
			_responseControl = new HttpRedirectEditor(CastedAction.ResponseRedirect);
		}
		else if (ResponseType == HttpResponseType.Error)
		{
			_responseControl = new HttpResponseErrorEditor(CastedAction.ResponseError);
		}

		WpfUtil.AddToGrid(_responseControl, grid, 0, 1, 2, 1);
		_responseControl!.SetActionContainer(Container!);
		_responseControl.LoadState();
		// Edits inside the child raise this editor's own property-changed notification.
		_responseControl.WatchControls(RaisePropertyChanged);
		Container!.Resize();
	}

	#endregion

	#region EventHandlers

	private void cboResponseType_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		// While isRefreshing is set, a selection change does not rebuild the child editor.
		if (!isRefreshing)
		{
			LoadCommandControl();
		}
	}
	#endregion

	#region Private properties

	private HttpResponseType ResponseType
	{
		get => cboResponseType.SelectedEnumValue<HttpResponseType>();
		set => cboResponseType.SelectedValue = value;
	}

	#endregion
}
