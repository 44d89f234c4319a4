using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.OAuth2;
using Morph.DataDrivers.SlackBot;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors
{
	internal class SlackBotDataConnectorControl : DataConnectorEditor, IComponentConnector
		{
			private bool _useCustomOAuthApp;

			private CancellationTokenSource _cts;

			private string _clientId = string.Empty;

			private string _clientSecret = string.Empty;

			private async void ctlOAuthStatus_AuthorizeRequest(object sender, EventArgs e)
			{
				try
				{
					this.CancelOperation();
					if (this.Validate())
					{
						SlackBotDataConnector dataConnector = new SlackBotDataConnector
						{
							Project = this.DataConnector.Project
						};
						this.ApplyTo(dataConnector, false);
						OAuth2ClientConfiguration oauth2ClientConfiguration = dataConnector.BuildOAuth2ClientConfiguration();
						this._cts = new CancellationTokenSource();
						OAuth2SessionToken oauth2SessionToken = OAuth2AuthorizationDialog.ShowDialog(dataConnector.OAuth2Configuration, oauth2ClientConfiguration, Window.GetWindow(this));
						if (oauth2SessionToken != null)
						{
							dataConnector.OAuth2Session = oauth2SessionToken;
							await this.CastedDataConnector.SetMutableStateAsync(OAuth2SessionState.FromToken(oauth2SessionToken), CancellationToken.None, UpdateStrategy.Replace);
							this.CastedDataConnector.OAuth2Session = oauth2SessionToken;
							this.CastedDataConnector.WasAuthorized = true;
							this.CastedDataConnector.AccessDate = new DateTime?(DateTime.Now);
						}
						this.OnChanged(EventArgs.Empty);
						oauth2SessionToken = null;
					}
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception ex)
				{
					ExceptionDialog.ShowException(ex, ResourceStrings.ResolveString(548593646), Window.GetWindow(this));
				}
				finally
				{
					this.SetAvailabilityOfControls();
					this.ShowStatusAndAccessDate();
				}
			}

			private void ctlOAuthStatus_CancelAuthorizationRequest(object sender, EventArgs e)
			{
				try
				{
					this.CancelOperation();
					this._cts = new CancellationTokenSource();
					this.CastedDataConnector.WasAuthorized = false;
					this.CastedDataConnector.AccessDate = null;
					this.CastedDataConnector.OAuth2Session = null;
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception ex)
				{
					Loggers.Connectors.Error(ex, ResourceStrings.ResolveString(548601498));
					ExceptionDialog.ShowException(ex, ResourceStrings.ResolveString(548593144), Window.GetWindow(this));
				}
				finally
				{
					this.SetAvailabilityOfControls();
					this.ShowStatusAndAccessDate();
				}
			}

			public SlackBotDataConnectorControl()
			{
				this.InitializeComponent();
			}

			private SlackBotDataConnector CastedDataConnector
			{
				get
				{
					return this.DataConnector as SlackBotDataConnector;
				}
			}

			public override bool CanTest
			{
				get
				{
					SlackBotDataConnector slackBotDataConnector = this.CastedDataConnector;
					if (slackBotDataConnector == null)
					{
						return false;
					}
					return slackBotDataConnector.WasAuthorized;
				}
			}

			public override void ShowProperties()
			{
				SlackBotDataConnector castedDataConnector = this.CastedDataConnector;
				if (castedDataConnector == null)
				{
					return;
				}
				this._useCustomOAuthApp = !castedDataConnector.IsDefaultClientId;
				if (this._useCustomOAuthApp)
				{
					this._clientId = castedDataConnector.ClientId;
					this._clientSecret = castedDataConnector.ClientSecret;
				}
				this.SetAvailabilityOfControls();
				this.ShowStatusAndAccessDate();
			}

			public override bool Validate()
			{
				return true;
			}

			public override void Apply()
			{
				this.ApplyTo(this.CastedDataConnector, false);
			}

			public override void Cancel()
			{
				this.CancelOperation();
			}

			private void CancelOperation()
			{
				this._cts?.Cancel();
			}

			private void ApplyTo(SlackBotDataConnector dataConnector, bool includeSession = false)
			{
				if (dataConnector != null)
				{
					dataConnector.ClientId = this._useCustomOAuthApp ? this._clientId : ResourceStrings.ResolveString(548483454);
					dataConnector.ClientSecret = this._useCustomOAuthApp ? this._clientSecret : ResourceStrings.ResolveString(548483356);
					if (includeSession)
					{
						dataConnector.OAuth2Session = this.CastedDataConnector.OAuth2Session;
						dataConnector.WasAuthorized = this.CastedDataConnector.WasAuthorized;
						dataConnector.AccessDate = this.CastedDataConnector.AccessDate;
					}
				}
			}

			public override async Task Test()
			{
				SlackBotDataConnector castedDataConnector = this.CastedDataConnector;
				if (castedDataConnector != null)
				{
					this.CancelOperation();
					if (this.Validate())
					{
						this._cts = new CancellationTokenSource();
						DialogLauncher.ShowBlockingDialog(base.Localize(ResourceStrings.ResolveString(548601556)), this._cts, base.GetOwnerWindow(), 200);
						try
						{
							SlackBotDataConnector dataConnector = new SlackBotDataConnector();
							this.ApplyTo(dataConnector, true);
							using (SlackBotDriver driver = new SlackBotDriver(dataConnector))
							{
								await driver.Test(this._cts?.Token ?? CancellationToken.None);
							}
							DialogLauncher.OnDialogClosed();
							MessageDialogs.ShowInformation(base.Localize(ResourceStrings.ResolveString(548601595)), this);
						}
						catch (OperationCanceledException) when (this._cts.IsCancellationRequested)
						{
						}
						catch (Exception ex)
						{
							Loggers.Connectors.Error(ex, ResourceStrings.ResolveString(548601498));
							DialogLauncher.OnDialogClosed();
							ExceptionDialog.ShowException(ex, ResourceStrings.ResolveString(548601472), Window.GetWindow(this));
						}
					}
				}
			}

			private void SetAvailabilityOfControls()
			{
				WpfUtil.EnableControls(!this.CastedDataConnector.WasAuthorized, new UIElement[]
				{
					this.btnOAuthSettings
				});
			}

			private void ShowStatusAndAccessDate()
			{
				this.tbStatus.Text = (this.CastedDataConnector.WasAuthorized ? base.Localize(ResourceStrings.ResolveString(548586288)) : base.Localize(ResourceStrings.ResolveString(548483381)));
				this.ctlOAuthStatus.IsAuthorized = this.CastedDataConnector.WasAuthorized;
				if (this.CastedDataConnector.WasAuthorized)
				{
					DateTime? accessDate = this.CastedDataConnector.AccessDate;
					if (accessDate.HasValue)
					{
						this.ctlOAuthStatus.AuthorizedOn = accessDate.Value;
					}
				}
				this.ctlOAuthStatus.ShowStatus();
			}

			private void btnOAuthSettings_Click(object sender, RoutedEventArgs e)
			{
				OAuthAdvancedSettingsDialog.ShowDialog(ref this._useCustomOAuthApp, ref this._clientId, ref this._clientSecret, false, Window.GetWindow(this));
			}

			[DebuggerNonUserCode]
			[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
			public void InitializeComponent()
			{
						if (this._contentLoaded)
						{
							return;
						}
						this._contentLoaded = true;
						Uri uriPath = new Uri(ResourceStrings.ResolveString(548483276), UriKind.Relative);
						Application.LoadComponent(this, uriPath);
			}

			[DebuggerNonUserCode]
			[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
			internal Delegate _CreateDelegate(Type delegateType, string handler)
			{
				return Delegate.CreateDelegate(delegateType, this, handler);
			}

			[EditorBrowsable(EditorBrowsableState.Never)]
			[DebuggerNonUserCode]
			[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
			void IComponentConnector.Connect(int connectionId, object target)
			{
				switch (connectionId)
				{
				case 1:
					this.tabControl = (TabControl)target;
					return;
				case 2:
					this.tbiConnection = (TabItem)target;
					return;
				case 3:
					this.tbStatus = (TextBlock)target;
					return;
				case 4:
					this.btnOAuthSettings = (Button)target;
					this.btnOAuthSettings.Click += this.btnOAuthSettings_Click;
					return;
				case 5:
					this.ctlOAuthStatus = (OAuthStatusControl)target;
					return;
				default:
					this._contentLoaded = true;
					return;
				}
			}

			internal TabControl tabControl;

			internal TabItem tbiConnection;

			internal TextBlock tbStatus;

			internal Button btnOAuthSettings;

			internal OAuthStatusControl ctlOAuthStatus;

			private bool _contentLoaded;
		}
}
