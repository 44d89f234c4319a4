using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using Microsoft.Win32.SafeHandles;
using Morph.CSContracts.Actions;
using ActionViews;
using Morph.Wpf.Common.Utils;

namespace Morph.Lineage
{
	internal class LineageWindow : Window, IComponentConnector
	{
		private ActionBase _action;

		internal InfoLabel tbInfo;

		internal CatalogToolbar btnBack;

		internal LineageControl ctlLineage;

		internal Button btnClose;

		private bool _contentLoaded;

		public LineageWindow()
		{
			InitializeComponent();
			ctlLineage.SetWorkArea(Global.WorkArea);
			ReadSettings();
		}

		public LineageWindow(ActionBase action, string columnName)
			: this()
		{
			ShowLineage(action, columnName);
		}

		protected override void OnClosed(EventArgs e)
		{
			SaveSettings();
			base.OnClosed(e);
		}

		public void ShowLineage(ActionBase action, string columnName)
		{
			_action = action;
			tbInfo.Text = "Action: " + columnName;
			ctlLineage.ShowLineage(action, columnName);
		}

		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			ctlLineage.GoBack(_action);
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void ReadSettings()
		{
			ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.LineageWindowLocationAndSize);
		}

		private void SaveSettings()
		{
			ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.LineageWindowLocationAndSize);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "8.0.30.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri("/Morph.App;component/lineage/lineagewindow.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "8.0.30.0")]
		internal Delegate _CreateDelegate(System.Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "8.0.30.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{

			switch (connectionId)
			{
			case 1:
				tbInfo = (InfoLabel)target;
				break;
			case 2:
				btnBack = (CatalogToolbar)target;
				break;
			case 3:
				ctlLineage = (LineageControl)target;
				break;
			case 4:
				btnClose = (Button)target;
				btnClose.Click += btnClose_Click;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
