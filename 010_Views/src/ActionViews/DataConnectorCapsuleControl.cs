using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using Morph.CSContracts.Localization;
using Morph.Controls;
using Morph.Wpf.Common.Utils;

namespace ActionViews
{
	internal sealed class DataConnectorCapsuleControl : UserControl, System.Windows.Markup.IComponentConnector
	{
		internal Border StatusBorder;

		internal DockPanel StatusPanel;

		internal TextBlock ErrorText;

		internal TextBlock MessageText;

		internal Border ErrorBorder;

		internal Image InfoIcon;

		internal InfoLabel ErrorLabel;

		internal ImageButton HelpButton;

		internal Border ButtonsBorder;

		internal CatalogToolbar PrimaryButton;

		internal CatalogToolbar SecondaryButton;

		private bool _contentLoaded;

		public DataConnectorCapsuleControl()
		{
			InitializeComponent();
		}

		private void OnFirstButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{
			RaiseFirstButtonClicked(e);
		}

		private void OnSecondButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{
			RaiseSecondButtonClicked(e);
		}

		private void OnThirdButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{
			RaiseThirdButtonClicked(e);
		}

		public void ShowStatus(bool hasError, bool showButtons, string text, bool? showMessage)
		{
			WpfUtil.SetVisibility(showButtons, ButtonsBorder);
			WpfUtil.SetVisibility(hasError, ErrorBorder);
			WpfUtil.SetVisibility(!showButtons && !hasError, StatusBorder);
			if (hasError)
			{
				ErrorLabel.Text = text;
				InfoIcon.ToolTip = string.Format(Localizer.Localize("DataConnectorCapsuleControl-ErrorMessage: {0}"), text);
			}
			else
			{
				ErrorText.Text = text;
				WpfUtil.SetVisibility(showMessage.GetValueOrDefault(), MessageText);
			}
		}

		public event EventHandler FirstButtonClicked;

		public event EventHandler SecondButtonClicked;

		public event EventHandler ThirdButtonClicked;

		protected void RaiseFirstButtonClicked(System.EventArgs e)
		{
			FirstButtonClicked?.Invoke(this, e);
		}

		protected void RaiseSecondButtonClicked(System.EventArgs e)
		{
			SecondButtonClicked?.Invoke(this, e);
		}

		protected void RaiseThirdButtonClicked(System.EventArgs e)
		{
			ThirdButtonClicked?.Invoke(this, e);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "8.0.30.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri("/Morph.App;component/datasources/datasources/connectorcapsule/dataconnectorcapsulecontrol.xaml", UriKind.Relative);
				System.Windows.Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "8.0.30.0")]
		internal Delegate CreateHandlerDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "8.0.30.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				StatusBorder = (Border)target;
				break;
			case 2:
				StatusPanel = (DockPanel)target;
				break;
			case 3:
				ErrorText = (TextBlock)target;
				break;
			case 4:
				MessageText = (TextBlock)target;
				break;
			case 5:
				ErrorBorder = (Border)target;
				break;
			case 6:
				InfoIcon = (Image)target;
				break;
			case 7:
				ErrorLabel = (InfoLabel)target;
				break;
			case 8:
				HelpButton = (ImageButton)target;
				break;
			case 9:
				ButtonsBorder = (Border)target;
				break;
			case 10:
				PrimaryButton = (CatalogToolbar)target;
				break;
			case 11:
				SecondaryButton = (CatalogToolbar)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
