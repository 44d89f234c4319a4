using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.Wpf.Common.Utils;


namespace Views
{
    internal sealed class LocationDialog3 :
        FileTaskWindowBase, System.Windows.Markup.IComponentConnector
    {
        internal LocationItemView LocationView;
        internal System.Windows.Controls.TextBlock PathLabel;
        internal ActionTextBox NameBox;
        internal System.Windows.Controls.Grid ResultGrid;
        internal PreviewHeader ResultMessage;
        internal ProgressPanel OptionsView;
        internal ConflictChoiceDialog ConflictPanel;
        internal StyledImageTile StatusTile;
        internal System.Windows.Controls.Button DefaultButton;
        internal System.Windows.Controls.Button DismissButton;
        internal System.Windows.Controls.Button SaveButton;

        private bool contentLoaded;

        string initialText = string.Empty;


        public LocationDialog3()
        {
            InitializeComponent();
            StatusTile.AddCopyButton(
                null, 
                false);
        }


        public string GetInitialText() => initialText;


        public void SetInitialText(string text) => initialText = text;


        protected override void RunOnLoaded()
        {
            LocationView.ShowLocation(Location);
            SetFileName(GetInitialText());
            OnStarted();
        }

        
        protected override void OnStarted()
        {
            WpfUtil.SetVisibility(
                !IsStopped(),
                LocationView);

            WpfUtil.SetVisibility(
                !CanCancel() && !IsStopped(),
                SaveButton,
                PathLabel,
                NameBox);

            WpfUtil.SetVisibility(
                CanCancel() && !IsStopped(),
                ResultGrid);

            WpfUtil.SetVisibility(
                IsStopped(),
                StatusTile,
                DismissButton);

            UpdateButtonLabel(DefaultButton);
        }


        protected override void OnFailed(string message)
        {
            StatusTile.Text = message;
            OnStarted();
        }


        protected override void OnStatusMessage(string message) =>
            ResultMessage.SetTexts(
                message,
                string.Empty);


        protected override void OnWaitingForInput(FileTask task)
        {
            ConflictPanel.ShowConflict(task);
            WpfUtil.SetVisibility(ConflictPanel.HasChoices(), ConflictPanel);
        }


        private bool ValidateName()
        {
            if (!NameBox.ValidateInput(ResourceStrings.ResolveString(548517862), false, null, false))
                return false;
            return true;
        }


        private void Save()
        {
            if (!ValidateName())
                return;

            ResultMessage.SetTexts(
                ResourceStrings.ResolveString(548517778),
                GetFileName());
            SetFileTask(FileOperationService.ZipFolder(this));
            OnStarted();
        }


        private void SaveButton_Click(
            object? sender, 
            RoutedEventArgs e) =>
            Save();


        private void DismissButton_Click(
            object? sender, 
            RoutedEventArgs e) =>
            HideAndDismiss();


        public string GetFileName() => NameBox.Text.Trim();


        public void SetFileName(string fileName) => NameBox.Text = fileName;


        public static void Show(ILocation location, string initialText, Window owner)
        {
            LocationDialog3 dialog = new LocationDialog3();
            dialog.SetInitialText(initialText);
            dialog.Location = location;
            dialog.Owner = owner;
            dialog.Show();
        }


        public static void ShowFor(
            LocationItem? item, 
            Window owner)
        {
            if (item is not null)
                Show(item.Location, item.GetCaption(), owner);
        }


        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0"), System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded) return;

            contentLoaded = true;

            var resourceLocator = new Uri(ResourceStrings.ResolveString(548517753), System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocator);
        }


        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0"), System.Diagnostics.DebuggerNonUserCode]
        internal Delegate CreateHandler(Type delegateType, string handler) => Delegate.CreateDelegate(delegateType, this, handler);


        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0"), System.Diagnostics.DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    LocationView = (LocationItemView)target;
                    return;
                case 2:
                    PathLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 3:
                    NameBox = (ActionTextBox)target;
                    return;
                case 4:
                    ResultGrid = (System.Windows.Controls.Grid)target;
                    return;
                case 5:
                    ResultMessage = (PreviewHeader)target;
                    return;
                case 6:
                    OptionsView = (ProgressPanel)target;
                    return;
                case 7:
                    ConflictPanel = (ConflictChoiceDialog)target;
                    return;
                case 8:
                    StatusTile = (StyledImageTile)target;
                    return;
                case 9:
                    DefaultButton = (System.Windows.Controls.Button)target;
                    ((System.Windows.Controls.Primitives.ButtonBase)DefaultButton).Click +=
                        new System.Windows.RoutedEventHandler((
                            object? sender, 
                            RoutedEventArgs e) =>
                    {
                        CloseWindow();
                    });
                    return;
                case 10:
                    DismissButton = (System.Windows.Controls.Button)target;
                    ((System.Windows.Controls.Primitives.ButtonBase)DismissButton).Click +=
                        new System.Windows.RoutedEventHandler(DismissButton_Click);
                    return;
                case 11:
                    SaveButton = (System.Windows.Controls.Button)target;
                    ((System.Windows.Controls.Primitives.ButtonBase)SaveButton).Click +=
                        new System.Windows.RoutedEventHandler(SaveButton_Click);
                    return;
                default:
                    contentLoaded = true;
                    return;
            }
        }
    }
}
