using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

namespace AnalysisViews
{
	internal sealed class LicenseStatusView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
	{
		internal System.Windows.Controls.TextBlock statusText;

		internal System.Windows.Controls.Grid blockedGrid;

		internal System.Windows.Controls.Grid licensedGrid;

		internal LabeledTextBox holderNameText;

		internal LabeledTextBox logonNameText;

		internal System.Windows.Controls.TextBlock expiryText;

		internal StatusLink renewLink;

		internal System.Windows.Controls.Grid activationGrid;

		internal System.Windows.Controls.Border borderPanel;

		internal LabeledTextBox activationInfoText;

		internal System.Windows.Controls.Button actionButton;

		internal StatusLink supportLink;

		private bool contentLoaded;

		public LicenseStatusView()
		{
			this.InitializeComponent();
		}

		public void RefreshStatus()
		{
			LicenseState state = LicenseManager.GetCurrentState();
			this.statusText.Text = AnalysisViews.Resources.GetString(-1667586891);
			if (state.RequiresActivation())
			{
				this.statusText.Text += AnalysisViews.Resources.GetString(-1667696602);
				this.activationInfoText.Text = state.GetActivationInfo();
				Morph.CSContracts.Util.WpfUtil.SetVisibility(true, new System.Windows.UIElement[]
				{
					this.activationGrid
				});
				Morph.CSContracts.Util.WpfUtil.SetVisibility(false, new System.Windows.UIElement[]
				{
					this.blockedGrid,
					this.licensedGrid
				});
				Morph.CSContracts.Util.WpfUtil.SetVisibility(AppHost.GetSettings().LicenseMode != LicenseMode.Lease, new System.Windows.UIElement[]
				{
					this.supportLink
				});
				return;
			}
			if (state.IsBlocked())
			{
				this.statusText.Text += AnalysisViews.Resources.GetString(-1667586875);
				Morph.CSContracts.Util.WpfUtil.SetVisibility(true, new System.Windows.UIElement[]
				{
					this.blockedGrid
				});
				Morph.CSContracts.Util.WpfUtil.SetVisibility(false, new System.Windows.UIElement[]
				{
					this.activationGrid,
					this.licensedGrid
				});
				return;
			}
			this.statusText.Text += state.GetStatusDescription();
			this.holderNameText.Text = state.GetHolder().Name;
			this.logonNameText.Text = Morph.CSContracts.Util.LicensingUtil.GetUserLogonName();
			DateTime? dateTime = state.GetExpiryDate();
			int daysLeft = 2147483647;
			if (dateTime.HasValue)
			{
				DateTime value = dateTime.Value;
				daysLeft = (int)(value.Date - System.DateTime.Now.Date).TotalDays;
			}
			if (daysLeft <= 14)
			{
				if (daysLeft > 0)
				{
					this.expiryText.Text = AnalysisViews.Resources.GetString(-1667586864) + Morph.CSContracts.Util.ContractsUtil.QuantityString(daysLeft, AnalysisViews.Resources.GetString(-1667685127));
				}
				else
				{
					this.expiryText.Text = AnalysisViews.Resources.GetString(-1667586818);
				}
				if (daysLeft <= 7)
				{
					this.expiryText.Foreground = (System.Windows.Media.Brush)base.FindResource(AnalysisViews.Resources.GetString(-1667725945));
					this.expiryText.Background = (System.Windows.Media.Brush)base.FindResource(AnalysisViews.Resources.GetString(-1667587062));
				}
				else
				{
					this.expiryText.Foreground = (System.Windows.Media.Brush)base.FindResource(AnalysisViews.Resources.GetString(-1667587036));
					this.expiryText.Background = System.Windows.Media.Brushes.Transparent;
				}
			}
			else
			{
				this.expiryText.Text = state.GetExpiryText();
				this.expiryText.Foreground = (System.Windows.Media.Brush)base.FindResource(AnalysisViews.Resources.GetString(-1667587006));
				this.expiryText.Background = System.Windows.Media.Brushes.Transparent;
			}
			Morph.CSContracts.Util.WpfUtil.SetVisibility(true, new System.Windows.UIElement[]
			{
				this.licensedGrid
			});
			Morph.CSContracts.Util.WpfUtil.SetVisibility(false, new System.Windows.UIElement[]
			{
				this.blockedGrid,
				this.activationGrid
			});
			Morph.CSContracts.Util.WpfUtil.SetVisibility(AppHost.GetSettings().LicenseMode != LicenseMode.Lease, new System.Windows.UIElement[]
			{
				this.renewLink
			});
			this.renewLink.LinkText = (state.IsTrial() ? AnalysisViews.Resources.GetString(-1667629440) : AnalysisViews.Resources.GetString(-1667586974));
		}

		private void OnSessionLinkClick(object sender, System.Windows.RoutedEventArgs e)
		{
			Session.ShowLogin();
			this.ClearFocusLater();
		}

		private void OnHelpLinkClick(object sender, System.Windows.RoutedEventArgs e)
		{
			HelpLauncher.ShowHelp();
			this.ClearFocusLater();
		}

		private void OnFileLinkClick(object sender, System.Windows.RoutedEventArgs e)
		{
			FileTaskRunner.Run(null);
			this.ClearFocusLater();
		}

		private void ClearFocusLater()
		{
			base.Dispatcher.BeginInvoke(new System.Action(delegate()
			{
				System.Windows.Input.Keyboard.ClearFocus();
				System.Windows.Input.FocusManager.SetFocusedElement(this, null);
			}), new object[0]);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Uri resourceLocator = new Uri(AnalysisViews.Resources.GetString(-1667586673), UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		internal Delegate CreateHandler(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				this.statusText = (System.Windows.Controls.TextBlock)target;
				return;
			case 2:
				this.blockedGrid = (System.Windows.Controls.Grid)target;
				return;
			case 3:
				this.licensedGrid = (System.Windows.Controls.Grid)target;
				return;
			case 4:
				this.holderNameText = (LabeledTextBox)target;
				return;
			case 5:
				this.logonNameText = (LabeledTextBox)target;
				return;
			case 6:
				this.expiryText = (System.Windows.Controls.TextBlock)target;
				return;
			case 7:
				this.renewLink = (StatusLink)target;
				return;
			case 8:
				this.activationGrid = (System.Windows.Controls.Grid)target;
				return;
			case 9:
				this.borderPanel = (System.Windows.Controls.Border)target;
				return;
			case 10:
				this.activationInfoText = (LabeledTextBox)target;
				return;
			case 11:
				this.actionButton = (System.Windows.Controls.Button)target;
				this.actionButton.Click += new System.Windows.RoutedEventHandler(delegate(object sender, System.Windows.RoutedEventArgs e)
				{
					LicenseState state = LicenseManager.GetCurrentState();
					if (!state.RequiresActivation())
					{
						return;
					}
					ModelObjectEditor.Activate(state.GetActivationRequest(), AppHost.GetMainWindow(), AppHost.GetOptions(), false);
					this.ClearFocusLater();
					this.RefreshStatus();
				});
				return;
			case 12:
				this.supportLink = (StatusLink)target;
				return;
			default:
				this.contentLoaded = true;
				return;
			}
		}
	}
}
