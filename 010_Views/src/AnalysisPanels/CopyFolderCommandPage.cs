namespace AnalysisPanels
{
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Windows;
	using System.Windows.Markup;

	using Morph;
	using Morph.CSContracts;
	using Morph.CSContracts.Commands;
	using Morph.Actions;
	using Morph.Commands;

	internal sealed class CopyFolderCommandPage : CommandPageBase, IComponentConnector
	{
		internal AmazonS3CommandControl AmazonS3CommandControl;
		internal PathInputControl FolderPathPickerControl;
		internal PathInputControl DestinationPathPickerControl;
		internal ExistsOptionSelector ExistsOptionMorphComboBoxControl;
		private bool _contentLoaded;

		public CopyFolderCommandPage()
		{
			InitializeComponent();
			this.FolderPathPickerControl.DisableInput();
			this.FolderPathPickerControl.SetBrowseButton(Morph.Global.GetImageSource(ResourceStrings.GetString(930959111)), ResourceStrings.GetString(930904989), new Func<string, string>(this.Pick));
			this.DestinationPathPickerControl.DisableInput();
			this.DestinationPathPickerControl.SetBrowseButton(Morph.Global.GetImageSource(ResourceStrings.GetString(930959111)), ResourceStrings.GetString(930904989), new Func<string, string>(this.Pick));
			this.ExistsOptionMorphComboBoxControl.SetItems<Morph.CSContracts.CopyFolderExistsOption>(null);
		}

		public Morph.CSContracts.Commands.AmazonCommandCopyFolder SuppliedFileCopyCommand()
		{
			return (Morph.CSContracts.Commands.AmazonCommandCopyFolder)this.GetAmazonCommand();
		}

		public override void Initialize(AmazonCommandBase c, Project p, ActionContainer container)
		{
			base.Initialize(c, p, container);
			this.AmazonS3CommandControl.Initialize((Morph.CSContracts.Commands.AmazonS3CommandBase)c, p, container);
		}

		public override void ShowProperties()
		{
			this.AmazonS3CommandControl.ShowProperties();
			this.FolderPath = this.SuppliedFileCopyCommand().FolderPath.Clone();
			this.DestinationPath = this.SuppliedFileCopyCommand().DestinationPath.Clone();
			this.ExistsOption = this.SuppliedFileCopyCommand().CopyFolderExistsOption;
			this.HandleControls();
		}

		public override void GetPropertyChanges(PropertyChangeSet b)
		{
			this.AmazonS3CommandControl.GetPropertyChanges(b);
			if (!this.FolderPath.Equals(this.SuppliedFileCopyCommand().FolderPath))
			{
				b.Add(this.SuppliedFileCopyCommand(), ResourceStrings.GetString(930959738), this.SuppliedFileCopyCommand().FolderPath, this.FolderPath);
			}
			if (!this.DestinationPath.Equals(this.SuppliedFileCopyCommand().DestinationPath))
			{
				b.Add(this.SuppliedFileCopyCommand(), ResourceStrings.GetString(930904969), this.SuppliedFileCopyCommand().DestinationPath, this.DestinationPath);
			}
			if (this.ExistsOption != this.SuppliedFileCopyCommand().CopyFolderExistsOption)
			{
				b.Add(this.SuppliedFileCopyCommand(), ResourceStrings.GetString(930905079), this.SuppliedFileCopyCommand().CopyFolderExistsOption, this.ExistsOption);
			}
		}

		public override void Apply()
		{
			this.AmazonS3CommandControl.Apply();
			this.SuppliedFileCopyCommand().FolderPath = this.FolderPath;
			this.SuppliedFileCopyCommand().DestinationPath = this.DestinationPath;
			this.SuppliedFileCopyCommand().CopyFolderExistsOption = this.ExistsOption;
		}

		public override void Dispose()
		{
			this.AmazonS3CommandControl.Dispose();
		}

		private void AmazonCommandControl_ExceptionEvent(object sender, EventArgs e)
		{
			this.HandleControls();
		}

		private void HandleControls()
		{
			this.FolderPathPickerControl.SetVisibility(this.AmazonS3CommandControl.CanConnect);
			this.DestinationPathPickerControl.SetVisibility(this.AmazonS3CommandControl.CanConnect);
		}

		private string Pick(string s)
		{
			return this.AmazonS3CommandControl.ShowFileBrowserDialog(s, false);
		}

		private TypifiedText FolderPath
		{
			get
			{
				return this.FolderPathPickerControl.TypifiedText;
			}
			set
			{
				this.FolderPathPickerControl.SetText(value, this.GetFileBase());
			}
		}

		private TypifiedText DestinationPath
		{
			get
			{
				return this.DestinationPathPickerControl.TypifiedText;
			}
			set
			{
				this.DestinationPathPickerControl.SetText(value, this.GetFileBase());
			}
		}

		private CopyFolderExistsOption ExistsOption
		{
			get
			{
				return (Morph.CSContracts.CopyFolderExistsOption)this.ExistsOptionMorphComboBoxControl.SelectedIndex;
			}
			set
			{
				this.ExistsOptionMorphComboBoxControl.SelectedIndex = (int)value;
			}
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings.GetString(930905050), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				this.AmazonS3CommandControl = (Morph.Commands.AmazonS3CommandControl)target;
				return;
			case 2:
				this.FolderPathPickerControl = (PathInputControl)target;
				return;
			case 3:
				this.DestinationPathPickerControl = (PathInputControl)target;
				return;
			case 4:
				this.ExistsOptionMorphComboBoxControl = (ExistsOptionSelector)target;
				return;
			default:
				this._contentLoaded = true;
				return;
			}
		}
	}
}
