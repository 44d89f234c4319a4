using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using Microsoft.Win32.SafeHandles;
using Morph.CSContracts.DataConnectors;
using ActionViews;

namespace Morph.DataConnectors.Capsules
{
	[AwTypeTag(typeof(PostgreSqlDataConnector), "creds-username-password")]
	[AwTypeTag(typeof(PostgreSqlDataConnector), "creds-username-only")]
	internal class PostgreSqlCapsuleControl : CapsuleControlBase, IComponentConnector
	{
		internal TextBlock tbIntro;

		internal TextBlock tbUserNameLabel;

		internal ValidatedTextBox txtUserName;

		internal PasswordBox pwdPassword;

		private bool _contentLoaded;

		private PostgreSqlDataConnector CastedDataConnector => base.DataConnector as PostgreSqlDataConnector;

		public override bool CanTest => CastedDataConnector != null;

		public PostgreSqlCapsuleControl()
		{
			InitializeComponent();
		}

		public override void ShowProperties()
		{
			PostgreSqlDataConnector castedDataConnector = CastedDataConnector;
			if (castedDataConnector != null)
			{
				txtUserName.Text = castedDataConnector.UserName;
				pwdPassword.Password = castedDataConnector.Password;
				ApplyShape();
			}
		}

		public override bool Validate()
		{
			if (CastedDataConnector?.IntegratedSecurity == true)
			{
				return true;
			}
			if (!ValidationUtil.ValidateTextBox(txtUserName, "UserName", false, null, false))
			{
				return false;
			}
			if (!ValidationUtil.ValidatePasswordBox(pwdPassword, "Password", null))
			{
				return false;
			}
			return true;
		}

		public override void Apply()
		{
			PostgreSqlDataConnector castedDataConnector = CastedDataConnector;
			if (castedDataConnector != null)
			{
				castedDataConnector.UserName = txtUserName.Text;
				castedDataConnector.Password = ((castedDataConnector.IntegratedSecurity == true) ? string.Empty : pwdPassword.Password);
			}
		}

		public override Task Test()
		{
			if (CastedDataConnector == null)
			{
				return Task.CompletedTask;
			}
			if (!Validate())
			{
				return Task.CompletedTask;
			}

            PostgreSqlDataConnector data = (PostgreSqlDataConnector)CastedDataConnector.Clone();
            data.Project = CastedDataConnector.Project;
			data.UserName = txtUserName.Text;
			data.Password = ((CastedDataConnector.IntegratedSecurity == true) ? string.Empty : pwdPassword.Password);
			return DataConnectorTester.Test(data, this);
		}
		private void ApplyShape()
		{
			bool flag = CastedDataConnector.IntegratedSecurity == true;
			tbIntro.Text = (flag ? Localize("Windows Login Credentials") : Localize("Postgres Login Credentials"));
			tbUserNameLabel.Text = (flag ? Localize("UserName (DOMAIN\\user)") : Localize("UserName"));
			pwdPassword.IsEnabled = !flag;
			if (flag)
			{
				pwdPassword.Password = string.Empty;
			}
			((Visual)this).Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)delegate
			{
				txtUserName.RequestFocus();
			});
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "8.0.30.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri("/Morph.DataConnectors;component/datasources/datasources/connectorcapsule/connectors/postgresqlcapsulecontrol.xaml", UriKind.Relative);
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
				tbIntro = (TextBlock)target;
				break;
			case 2:
				tbUserNameLabel = (TextBlock)target;
				break;
			case 3:
				txtUserName = (ValidatedTextBox)target;
				break;
			case 4:
				pwdPassword = (PasswordBox)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
