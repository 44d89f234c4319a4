namespace Editors
{
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Xml;

    internal sealed class ReportItemControl : ActionEditorBase, IComponentConnector
    {
        internal CommitButton Header;
        internal Grid RootGrid;
        internal System.Windows.Controls.Image ReportIcon;
        internal TextBlock TitleText;
        internal TextBlock MiniHelpText;
        internal TextBlock DisplayNameText;
        internal System.Windows.Documents.Hyperlink ReportLink;
        internal ContentHost ContentHost;
        internal System.Windows.Controls.Button ShowDetailsButton;
        internal CommitButton ActionButton;
        private bool contentLoaded;

        public ReportItemControl()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.SizeChanged += new SizeChangedEventHandler(this.OnSizeChanged);
        }

        private void OnLoaded(object e, RoutedEventArgs s)
        {
            this.UpdateContentHeight();
        }

        private void OnSizeChanged(object e, SizeChangedEventArgs s)
        {
            this.UpdateContentHeight();
        }

        public ReportViewModel CurrentReport()
        {
            return (ReportViewModel)this.ContentHost.Content;
        }

        public void SetReport(ReportViewModel e)
        {
            if (e == null)
            {
                return;
            }
            this.ContentHost.Content = e;
            this.ReportIcon.Source = e.GetIcon();
            this.TitleText.Text = e.GetTitle();
            this.MiniHelpText.Text = e.MiniHelp;
            e.Attach(this);
            e.RefreshContent();
            bool isMmo = this.CurrentReport().GetReportObject() is Morph.CSContracts.Reporting.ReportModelObject;
            this.ActionButton.Text = isMmo ? "Open Field Info" : "Open Object Info";
            this.ActionButton.ToolTip = this.ActionButton.Text;
            this.ActionButton.Image = isMmo ? CommandContext.GetImage("Images/NewProjectItemFieldInfo.png") : CommandContext.GetImage("Images/NewProjectItemObjectInfo.png");
            WpfUtil.SetVisibility(isMmo, this.DisplayNameText);
            if (isMmo)
            {
                Morph.CSContracts.Reporting.ReportModelObject modelObject = (Morph.CSContracts.Reporting.ReportModelObject)this.CurrentReport().GetReportObject();
                this.ReportLink.Inlines.Clear();
                this.ReportLink.Inlines.Add(modelObject.DisplayName);
                this.ReportLink.Tag = modelObject;
            }
            WpfUtil.SetVisibility(this.CurrentReport().CanShowDetails(), this.ShowDetailsButton);
            this.UpdateContentHeight();
        }

        public void UpdateContentHeight()
        {
            if ((this.ActualHeight > 0.0) && (this.CurrentReport() != null))
            {
                double maxHeight = this.ActualHeight - ((this.RootGrid.ActualHeight + this.Header.Height) + (this.ActionButton.Height + 55.0));
                this.CurrentReport().UpdateLayout();
                double height = this.CurrentReport().DesiredSize.Height + 2.0;
                if (maxHeight < 0.0)
                {
                    maxHeight = 0.0;
                }
                if (height > maxHeight)
                {
                    height = maxHeight;
                }
                this.ContentHost.Height = height;
            }
        }

        private void dje_zYJ87VX3FB6GELU2_ejd(object e, RoutedEventArgs s)
        {
            this.DiscardReport();
        }

        private void OnReportLinkClick(object e, RoutedEventArgs s)
        {
            Morph.CSContracts.Reporting.ReportModelObject tag = (Morph.CSContracts.Reporting.ReportModelObject)this.ReportLink.Tag;
            this.GetEditor().OpenModelObject(tag.ModelObject);
        }

        private void dje_zYD4C8QTPTD7RKJQ_ejd(object e, RoutedEventArgs s)
        {
            this.GetEditor().CloseReport();
        }

        public override void Refresh()
        {
            if (this.CurrentReport() != null)
            {
                this.CurrentReport().RefreshContent();
                this.UpdateContentHeight();
            }
        }

        private void DiscardReport()
        {
            bool? nullable = this.GetReportHost().ConfirmClose(false);
            if (!(!nullable.GetValueOrDefault() && nullable.HasValue))
            {
                this.GetReportHost().SelectReport(null);
                this.GetReportHost().RefreshView();
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (!this.contentLoaded)
            {
                this.contentLoaded = true;
                Uri resourceLocator = new Uri(ResourceLookup.GetString(167697771), UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateEventDelegate(Type e, string s)
        {
            return Delegate.CreateDelegate(e, this, s);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.Header = (CommitButton)target;
                    return;

                case 2:
                    this.RootGrid = (Grid)target;
                    return;

                case 3:
                    this.ReportIcon = (System.Windows.Controls.Image)target;
                    return;

                case 4:
                    this.TitleText = (TextBlock)target;
                    return;

                case 5:
                    this.MiniHelpText = (TextBlock)target;
                    return;

                case 6:
                    this.DisplayNameText = (TextBlock)target;
                    return;

                case 7:
                    this.ReportLink = (System.Windows.Documents.Hyperlink)target;
                    this.ReportLink.Click += new RoutedEventHandler(this.OnReportLinkClick);
                    return;

                case 8:
                    this.ContentHost = (ContentHost)target;
                    return;

                case 9:
                    this.ShowDetailsButton = (System.Windows.Controls.Button)target;
                    this.ShowDetailsButton.Click += delegate (object sender, RoutedEventArgs args)
                    {
                        if (this.GetEditor().GetDetailsPanel() != null)
                        {
                            Morph.CSContracts.Reporting.ReportModelObject modelObject = this.CurrentReport().GetReportObject() as Morph.CSContracts.Reporting.ReportModelObject;
                            if (modelObject != null)
                            {
                                this.GetEditor().GetDetailsPanel().ShowDetails(modelObject);
                            }
                        }
                    };
                    return;

                case 10:
                    this.ActionButton = (CommitButton)target;
                    return;
            }
            this.contentLoaded = true;
        }
    }

    internal sealed class BuildFileMenuButton : DropDownMenuButton
    {
        private MenuEntry localFileEntry;
        private MenuEntry fileNameEntry;
        private MenuEntry fullFileNameEntry;
        private MenuEntry fileAddressEntry;
        private MenuEntry fileFolderEntry;
        private MenuEntry containingFolderEntry;
        private MenuEntry serverFolderEntry;

        public BuildFileMenuButton()
        {
            if (!WpfUtil.IsDesignMode())
            {
                this.Image = CommandContext.GetImage("Images/ButtonBuild16.png");
                this.Text = "Build";
                this.SetOrientation(System.Windows.Controls.Orientation.Vertical);
                this.Columns = 2;
                this.SetRows(3);
                this.DropDownMenu.Opened += delegate (object e, RoutedEventArgs s)
                {
                    MenuHelper.FillLocalFileItems(this.localFileEntry.Items);
                    this.serverFolderEntry.IsEnabled = CommandContext.GetServerSettings().IsConnected();
                };
                this.localFileEntry = ControlFactory.CreateMenuItem("Local File", CommandContext.GetImage("Images/FileBuildGroupLocalFile16.png"), null, null, null);
                this.fileNameEntry = ControlFactory.CreateMenuItem("File Name", CommandContext.GetImage("Images/FileBuildGroupFileName16.png"), null, null, null);
                this.fullFileNameEntry = ControlFactory.CreateMenuItem("Full File Address", CommandContext.GetImage("Images/FileBuildGroupFullFileName16.png"), null, null, null);
                this.fileAddressEntry = ControlFactory.CreateMenuItem("File Address", CommandContext.GetImage("Images/FileBuildGroupFileAddress16.png"), null, null, new RoutedEventHandler(this.OnFileAddressClick));
                this.fileFolderEntry = ControlFactory.CreateMenuItem("File Folder", CommandContext.GetImage("Images/FileBuildGroupFolder16.png"), null, null, null);
                this.containingFolderEntry = ControlFactory.CreateMenuItem("Containing Folder", CommandContext.GetImage("Images/FileBuildGroupFolderName16.png"), null, null, null);
                this.serverFolderEntry = ControlFactory.CreateMenuItem("Server Folder Address", CommandContext.GetImage("Images/FileBuildGroupServerFolderAddress16.png"), null, null, new RoutedEventHandler(this.OnServerFolderClick));
                this.DropDownMenu.Items.Add(this.localFileEntry);
                this.DropDownMenu.Items.Add(this.fileNameEntry);
                this.DropDownMenu.Items.Add(this.fullFileNameEntry);
                this.DropDownMenu.Items.Add(this.fileAddressEntry);
                this.DropDownMenu.Items.Add(this.fileFolderEntry);
                this.DropDownMenu.Items.Add(this.containingFolderEntry);
                this.DropDownMenu.Items.Add(this.serverFolderEntry);
                MenuHelper.AddOptionItems(this.fileNameEntry.Items, OptionLists.FileNameParts(), false);
                MenuHelper.AddOptionItems(this.fullFileNameEntry.Items, OptionLists.FileNameParts(), true);
                MenuHelper.AddOptionItems(this.fileFolderEntry.Items, OptionLists.FolderParts(), false);
                MenuHelper.AddOptionItems(this.containingFolderEntry.Items, OptionLists.FolderNameParts(), false);
            }
        }

        private void OnFileAddressClick(object e, RoutedEventArgs s)
        {
            MenuHelper.InsertFileAddress();
        }

        private void OnServerFolderClick(object e, RoutedEventArgs s)
        {
            MenuHelper.InsertServerFolderAddress();
        }
    }

    internal sealed class DownloadFileEditor : ControlPageBase, IComponentConnector
    {
        internal S3CommandSection S3Section;
        internal RemoteFolderInput RemoteFileBox;
        internal Morph.Controls.TypifiedFolderPathControl LocalFolderBox;
        internal EnumSelector2 ExistsOptionBox;
        private bool contentLoaded;

        public DownloadFileEditor()
        {
            this.InitializeComponent();
            this.RemoteFileBox.SetFileMode();
            this.RemoteFileBox.SetRemoteSource(CommandContext.GetImage("Images/AmazonS3.png"), "Amazon S3", new Func<string, string>(this.ExpandRemotePath));
            this.RemoteFileBox.SetLabel("Your binary data:");
            this.ExistsOptionBox.FillWithEnum<FileExistsOption>();
        }

        public Morph.CSContracts.Commands.AmazonCommandDownloadFile CurrentCommand()
        {
            return (Morph.CSContracts.Commands.AmazonCommandDownloadFile)this.GetCommand();
        }

        public override void Initialize(Morph.CSContracts.Commands.AmazonCommandBase e, Morph.CSContracts.Project s, ActionEditorControl v)
        {
            base.Initialize(e, s, v);
            this.S3Section.Initialize((Morph.CSContracts.Commands.AmazonS3CommandBase)e, s, v);
        }

        public override void LoadValues()
        {
            this.S3Section.LoadValues();
            this.SetRemoteFile(this.CurrentCommand().RemoteFilePath.Clone());
            this.SetLocalFolder(this.CurrentCommand().LocalFolderPath.Clone());
            this.SetExistsOption(this.CurrentCommand().FileExistsOption);
            this.UpdateBaseFolder();
        }

        public override void LogChanges(ChangeLog e)
        {
            this.S3Section.LogChanges(e);
            if (!this.GetRemoteFile().Equals(this.CurrentCommand().RemoteFilePath))
            {
                e.Add(this.CurrentCommand(), "Load-From Remote File", this.CurrentCommand().RemoteFilePath, this.GetRemoteFile());
            }
            if (!this.GetLocalFolder().Equals(this.CurrentCommand().LocalFolderPath))
            {
                e.Add(this.CurrentCommand(), "Save Current Object to Local Folder", this.CurrentCommand().LocalFolderPath, this.GetLocalFolder());
            }
            if (this.GetExistsOption() != this.CurrentCommand().FileExistsOption)
            {
                e.Add(this.CurrentCommand(), "When a Local File Exists", this.CurrentCommand().FileExistsOption, this.GetExistsOption());
            }
        }

        public override void Save()
        {
            this.S3Section.Save();
            this.CurrentCommand().RemoteFilePath = this.GetRemoteFile();
            this.CurrentCommand().LocalFolderPath = this.GetLocalFolder();
            this.CurrentCommand().FileExistsOption = this.GetExistsOption();
        }

        public override bool Validate()
        {
            if (!this.S3Section.Validate())
            {
                return false;
            }
            if (!this.RemoteFileBox.Validate("Load from Remote File", null))
            {
                return false;
            }
            if (!this.LocalFolderBox.Validate("Save Current Object to Local Folder", null))
            {
                return false;
            }
            return true;
        }

        public override void Dispose()
        {
            this.S3Section.Dispose();
        }

        private void dje_zPDB562HGW2ZMFCZ_ejd(object e, EventArgs s)
        {
            this.UpdateBaseFolder();
        }

        private void UpdateBaseFolder()
        {
            this.RemoteFileBox.SetBaseFolder(this.S3Section.GetBaseFolder());
        }

        private string ExpandRemotePath(string e)
        {
            return this.S3Section.ExpandPath(e, true);
        }

        private TypifiedText GetRemoteFile()
        {
            return this.RemoteFileBox.TypifiedText;
        }

        private void SetRemoteFile(TypifiedText e)
        {
            this.RemoteFileBox.TypifiedText = e;
        }

        private TypifiedPath GetLocalFolder()
        {
            return this.LocalFolderBox.TypifiedPath;
        }

        private void SetLocalFolder(TypifiedPath e)
        {
            this.LocalFolderBox.TypifiedPath = e;
        }

        private FileExistsOption GetExistsOption()
        {
            return (FileExistsOption)this.ExistsOptionBox.SelectedIndex;
        }

        private void SetExistsOption(FileExistsOption e)
        {
            this.ExistsOptionBox.SelectedIndex = (int)e;
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this.contentLoaded)
            {
                this.contentLoaded = true;
                Uri resourceLocator = new Uri(ResourceLookup.GetString(167748593), UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateEventDelegate(Type e, string s)
        {
            return Delegate.CreateDelegate(e, this, s);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.S3Section = (S3CommandSection)target;
                    return;

                case 2:
                    this.RemoteFileBox = (RemoteFolderInput)target;
                    return;

                case 3:
                    this.LocalFolderBox = (Morph.Controls.TypifiedFolderPathControl)target;
                    return;

                case 4:
                    this.ExistsOptionBox = (EnumSelector2)target;
                    return;
            }
            this.contentLoaded = true;
        }
    }

    internal sealed class ParseXmlSettingsPage : SettingsPageBase, IComponentConnector
    {
        internal Morph.Controls.EnumComboBox DecimalSeparatorBox;
        internal Morph.Controls.EnumComboBox ThousandSeparatorBox;
        internal Morph.Controls.EnumComboBox DtdProcessingBox;
        internal Morph.Controls.EnumComboBox ValueTypesBox;
        private bool contentLoaded;

        public ParseXmlSettingsPage()
        {
            this.InitializeComponent();
        }

        public Morph.CSContracts.Actions.ParseXmlAction CurrentAction()
        {
            return (Morph.CSContracts.Actions.ParseXmlAction)this.GetAction();
        }

        public override void LoadValues()
        {
            this.SetDecimalSeparator(this.CurrentAction().DecimalSeparator);
            this.SetThousandSeparator(this.CurrentAction().ThousandSeparator);
            this.SetDtdProcessing(this.CurrentAction().DtdProcessing);
            this.SetValueTypes(this.CurrentAction().ValueTypes);
        }

        public override bool Validate()
        {
            if (!ValidationHelper.ValidateSeparators(this.GetDecimalSeparator(), this.GetThousandSeparator(), this.DecimalSeparatorBox))
            {
                return false;
            }
            return true;
        }

        public override void Save()
        {
            this.CurrentAction().DecimalSeparator = this.GetDecimalSeparator();
            this.CurrentAction().ThousandSeparator = this.GetThousandSeparator();
            this.CurrentAction().DtdProcessing = this.GetDtdProcessing();
            this.CurrentAction().ValueTypes = this.GetValueTypes();
        }

        public override void FocusFirstInput()
        {
            this.DecimalSeparatorBox.Focus();
        }

        public override void LogChanges(ChangeLog e)
        {
            if (this.GetDecimalSeparator() != this.CurrentAction().DecimalSeparator)
            {
                e.Add("Decimal Separator", this.CurrentAction().DecimalSeparator, this.GetDecimalSeparator());
            }
            if (this.GetThousandSeparator() != this.CurrentAction().ThousandSeparator)
            {
                e.Add("Thousand Separator", this.CurrentAction().ThousandSeparator, this.GetThousandSeparator());
            }
            if (this.GetDtdProcessing() != this.CurrentAction().DtdProcessing)
            {
                e.Add("DTD Processing", this.CurrentAction().DtdProcessing, this.GetDtdProcessing());
            }
            if (this.GetValueTypes() != this.CurrentAction().ValueTypes)
            {
                e.Add("Convert Values to Types", this.CurrentAction().ValueTypes, this.GetValueTypes());
            }
        }

        public override bool IsExpandable
        {
            get
            {
                return false;
            }
        }

        public DecimalSeparator GetDecimalSeparator()
        {
            return this.DecimalSeparatorBox.SelectedEnumValue<DecimalSeparator>();
        }

        public void SetDecimalSeparator(DecimalSeparator e)
        {
            this.DecimalSeparatorBox.Initialize<DecimalSeparator>(e, new DecimalSeparator[0]);
        }

        public ThousandSeparator GetThousandSeparator()
        {
            return this.ThousandSeparatorBox.SelectedEnumValue<ThousandSeparator>();
        }

        public void SetThousandSeparator(ThousandSeparator e)
        {
            this.ThousandSeparatorBox.Initialize<ThousandSeparator>(e, new ThousandSeparator[0]);
        }

        public DtdProcessing GetDtdProcessing()
        {
            return this.DtdProcessingBox.SelectedEnumValue<DtdProcessing>();
        }

        public void SetDtdProcessing(DtdProcessing e)
        {
            this.DtdProcessingBox.Initialize<DtdProcessing>(e, new DtdProcessing[0]);
        }

        public XmlValueTypes GetValueTypes()
        {
            return this.ValueTypesBox.SelectedEnumValue<XmlValueTypes>();
        }

        public void SetValueTypes(XmlValueTypes e)
        {
            this.ValueTypesBox.Initialize<XmlValueTypes>(e, new XmlValueTypes[0]);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this.contentLoaded)
            {
                this.contentLoaded = true;
                Uri resourceLocator = new Uri(ResourceLookup.GetString(167733260), UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateEventDelegate(Type e, string s)
        {
            return Delegate.CreateDelegate(e, this, s);
        }

        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.DecimalSeparatorBox = (Morph.Controls.EnumComboBox)target;
                    return;

                case 2:
                    this.ThousandSeparatorBox = (Morph.Controls.EnumComboBox)target;
                    return;

                case 3:
                    this.DtdProcessingBox = (Morph.Controls.EnumComboBox)target;
                    return;

                case 4:
                    this.ValueTypesBox = (Morph.Controls.EnumComboBox)target;
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
