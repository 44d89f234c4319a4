using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views {
    internal sealed class IssueAttachmentsEditor : UserControl, System.Windows.Markup.IComponentConnector {
        private ParameterCollection? parameters;
        private MetaDataset? metaDataset;
        private Project? project;

        private EventHandler? attachmentsChanged;

        public IssueAttachmentsEditor() {
            InitializeComponent();
            attachmentsList.ItemContainerGenerator.StatusChanged += (_, _) => {
                if(attachmentsList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
                    foreach(Morph.CSContracts.Actions.IssueAttachmentDefinition issueAttachmentDefinition in attachmentsList.Items) {
                        IssueAttachmentEditor? issueAttachmentControl = Morph.Wpf.Common.Utils.WpfUtil.FindItemControl<IssueAttachmentEditor>(attachmentsList, issueAttachmentDefinition, ResourceStrings.ResolveString(548619893), true);
                        if(issueAttachmentControl != null) {
                            issueAttachmentControl.SetParameterCollection(GetParameters());
                            issueAttachmentControl.SetMetaDataset(GetMetaDataset());
                            issueAttachmentControl.SetProject(GetProject());
                        }
                    }
                }
            };

            ((System.Collections.Specialized.INotifyCollectionChanged)attachmentsList.Items).CollectionChanged += (_, args) => {
                if(args.Action.IsOneOf(System.Collections.Specialized.NotifyCollectionChangedAction.Add, System.Collections.Specialized.NotifyCollectionChangedAction.Remove)) {
                    OnAttachmentsChanged(EventArgs.Empty);
                }
            };
        }

        private void dje_zGMUHHJET4QUWPQQ_ejd(object sender, RoutedEventArgs e) {
            ImageButton button = (ImageButton)sender;
            GetAttachments().Remove((Morph.CSContracts.Actions.IssueAttachmentDefinition)button.Tag);
        }

        private void dje_z8MJWU8CD93YRTR2_ejd(object sender, EventArgs e) {
            OnAttachmentsChanged(EventArgs.Empty);
        }

        private void OnAddFilenameClick(object sender, RoutedEventArgs e) {
            GetAttachments().Add(new IssueAttachmentDefinition(Morph.CSContracts.IssueAttachmentType.Filename));
        }

        private void OnAddScriptNameClick(object sender, RoutedEventArgs e) {
            GetAttachments().Add(new IssueAttachmentDefinition(Morph.CSContracts.IssueAttachmentType.ScriptName));
        }

        private void OnAddTimeStampClick(object sender, RoutedEventArgs e) {
            GetAttachments().Add(new IssueAttachmentDefinition(Morph.CSContracts.IssueAttachmentType.TimeStamp));
        }

        private void OnAddMorpherClick(object sender, RoutedEventArgs e) {
            GetAttachments().Add(new IssueAttachmentDefinition(Morph.CSContracts.IssueAttachmentType.Morpher));
        }

        private void OnAddProcessIdClick(object sender, RoutedEventArgs e) {
            GetAttachments().Add(new IssueAttachmentDefinition(Morph.CSContracts.IssueAttachmentType.ProcessId));
        }

        public Morph.CSContracts.Actions.IssueAttachmentDefinitionCollection GetAttachments() {
            return (IssueAttachmentDefinitionCollection)attachmentsList.ItemsSource;
        }

        public void SetAttachments(Morph.CSContracts.Actions.IssueAttachmentDefinitionCollection value) {
            attachmentsList.ItemsSource = null;
            attachmentsList.ItemsSource = value;
        }

        public void RefreshAttachmentRows() {
            foreach (IssueAttachmentDefinition issueAttachment in GetAttachments()) {
                IssueAttachmentEditor? issueAttachmentControl = Morph.Wpf.Common.Utils.WpfUtil.FindItemControl<IssueAttachmentEditor>(attachmentsList, issueAttachment, ResourceStrings.ResolveString(548619893), true);
                issueAttachmentControl?.ExecuteServerTask();
            }
        }

        public ParameterCollection? GetParameters() {
            return parameters;
        }

        public void SetParameters(ParameterCollection? value) {
            parameters = value;
        }

        public MetaDataset? GetMetaDataset() {
            return metaDataset;
        }

        public void SetMetaDataset(MetaDataset? value) {
            metaDataset = value;
        }

        public Project? GetProject() {
            return project;
        }

        public void SetProject(Project? value) {
            project = value;
        }

        private void OnAttachmentsChanged(EventArgs eventArgs) {
            attachmentsChanged?.Invoke(this, eventArgs);
        }

        public void AddChangedHandler(EventHandler value) {
            EventHandler? handler = attachmentsChanged;
            EventHandler? eventHandlerT;
            EventHandler? eventHandler;
            do {
                eventHandlerT = handler;
                eventHandler = (EventHandler?)System.Delegate.Combine(eventHandlerT, value);
                handler = System.Threading.Interlocked.CompareExchange(ref attachmentsChanged, eventHandler, eventHandlerT);
            }
            while ((object?)handler != eventHandlerT);
        }

        public void RemoveChangedHandler(EventHandler value) {
            EventHandler? handler = attachmentsChanged;
            EventHandler? eventHandlerT;
            EventHandler? eventHandler;
            do {
                eventHandlerT = handler;
                eventHandler = (EventHandler?)System.Delegate.Remove(eventHandlerT, value);
                handler = System.Threading.Interlocked.CompareExchange(ref attachmentsChanged, eventHandler, eventHandlerT);
            }
            while ((object?)handler != eventHandlerT);
        }

        internal ItemsControl attachmentsList;
        internal FacetMenuHost headerPanel;

        private bool contentLoaded = false;

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent() {
            if(contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ResolveString(548619873), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateAttachmentDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.attachmentsList = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 2:
                this.headerPanel = ((FacetMenuHost)(target));
                return;
            case 3:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnAddFilenameClick);
                return;
            case 4:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnAddScriptNameClick);
                return;
            case 5:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnAddTimeStampClick);
                return;
            case 6:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnAddMorpherClick);
                return;
            case 7:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnAddProcessIdClick);
                return;
            }
            this.contentLoaded = true;
        }
    }
}
