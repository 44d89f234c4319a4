using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;

#pragma warning disable 1591

namespace Editors
{
    /// <summary>
    /// ParameterDialog
    /// </summary>
    internal sealed partial class ParameterDialog : DialogWindow, 
        System.Windows.Markup.IComponentConnector
    {
        private ParameterCollection parameters;

        internal LinkListPanel ParameterView;

        internal FormatToggleControl ParameterModeChooser;

        internal CheckBox IncludeCheckBox;

        internal SqlEditor SqlPane;

        internal Button OkButton;

        internal Button CancelButton;

        private bool _contentLoaded;

        public ParameterDialog()
        {
            this.savedText = string.Empty;
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.RestorePlacement();
        }

        private string savedText;

        public ParameterCollection GetParameters()
        {
            return this.parameters;
        }

        public void SetParameters(ParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        private void OnLoaded(object sender, System.EventArgs e)
        {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            this.BindControl<Button>(ResourceStrings.Get(-272419773), new string[0]);
            this.ParameterView.SetLinks(this.GetParameters()
                .OrderBy(SortDelegateCache.NameKeySelector ?? (SortDelegateCache.NameKeySelector = new System.Func<Parameter, string>(SortDelegateCache.Instance.SelectName)))
                .Select(SortDelegateCache.ItemSelector ?? (SortDelegateCache.ItemSelector = new System.Func<Parameter, LinkItem>(SortDelegateCache.Instance.CreateLink))));
            this.SqlPane.FocusEditor();
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.SavePlacement();
            base.OnClosing(e);
        }

        private void OnLinkClicked(object sender, ItemEventArgs e)
        {
            this.InsertText(Morph.CSContracts.Util.StringUtil.InCurlyBraces(e.GetItem().ToString()));
        }

        private void OnIncludeChanged(object sender, RoutedEventArgs e)
        {
            this.SqlPane.IncludeEnabled = this.IncludeCheckBox.IsChecked.Value;
        }

        private void OnModeChanged(object sender, FormatChangedEventArgs e)
        {
            if (this.IsPreviewMode())
            {
                this.savedText = this.SqlPane.GetText();
                this.SqlPane.SetText(this.GetParameters().InsertInText(this.savedText, true, (Morph.CSContracts.DataConnectors.SqlDialects.SqlDialectBase)null));
                this.SqlPane.SetReadOnly(true);
                return;
            }
            this.SqlPane.SetText(this.savedText);
            this.SqlPane.SetReadOnly(false);
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void InsertText(string text)
        {
            this.SqlPane.InsertAtCaret(text);
            this.SqlPane.FocusEditor();
        }

        private bool IsPreviewMode()
        {
            return this.ParameterModeChooser.SelectedIndex == 1;
        }

        public string GetResultText()
        {
            if (!this.IsPreviewMode())
            {
                return this.SqlPane.GetText();
            }
            return this.savedText;
        }

        public void SetText(string text)
        {
            this.SqlPane.SetText(text);
        }

        private void RestorePlacement()
        {
            WindowPlacement.Restore(this, AppActions.GetSettings().ParameterizedTextDialogLocationAndSize, false);
        }

        private void SavePlacement()
        {
            WindowPlacement.Save(this, AppActions.GetSettings().ParameterizedTextDialogLocationAndSize);
        }

        public static string EditParameters(string text, ParameterCollection parameters)
        {
            ParameterDialog dialog = new ParameterDialog();
            dialog.SetText(text);
            dialog.SetParameters(parameters);
            if (dialog.ShowDialog() == true)
            {
                return dialog.GetResultText();
            }
            return null;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.Get(-272381224), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ParameterView = ((LinkListPanel)(target));
            return;
            case 2:
            this.ParameterModeChooser = ((FormatToggleControl)(target));
            this.ParameterModeChooser.FormatChanged += this.OnModeChanged;
            return;
            case 3:
            this.IncludeCheckBox = ((CheckBox)(target));
            this.IncludeCheckBox.Checked += new RoutedEventHandler(this.OnIncludeChanged);
            this.IncludeCheckBox.Unchecked += new RoutedEventHandler(this.OnIncludeChanged);
            return;
            case 4:
            this.SqlPane = ((SqlEditor)(target));
            return;
            case 5:
            this.OkButton = ((Button)(target));
            this.OkButton.Click += new RoutedEventHandler(this.OnOkClick);
            return;
            case 6:
            this.CancelButton = ((Button)(target));
            return;
            }
            this._contentLoaded = true;
        }

        [System.Serializable]
        private sealed partial class SortDelegateCache
        {
            public static System.Func<Parameter, string> NameKeySelector;

            public static System.Func<Parameter, LinkItem> ItemSelector;

            public static readonly SortDelegateCache Instance = new SortDelegateCache();
        }
    }
}

#pragma warning restore 1591
