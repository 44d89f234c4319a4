using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.Controls;
using Morph.CSContracts.Util;
using Morph.HomeScreen;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed class HomePanel : UserControl, System.Windows.Markup.IComponentConnector
{
	private bool expanded;
	internal Grid ExpandedPanel;
	internal Morph.Controls.ImageButton MenuButton;
	internal ToggleGroup ModeSource;
	internal ToolBarTray LearnToolbar;
	internal IconLabel LearnButtonOne;
	internal IconLabel LearnButtonTwo;
	internal IconLabel LearnButtonThree;
	internal IconLabel LearnButtonFour;
	internal IconLabel LearnButtonFive;
	internal ToolBarTray DiscoverToolbar;
	internal IconLabel DiscoverButtonOne;
	internal IconLabel DiscoverButtonTwo;
	internal IconLabel DiscoverButtonThree;
	internal IconLabel DiscoverButtonFour;
	internal IconLabel DiscoverButtonFive;
	internal Grid CollapsedPanel;
	internal LinkTextBlock LearnButtonOneTile;
	internal LinkTextBlock LearnButtonTwoTile;
	internal LinkTextBlock LearnButtonThreeTile;
	internal LinkTextBlock LearnButtonFourTile;
	internal LinkTextBlock LearnButtonFiveTile;
	internal LinkTextBlock DiscoverButtonOneTile;
	internal LinkTextBlock DiscoverButtonTwoTile;
	internal LinkTextBlock DiscoverButtonThreeTile;
	internal LinkTextBlock DiscoverButtonFourTile;
	internal LinkTextBlock DiscoverButtonFiveTile;
	internal Morph.Controls.ImageButton CollapseButton;
	private bool contentLoaded;

	public HomePanel()
	{
		InitializeComponent();
		SetExpanded(true);
		WpfUtil.SetToolTip(ResourceStrings.ResolveString(548508287), LearnButtonOne, LearnButtonOneTile);
		WpfUtil.SetToolTip(ResourceStrings.ResolveString(548508256), LearnButtonTwo, LearnButtonTwoTile);
		WpfUtil.SetToolTip(ResourceStrings.ResolveString(548508223), LearnButtonThree, LearnButtonThreeTile);
		WpfUtil.SetToolTip(ResourceStrings.ResolveString(548508142), LearnButtonFour, LearnButtonFourTile);
		WpfUtil.SetToolTip(ResourceStrings.ResolveString(548508035), LearnButtonFive, LearnButtonFiveTile);
		WpfUtil.SetToolTip(ResourceStrings.ResolveString(548508067), DiscoverButtonOne, DiscoverButtonOneTile);
		WpfUtil.SetToolTip(ResourceStrings.ResolveString(548508029), DiscoverButtonTwo, DiscoverButtonTwoTile);
		WpfUtil.SetToolTip(ResourceStrings.ResolveString(548508004), DiscoverButtonFive, DiscoverButtonFiveTile);
		WpfUtil.SetToolTip(ResourceStrings.ResolveString(548507967), DiscoverButtonThree, DiscoverButtonThreeTile);
		WpfUtil.SetToolTip(ResourceStrings.ResolveString(548507860), DiscoverButtonFour, DiscoverButtonFourTile);
	}

	private void UpdateModeVisibility()
	{
		WpfUtil.SetVisibility(GetMode() == DiscoverPanelMode.Learn, LearnToolbar);
		WpfUtil.SetVisibility(GetMode() == DiscoverPanelMode.Discover, DiscoverToolbar);
	}

	private void dje_zFCKX47A5ZPZVCHVFRWJPX_ejd(object sender, System.EventArgs e)
	{
		UpdateModeVisibility();
	}

	private void dje_zTLQVQRGL4MN7PDA_ejd(object sender, RoutedEventArgs e)
	{
		SetExpanded(true);
	}

	private void dje_zX37SWEZDRZJBR82_ejd(object sender, RoutedEventArgs e)
	{
		SetExpanded(false);
	}

	private void dje_zX4NJTFAASMP77MHFMRRVR4S8NZ2Q_ejd(object sender, RoutedEventArgs e)
	{
		QuickTutorialManager.ShowTip(Window.GetWindow(this));
	}

	private void dje_zNXCJUUD3TQP9GTWBW7UV37YAY4XA_ejd(object sender, RoutedEventArgs e)
	{
		Global.OpenTutorials();
	}

	private void dje_z7SEQ99P8S2UFX66LN8NDZ_ejd(object sender, RoutedEventArgs e)
	{
		Global.OpenYouTube();
	}

	private void dje_zYJAQ7R5CEBSG5SA_ejd(object sender, RoutedEventArgs e)
	{
		Global.OpenCommunity();
	}

	private void dje_zUK3EP4QBQGZNSRQ_ejd(object sender, RoutedEventArgs e)
	{
		Global.OpenHelp();
	}

	private void dje_zKVXUU7T33MVWU4Q_ejd(object sender, RoutedEventArgs e)
	{
		Global.OpenServerPage();
	}

	private void dje_z7HEJUTM2YH8GCZKRPXNAS_ejd(object sender, RoutedEventArgs e)
	{
		Global.OpenCSViewerPage();
	}

	private void dje_zCCCA8GTB558XR6Q_ejd(object sender, RoutedEventArgs e)
	{
		Global.OpenGatewayPage();
	}

	private void dje_zFUMQGK59A64J9DTNW7WHA_ejd(object sender, RoutedEventArgs e)
	{
		Global.OpenLinkedInPage();
	}

	private void dje_zF2WTBUS5ZM69B7A_ejd(object sender, RoutedEventArgs e)
	{
		SubscribeDialog.ShowSubscribeDialog();
	}

	public DiscoverPanelMode GetMode()
	{
		return (DiscoverPanelMode)ModeSource.SelectedIndex;
	}

	public void SetMode(DiscoverPanelMode mode)
	{
		ModeSource.SelectedIndex = (int)mode;
		UpdateModeVisibility();
	}

	public bool IsExpanded()
	{
		return expanded;
	}

	public void SetExpanded(bool value)
	{
		expanded = value;
		UpdateExpandedVisibility();
	}

	private void UpdateExpandedVisibility()
	{
		WpfUtil.SetVisibility(expanded, ExpandedPanel);
		WpfUtil.SetVisibility(!expanded, CollapsedPanel);
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	public void InitializeComponent()
	{
		if (contentLoaded)
		{
			return;
		}
		contentLoaded = true;
		System.Uri resourceLocator = new System.Uri(ResourceStrings.ResolveString(548507880), System.UriKind.Relative);
		System.Windows.Application.LoadComponent(this, resourceLocator);
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
	{
		return System.Delegate.CreateDelegate(delegateType, this, handler);
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
		case 1:
			ExpandedPanel = (Grid)target;
			break;
		case 2:
			MenuButton = (Morph.Controls.ImageButton)target;
			break;
		case 3:
			ModeSource = (ToggleGroup)target;
			ModeSource.SelectionChanged += dje_zFCKX47A5ZPZVCHVFRWJPX_ejd;
			break;
		case 4:
			LearnToolbar = (ToolBarTray)target;
			break;
		case 5:
			LearnButtonOne = (IconLabel)target;
			break;
		case 6:
			LearnButtonTwo = (IconLabel)target;
			break;
		case 7:
			LearnButtonThree = (IconLabel)target;
			break;
		case 8:
			LearnButtonFour = (IconLabel)target;
			break;
		case 9:
			LearnButtonFive = (IconLabel)target;
			break;
		case 10:
			DiscoverToolbar = (ToolBarTray)target;
			break;
		case 11:
			DiscoverButtonOne = (IconLabel)target;
			break;
		case 12:
			DiscoverButtonTwo = (IconLabel)target;
			break;
		case 13:
			DiscoverButtonThree = (IconLabel)target;
			break;
		case 14:
			DiscoverButtonFour = (IconLabel)target;
			break;
		case 15:
			DiscoverButtonFive = (IconLabel)target;
			break;
		case 16:
			CollapsedPanel = (Grid)target;
			break;
		case 17:
			LearnButtonOneTile = (LinkTextBlock)target;
			break;
		case 18:
			LearnButtonTwoTile = (LinkTextBlock)target;
			break;
		case 19:
			LearnButtonThreeTile = (LinkTextBlock)target;
			break;
		case 20:
			LearnButtonFourTile = (LinkTextBlock)target;
			break;
		case 21:
			LearnButtonFiveTile = (LinkTextBlock)target;
			break;
		case 22:
			DiscoverButtonOneTile = (LinkTextBlock)target;
			break;
		case 23:
			DiscoverButtonTwoTile = (LinkTextBlock)target;
			break;
		case 24:
			DiscoverButtonThreeTile = (LinkTextBlock)target;
			break;
		case 25:
			DiscoverButtonFourTile = (LinkTextBlock)target;
			break;
		case 26:
			DiscoverButtonFiveTile = (LinkTextBlock)target;
			break;
		case 27:
			CollapseButton = (Morph.Controls.ImageButton)target;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}
}
