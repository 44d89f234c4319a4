/*
 * Holds window placements and view flags and saves them as one child XML element named by
 * GetElementName. The placement fields start null and receive fresh objects in ResetToDefaults,
 * which must run before ReadFrom or WriteTo because both call into every placement. Each placement
 * and settings object reads and writes its own part of the element, and this class handles only
 * the three boolean flags itself.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.CSContracts.Configuration;

internal sealed class ViewSettings3
{
	private LocationAndSize _MainWindowPlacement;
	private LocationAndSize _WorkAreaPlacement;
	private LocationAndSize _ModuleDiagramPlacement;
	private LocationAndSize _GridPlacement;
	private LocationAndSize _GroupPlacement;
	private LocationAndSize _DialogPlacement;
	private LocationAndSize _ReportPlacement;
	private bool _IsMaximized;
	/// <summary>
	/// Name of the child element used by both ReadFrom and WriteTo; a different name at write time
	/// than at read time leaves saved settings unread.
	/// </summary>
	private string _ElementName = ResourceStrings.GetString(548583626);
	private WindowLayoutSettings2 _WorkAreaSettings = new WindowLayoutSettings2();
	private MainWindowSettings2 _ModuleDiagramSettings = new MainWindowSettings2(null);
	private bool _ShowOverview = true;
	private bool _ShowToolbar = true;

	public string GetElementName() => _ElementName;

	public void SetElementName(string name) => _ElementName = name;

	public WindowLayoutSettings2 GetWorkAreaSettings() => _WorkAreaSettings;

	public MainWindowSettings2 GetModuleDiagramSettings() => _ModuleDiagramSettings;

	public LocationAndSize GetMainWindowPlacement() => _MainWindowPlacement;

	private void SetMainWindowPlacement(LocationAndSize value) => _MainWindowPlacement = value;

	public LocationAndSize GetWorkAreaPlacement() => _WorkAreaPlacement;

	private void SetWorkAreaPlacement(LocationAndSize value) => _WorkAreaPlacement = value;

	public LocationAndSize GetModuleDiagramPlacement() => _ModuleDiagramPlacement;

	private void SetModuleDiagramPlacement(LocationAndSize value) => _ModuleDiagramPlacement = value;

	public LocationAndSize GetGridPlacement() => _GridPlacement;

	private void SetGridPlacement(LocationAndSize value) => _GridPlacement = value;

	public LocationAndSize GetGroupPlacement() => _GroupPlacement;

	private void SetGroupPlacement(LocationAndSize value) => _GroupPlacement = value;

	public LocationAndSize GetDialogPlacement() => _DialogPlacement;

	private void SetDialogPlacement(LocationAndSize value) => _DialogPlacement = value;

	public LocationAndSize GetReportPlacement() => _ReportPlacement;

	private void SetReportPlacement(LocationAndSize value) => _ReportPlacement = value;

	public bool GetIsMaximized() => _IsMaximized;

	public void SetIsMaximized(bool value) => _IsMaximized = value;

	public bool GetShowOverview() => _ShowOverview;

	public void SetShowOverview(bool value) => _ShowOverview = value;

	public bool GetShowToolbar() => _ShowToolbar;

	public void SetShowToolbar(bool value) => _ShowToolbar = value;

	//======================================================

	public void ResetToDefaults()
	{
		// Resets the two settings objects in place, then replaces every placement with a new
		// object, so placement references obtained earlier from the getters keep their old values.
		GetWorkAreaSettings().ResetLocationAndSize();
		GetModuleDiagramSettings().ResetLayout();
		//
		SetMainWindowPlacement(new LocationAndSize(ResourceStrings.GetString(548583676), 800, 450));
		SetWorkAreaPlacement(new LocationAndSize(ResourceStrings.GetString(548583650), 700, 500));
		SetDialogPlacement(new LocationAndSize(ResourceStrings.GetString(548583561), 500, 150));
		SetReportPlacement(new LocationAndSize(ResourceStrings.GetString(548583606), 500, 450));
		SetModuleDiagramPlacement(new LocationAndSize(ResourceStrings.GetString(548583503), 600, 500));
		SetGridPlacement(new LocationAndSize(ResourceStrings.GetString(548583532), 800, 600));
		SetGroupPlacement(new LocationAndSize(ResourceStrings.GetString(548583438), 600, 500));
	}

	//======================================================

	public void ReadFrom(XElement element)
	{
		// Element returns the first matching child; when there is none, nothing is read and all
		// current values stay.
		XElement e = element.Element(GetElementName());
		if (e != null)
		{
			GetWorkAreaSettings().Load(e);
			GetModuleDiagramSettings().Load(e);
			GetMainWindowPlacement().Read(e);
			GetWorkAreaPlacement().Read(e);
			GetDialogPlacement().Read(e);
			GetReportPlacement().Read(e);
			GetModuleDiagramPlacement().Read(e);
			GetGridPlacement().Read(e);
			GetGroupPlacement().Read(e);
			// Each flag is read with its current value passed as the default.
			SetIsMaximized(XmlUtil.GetXElementBoolValue(e, ResourceStrings.GetString(548583470), GetIsMaximized()));
			SetShowOverview(XmlUtil.GetXElementBoolValue(e, ResourceStrings.GetString(548585423), GetShowOverview()));
			SetShowToolbar(XmlUtil.GetXElementBoolValue(e, ResourceStrings.GetString(548585460), GetShowToolbar()));
		}
	}

	public void WriteTo(XElement element)
	{
		// A new element is built on every call and appended rather than merged: writing twice into
		// the same parent leaves two children, and ReadFrom then reads the first one.
		XElement e = new XElement(GetElementName());
		GetWorkAreaSettings().Save(e);
		GetModuleDiagramSettings().Save(e);
		GetMainWindowPlacement().Save(e);
		GetWorkAreaPlacement().Save(e);
		GetDialogPlacement().Save(e);
		GetReportPlacement().Save(e);
		GetModuleDiagramPlacement().Save(e);
		GetGridPlacement().Save(e);
		GetGroupPlacement().Save(e);
		e.Add(
			new XElement(ResourceStrings.GetString(548583470), GetIsMaximized()),
			new XElement(ResourceStrings.GetString(548585423), GetShowOverview()),
			new XElement(ResourceStrings.GetString(548585460), GetShowToolbar()));
		element.Add(e);
	}
}
