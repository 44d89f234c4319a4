using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

#pragma warning disable 1591

namespace Editors
{
    /// <summary>
    /// EncodingDialog
    /// </summary>
    internal sealed partial class EncodingDialog : DialogWindow, 
        System.Windows.Markup.IComponentConnector
    {
        private int? selectedCodePage;

        internal FormatToggleControl ModeBox;

        internal ConnectorListBox EncodingList;

        internal Button OkButton;

        internal Button CancelButton;

        private bool _contentLoaded;

        public EncodingDialog()
        {
            this.InitializeComponent();
            Encoding defaultEncoding = Encoding.GetEncoding(Thread.CurrentThread.CurrentUICulture.TextInfo.ANSICodePage);
            this.ModeBox.SetItemText(0, string.Format(this.ModeBox.GetItemText(0), defaultEncoding.CodePage, defaultEncoding.EncodingName));
            this.EncodingList.Configure(false, false, false, false, false, false, ResourceStrings.Get(-272417057), null, 16d, VerticalAlignment.Center, null);
            this.EncodingList.AddColumn(ResourceStrings.Get(-272417057), 100, ResourceStrings.Get(-272417057), null, null, HorizontalAlignment.Left, true);
            this.EncodingList.AddColumn(ResourceStrings.Get(-272417074), 170, ResourceStrings.Get(-272417074), null, null, HorizontalAlignment.Left, true);
            this.EncodingList.AddColumn(ResourceStrings.Get(-272417039), 360, ResourceStrings.Get(-272417044), null, null, HorizontalAlignment.Left, true);
            this.EncodingList.ItemsSource = Encoding.GetEncodings();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this.Accept();
        }

        private void Accept()
        {
            this.DialogResult = true;
        }

        public int? GetSelectedCodePage()
        {
            if (this.ModeBox.SelectedIndex == 0)
            {
                return null;
            }
            EncodingInfo selectedItem = this.EncodingList.SelectedItem as EncodingInfo;
            return selectedItem != null ? selectedItem.CodePage : this.selectedCodePage;
        }

        public void SetSelectedCodePage(int? codePage)
        {
            EncodingHolder holder = new EncodingHolder();
            holder.SelectedValue = codePage;
            this.selectedCodePage = holder.SelectedValue;
            if (this.selectedCodePage.HasValue)
            {
                this.ModeBox.SelectedIndex = 1;
                this.EncodingList.SelectedItem = this.EncodingList.Items.Cast<EncodingInfo>().SingleOrDefault(new System.Func<EncodingInfo, bool>(holder.Matches));
                this.EncodingList.ScrollIntoView(this.EncodingList.SelectedItem);
                return;
            }
            this.ModeBox.SelectedIndex = 0;
            this.EncodingList.SelectedItem = null;
        }

        private void OnEncodingSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.EncodingList.SelectedItem != null)
            {
                this.ModeBox.SelectedIndex = 1;
            }
        }

        private void OnEncodingActivated(object sender, ItemEventArgs e)
        {
            this.Accept();
        }

        private void OnModeChanged(object sender, FormatChangedEventArgs e)
        {
            if (this.ModeBox.SelectedIndex == 0)
            {
                this.SetSelectedCodePage(null);
                return;
            }
            this.SetSelectedCodePage(((EncodingInfo)this.EncodingList.Items[0]).CodePage);
        }

        public static bool ChooseEncoding(ref int? codePage)
        {
            EncodingDialog dialog = new EncodingDialog();
            dialog.SetSelectedCodePage(codePage);
            bool accepted = dialog.ShowDialog().Value;
            if (accepted)
            {
                codePage = dialog.GetSelectedCodePage();
            }
            return accepted;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.Get(-272417122), System.UriKind.Relative);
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
            this.ModeBox = ((FormatToggleControl)(target));
            return;
            case 2:
            this.EncodingList = ((ConnectorListBox)(target));
            return;
            case 3:
            this.OkButton = ((Button)(target));
            this.OkButton.Click += new RoutedEventHandler(this.OnOkClick);
            return;
            case 4:
            this.CancelButton = ((Button)(target));
            return;
            }
            this._contentLoaded = true;
        }

        private sealed partial class EncodingHolder
        {
            public int? SelectedValue;
        }
    }
}

#pragma warning restore 1591
