namespace Editors
{
    internal sealed class AttachmentListEditor : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        private System.EventHandler changed;

        internal System.Windows.Controls.ItemsControl AttachmentList;

        internal AttachmentCommandBar SourceMenu;

        private bool contentLoaded;

        public AttachmentListEditor() {
            this.InitializeComponent();
            this.AttachmentList.ItemContainerGenerator.StatusChanged += delegate (object d, System.EventArgs e)
                {
                    if (this.AttachmentList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        foreach (Morph.CSContracts.Boards.Issues.IssueAttachment t in (System.Collections.IEnumerable)this.AttachmentList.Items)
                        {
                            Morph.CSContracts.Util.WpfUtil.FindItemControl<AttachmentEditor>(this.AttachmentList, (object)t, LocalizedStrings.mal(977504842), true);
                        }
                    }
                };
            ((System.Collections.Specialized.INotifyCollectionChanged)this.AttachmentList.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.Items_CollectionChanged);
        }

        private void Items_CollectionChanged(object d, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if (Morph.CSContracts.Util.HelperUtil.IsOneOf((object)e.Action, new object[] {
                System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                System.Collections.Specialized.NotifyCollectionChangedAction.Remove
            })) {
                OnChanged(System.EventArgs.Empty);
            }
        }

        private void RemoveButton_Click(object d, System.Windows.RoutedEventArgs e) {
            Morph.Controls.ImageButton s = (Morph.Controls.ImageButton)d;
            this.GetAttachments().Remove((Morph.CSContracts.Boards.Issues.IssueAttachment)s.Tag);
            this.OnChanged(System.EventArgs.Empty);
        }

        private void Attachment_Changed(object d, System.EventArgs e) {
            this.OnChanged(System.EventArgs.Empty);
        }

        private void AddWebLink_Click(object d, System.Windows.RoutedEventArgs e) {
            this.GetAttachments().Add((Morph.CSContracts.Boards.Issues.IssueAttachment)new Morph.CSContracts.Boards.Issues.IssueAttachment.WebLinkReference());
        }

        private void AddServerTask_Click(object d, System.Windows.RoutedEventArgs e) {
            this.GetAttachments().Add((Morph.CSContracts.Boards.Issues.IssueAttachment)new Morph.CSContracts.Boards.Issues.IssueAttachment.ServerTaskReference());
        }

        public bool ValidateAttachments(System.Action d) {
            foreach (Morph.CSContracts.Boards.Issues.IssueAttachment s in this.GetAttachments())
            {
                AttachmentEditor t = Morph.CSContracts.Util.WpfUtil.FindItemControl<AttachmentEditor>(this.AttachmentList, (object)s, LocalizedStrings.mal(977504842), true);
                if ((object)t != null && !t.TryBrowse(d))
                {
                    return false;
                }
            }
            return true;
        }

        public System.Collections.ObjectModel.ObservableCollection<Morph.CSContracts.Boards.Issues.IssueAttachment> GetAttachments() {
            return (System.Collections.ObjectModel.ObservableCollection<Morph.CSContracts.Boards.Issues.IssueAttachment>)this.AttachmentList.ItemsSource;
        }

        public void SetAttachments(System.Collections.ObjectModel.ObservableCollection<Morph.CSContracts.Boards.Issues.IssueAttachment> d) {
            this.AttachmentList.ItemsSource = (System.Collections.IEnumerable)null;
            this.AttachmentList.ItemsSource = (System.Collections.IEnumerable)d;
            this.AfterAttachmentsSet();
        }

        private void AfterAttachmentsSet() {
        }

        public void RefreshItemControls()
        {
            foreach (Morph.CSContracts.Boards.Issues.IssueAttachment e in this.GetAttachments())
            {
                Morph.CSContracts.Util.WpfUtil.FindItemControl<AttachmentEditor>(this.AttachmentList, (object)e, LocalizedStrings.mal(977504842), true)?.ClearServerTaskInput();
            }
        }

        public void AddChangedHandler(System.EventHandler d) {
            System.EventHandler e = this.changed;
            System.EventHandler s;
            do
            {
                s = e;
                System.EventHandler t = (System.EventHandler)(object)System.Delegate.Combine((System.Delegate)s, (System.Delegate)d);
                e = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changed, t, s);
            }
            while ((object)e != (object)s);
        }

        public void RemoveChangedHandler(System.EventHandler d) {
            System.EventHandler e = this.changed;
            System.EventHandler s;
            do
            {
                s = e;
                System.EventHandler t = (System.EventHandler)(object)System.Delegate.Remove((System.Delegate)s, (System.Delegate)d);
                e = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changed, t, s);
            }
            while ((object)e != (object)s);
        }

        protected void OnChanged(System.EventArgs d) {
            this.changed?.Invoke((object)this, d);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri au = new System.Uri(LocalizedStrings.mal(977393415), System.UriKind.Relative);
            System.Windows.Application.LoadComponent((object)this, au);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateMethodDelegate(System.Type d, string e) {
            return System.Delegate.CreateDelegate(d, (object)this, e);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int d, object e) {
            switch (d) {
                case 1:
                    this.AttachmentList = (System.Windows.Controls.ItemsControl)e;
                    break;
                case 2:
                    this.SourceMenu = (AttachmentCommandBar)e;
                    break;
                case 3:
                    ((System.Windows.Controls.MenuItem)e).Click += delegate (object s, System.Windows.RoutedEventArgs t)
                        {
                            this.GetAttachments().Add((Morph.CSContracts.Boards.Issues.IssueAttachment)new Morph.CSContracts.Boards.Issues.IssueAttachment.FileReference());
                        };
                    break;
                case 4:
                    ((System.Windows.Controls.MenuItem)e).Click += delegate (object v, System.Windows.RoutedEventArgs x)
                        {
                            this.GetAttachments().Add((Morph.CSContracts.Boards.Issues.IssueAttachment)new Morph.CSContracts.Boards.Issues.IssueAttachment.FolderReference());
                        };
                    break;
                case 5:
                    ((System.Windows.Controls.MenuItem)e).Click += new System.Windows.RoutedEventHandler(this.AddWebLink_Click);
                    break;
                case 6:
                    ((System.Windows.Controls.MenuItem)e).Click += delegate (object y, System.Windows.RoutedEventArgs @as)
                        {
                            this.GetAttachments().Add((Morph.CSContracts.Boards.Issues.IssueAttachment)new Morph.CSContracts.Boards.Issues.IssueAttachment.CatalogAssetReference());
                        };
                    break;
                case 7:
                    ((System.Windows.Controls.MenuItem)e).Click += new System.Windows.RoutedEventHandler(this.AddServerTask_Click);
                    break;
                default:
                    this.contentLoaded = true;
                    break;
            }
        }
    }
}
