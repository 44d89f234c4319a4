/// <summary>
/// A mutable description of one connector kind. It records its display name, type name,
/// description, three Type references, four flags and a list of ColumnTypeInfo value items. Every
/// accessor reads or writes its field directly, with no validation or change notification.
/// </summary>
internal sealed class ConnectorDefinition {
	private bool isEditable;

	private global::System.Type dataConnectorType;

	private global::System.Type sourceType;

	private global::System.Type targetType;

	private bool isRequired;

	private bool isHidden;

	private bool isReadOnly;

	/// <summary>
	/// The string fields start as empty strings rather than null, so reading them before they are
	/// set returns empty text.
	/// </summary>
	private string displayName = string.Empty;

	private string typeName = string.Empty;

	private string description = string.Empty;

	/// <summary>
	/// The list is created once and is readonly. GetValueItems hands out this same instance, so
	/// callers fill and edit it in place instead of replacing it.
	/// </summary>
	private readonly global::System.Collections.Generic.List<global::ColumnTypeInfo> valueItems = new global::System.Collections.Generic.List<global::ColumnTypeInfo>();

	public string DisplayName {
		get {
			return displayName;
		}
		set {
			displayName = value;
		}
	}

	public string GetTypeName() {
		return typeName;
	}

	public void SetTypeName(string value) {
		typeName = value;
	}

	public string GetDescription() {
		return description;
	}

	public void SetDescription(string value) {
		description = value;
	}

	public bool IsEditable {
		get {
			return isEditable;
		}
		set {
			isEditable = value;
		}
	}

	public global::System.Type DataConnectorType {
		get {
			return dataConnectorType;
		}
		set {
			dataConnectorType = value;
		}
	}

	public global::System.Type GetSourceType() {
		return sourceType;
	}

	public void SetSourceType(global::System.Type value) {
		sourceType = value;
	}

	public global::System.Type GetTargetType() {
		return targetType;
	}

	public void SetTargetType(global::System.Type value) {
		targetType = value;
	}

	public bool GetIsRequired() {
		return isRequired;
	}

	public void SetIsRequired(bool value) {
		isRequired = value;
	}

	public bool GetIsHidden() {
		return isHidden;
	}

	public void SetIsHidden(bool value) {
		isHidden = value;
	}

	public bool GetIsReadOnly() {
		return isReadOnly;
	}

	public void SetIsReadOnly(bool value) {
		isReadOnly = value;
	}

	public global::System.Collections.Generic.List<global::ColumnTypeInfo> GetValueItems() {
		return valueItems;
	}

	/// <summary>
	/// Any place that renders the object as text, such as a plain list item, shows DisplayName.
	/// When DisplayName was set to null, that place gets null.
	/// </summary>
	public override string ToString() {
		return DisplayName;
	}
}
