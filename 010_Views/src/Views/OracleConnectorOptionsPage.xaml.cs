/*
 * Edits an Oracle connection's fetch size through a checkbox that enables a numeric field. When a
 * connector is set, the checkbox reflects whether FetchSize has a value and the field shows that
 * value. Assigning writes the field to FetchSize, or null when the box is unchecked. TryRun
 * validates the field only while the box is checked.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using Morph.Wpf.Common.Utils;
using CheckBox = System.Windows.Controls.CheckBox;
using Label = System.Windows.Controls.Label;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;

namespace Views;

internal sealed partial class OracleConnectorOptionsPage : DataConnectedControlBase {

	public OracleConnectorOptionsPage() {
		InitializeComponent();
	}

	/// <summary>
	/// Null when the current connector is not an OracleDataConnector.
	/// </summary>
	private OracleDataConnector OracleDataConnector => DataConnector as OracleDataConnector;

	#region methods

	/// <summary>
	/// Overrides superimplementation.
	/// </summary>
	public override void OnDataConnectorChanged()
	{
		if (OracleDataConnector != null)
		{
			// Example: FetchSize 500 checks the box and shows 500; null unchecks it and leaves the
			// field's text, which Enable then disables.
			SetUseCustomizedOptions(OracleDataConnector.FetchSize.HasValue);
			if (IsUseCustomizedOptions())
				SetPrefetch(OracleDataConnector.FetchSize);
		}

		Enable();
	}

	/// <summary>
	/// Overrides superimplementation.
	/// </summary>
	public override void Initialize()
	{
		// Pushes the page's current values into the connector.
		OnConnectorAssigned(OracleDataConnector);
	}

	/// <summary>
	///       Assigns values to currently edited connection
	/// </summary>
	public override void OnConnectorAssigned(DbDataConnectorBase dbConnection) {
		if (dbConnection is OracleDataConnector db)
			db.FetchSize = IsUseCustomizedOptions() ? GetPrefetch() : default;
	}

	/// <summary>
	///     Validates the fetch size when customized options are used.
	/// </summary>
	public override bool TryRun(Action onValidationFailAction = null)
	{
		// An unchecked box always passes; a checked box passes only if the field validates.
		if (IsUseCustomizedOptions() 
		    && !FetchSizeField.Validate(ResourceStrings.ResolveString(548482793), onValidationFailAction)) {
			return false;
		}

		return true;
	}
	#endregion

	#region event handling

	private void useCustomizedOptionsCheckBoxHandle(object sender, RoutedEventArgs e) {
		Enable();
		// Checking fills the field with DefaultFetchSize, and unchecking clears it to null.
		if (IsUseCustomizedOptions())
			SetPrefetch(OracleDataConnector.DefaultFetchSize);
		else SetPrefetch(default);
	}
	#endregion

	#region privates

	private void Enable() {
		WpfUtil.EnableControls(IsUseCustomizedOptions(), FetchSizeField);
	}

	private bool IsUseCustomizedOptions() {
		// An indeterminate (null) checkbox counts as unchecked.
		return FetchSizeCheckBox.IsChecked.GetValueOrDefault();
	}

	private void SetUseCustomizedOptions(bool value) {
		FetchSizeCheckBox.IsChecked = value;
	}

	private int? GetPrefetch() {
		return FetchSizeField.GetValueAsInt();
	}

	private void SetPrefetch(int? value) {
		FetchSizeField.SetValueFromInt(value);
	}
	#endregion
}
