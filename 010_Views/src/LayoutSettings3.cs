/// <summary>
/// Holds a window location and size, an integer-list configuration, a docked flag and a note, and
/// moves them to and from one named child element of an XML parent. The constructor keeps the
/// default element name when it is given null or empty text, and it always starts with a 700 by 500
/// window size. LoadFromXml and SaveToXml must use the same element names for each value, or saved
/// values will not be read back.
/// </summary>
internal sealed class LayoutSettings3 {
	private global::Morph.CSContracts.Configuration.LocationAndSize windowSize;

	private bool isDocked;

	private string elementName = "ExceptionPictureIndexSettings";

	private global::Morph.CSContracts.Configuration.IntListConfiguration intListSettings = new global::Morph.CSContracts.Configuration.IntListConfiguration("ExceptionPictureIndexes");

	private string layoutNote = string.Empty;

	public LayoutSettings3(string elementName = null) {
		if (!string.IsNullOrEmpty(elementName)) {
			SetElementName(elementName);
		}
		ResetWindowSize();
	}

	public string GetElementName() {
		return elementName;
	}

	public void SetElementName(string value) {
		elementName = value;
	}

	public global::Morph.CSContracts.Configuration.LocationAndSize GetWindowSize() {
		return windowSize;
	}

	private void SetWindowSize(global::Morph.CSContracts.Configuration.LocationAndSize value) {
		windowSize = value;
	}

	public global::Morph.CSContracts.Configuration.IntListConfiguration GetIntListSettings() {
		return intListSettings;
	}

	public void SetIntListSettings(global::Morph.CSContracts.Configuration.IntListConfiguration value) {
		intListSettings = value;
	}

	public bool GetIsDocked() {
		return isDocked;
	}

	public void SetIsDocked(bool value) {
		isDocked = value;
	}

	public string GetLayoutNote() {
		return layoutNote;
	}

	public void SetLayoutNote(string value) {
		layoutNote = value;
	}

	/// <summary>
	/// This replaces the size object, so any reference obtained earlier from GetWindowSize no
	/// longer belongs to these settings.
	/// </summary>
	public void ResetWindowSize() {
		SetWindowSize(new global::Morph.CSContracts.Configuration.LocationAndSize(700, 500));
	}

	/// <summary>
	/// Nothing changes when the named child is absent, so a first run keeps the defaults.
	/// </summary>
	public void LoadFromXml(global::System.Xml.Linq.XElement parent) {
		global::System.Xml.Linq.XElement xElement = parent.Element(GetElementName());
		if (xElement != null) {
			GetWindowSize().Read(xElement);
			GetIntListSettings().Read(xElement);
			// A missing flag element reads as false, and a missing note element reads as empty
			// text.
			SetIsDocked(global::Morph.CSContracts.Util.XmlUtil.GetXElementBoolValue(xElement, "FilterBlankRows", false));
			SetLayoutNote(global::Morph.CSContracts.Util.XmlUtil.GetXElementValue(xElement, "PictureFolder", string.Empty));
		}
	}

	public void SaveToXml(global::System.Xml.Linq.XElement parent) {
		// Each call adds a new child, so saving twice into the same parent leaves two children,
		// and LoadFromXml, through Element, reads only the first.
		global::System.Xml.Linq.XElement xElement = new global::System.Xml.Linq.XElement(GetElementName());
		parent.Add(xElement);
		GetWindowSize().Save(xElement);
		GetIntListSettings().Save(xElement);
		xElement.Add(new global::System.Xml.Linq.XElement("FilterBlankRows", GetIsDocked()));
		// The note is written only when it is not empty, which LoadFromXml turns back into empty
		// text, so the round trip keeps the value.
		global::Morph.CSContracts.Util.XmlUtil.AddStringElementIfNotEmpty(xElement, "PictureFolder", GetLayoutNote());
	}
}
